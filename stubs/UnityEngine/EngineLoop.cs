// Stand-in for the Unity player loop: not the real Unity engine. The host (a test or the example)
// calls EngineLoop.Step/Run to play whole frames of 1/60 s; messages (Awake, OnEnable, Start,
// FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, ...) are found by name through reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, MethodInfo method, float at)> _invokes = new List<(MonoBehaviour, MethodInfo, float)>();
        static readonly List<(Object target, float at)> _destroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
        static string _pendingScene;
        static bool _inFrame;
        static float _fixedAccumulator;

        /// <summary>Raised by Reset, so that the other stand-ins clear their statics.</summary>
        internal static event Action Resetting;

        /// <summary>Plays whole frames of 1/60 s.</summary>
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Plays frames until the given seconds of unscaled time have passed.</summary>
        public static void Run(float seconds)
        {
            // Rounds to whole frames, with at least one: Run(0.5f) plays 30 frames and Run(0.001f)
            // plays 1.
            Step(Math.Max(1, (int)Math.Round(seconds / Time.FrameTime)));
        }

        /// <summary>Destroys every object and clears time, input, events and singletons.</summary>
        public static void Reset()
        {
            // objects that scripts create while being destroyed (a singleton asked for in OnDisable) go too
            for (int pass = 0; pass < 3 && _objects.Count > 0; pass++)
                foreach (GameObject go in _objects.ToList()) if (go.transform._parent == null) DestroyNow(go);
            _objects.Clear(); _coroutines.Clear(); _invokes.Clear(); _destroys.Clear();
            _pendingScene = null; _inFrame = false; _fixedAccumulator = 0f;
            Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = 0f;
            Time.frameCount = 0; Time.timeScale = 1f;
            Input.Reset(); Random.Reset(); SceneManager.Reset(); Physics2D.Reset();
            // Reset also deletes everything under persistentDataPath, so saved files do not carry
            // over to the next run.
            if (System.IO.Directory.Exists(Application.persistentDataPath)) System.IO.Directory.Delete(Application.persistentDataPath, true);
            Resetting?.Invoke();
        }

        /// <summary>Application.Quit: every script hears OnApplicationQuit, then every object is destroyed.</summary>
        internal static void Quit()
        {
            foreach (Behaviour b in Behaviours()) if (b._awoken && !b._destroyed) Message(b, "OnApplicationQuit");
            foreach (GameObject go in _objects.ToList()) if (!go._destroyed && go.transform._parent == null) DestroyNow(go);
        }

        /// <summary>Stand-in only: the host's window gains or loses focus; every active script hears OnApplicationFocus.</summary>
        public static void SetFocus(bool hasFocus)
        {
            foreach (Behaviour b in Behaviours()) if (b._awoken && !b._destroyed) Message(b, "OnApplicationFocus", hasFocus);
        }

        static void Frame()
        {
            _inFrame = true;
            ProcessDestroys();
            Time.frameCount++;
            Time.unscaledDeltaTime = Time.FrameTime;
            Time.unscaledTime += Time.FrameTime;
            Time.deltaTime = Time.FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;

            StartPass();
            _fixedAccumulator += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            // The tolerance keeps float drift from skipping a step. At timeScale 1 each frame adds
            // exactly one fixed step of 1/60 s. At timeScale 0.5, FixedUpdate runs every other
            // frame, and at timeScale 2 it runs twice per frame.
            while (_fixedAccumulator >= Time.fixedDeltaTime - 1E-06f)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Physics2D.SendTriggerMessages();
                ResumeCoroutines(c => c._waitFor is WaitForFixedUpdate);
            }
            Time.deltaTime = frameDelta;
            StartPass();
            Broadcast("Update");
            // A coroutine that yields null in frame N stores _yieldFrame N. It therefore resumes
            // in the Update pass of frame N+1, not again in the frame that yielded.
            ResumeCoroutines(c => !(c._waitFor is WaitForFixedUpdate) && !(c._waitFor is WaitForEndOfFrame) && c._yieldFrame < Time.frameCount && Ready(c));
            RunInvokes();
            Broadcast("LateUpdate");
            // OnGUI runs once for each key pressed this frame, with a key event, and then once
            // with a blank event. Unity also sends Layout and Repaint events, so the number of
            // OnGUI calls differs.
            foreach (KeyCode key in Input.KeysDown())
            {
                Event.current = new Event { isKey = true, keyCode = key };
                Broadcast("OnGUI");
            }
            Event.current = new Event();
            Broadcast("OnGUI");
            ResumeCoroutines(c => c._waitFor is WaitForEndOfFrame);
            ProcessDestroys();
            // A scene requested during a frame loads at the end of that frame, after the destroys;
            // Unity finishes a LoadScene during the next frame.
            if (_pendingScene != null) LoadPendingScene();
            Input.EndFrame();
            _inFrame = false;
        }

        internal static IEnumerable<GameObject> AllObjects() { return _objects.Where(o => !o._destroyed).ToList(); }

        internal static void Register(GameObject go)
        {
            if (!_objects.Contains(go)) _objects.Add(go);
            foreach (Transform child in go.transform._children) Register(child.gameObject);
        }

        static IEnumerable<Behaviour> Behaviours()
        {
            var list = new List<Behaviour>();
            foreach (GameObject go in _objects.ToList())
                if (!go._destroyed && go.activeInHierarchy)
                    foreach (Component c in go._components.ToList())
                        if (c is Behaviour b && !b._destroyed) list.Add(b);
            // OrderBy is stable, so scripts with equal execution order keep the order in which
            // their objects and components were added.
            return list.OrderBy(b => Order(b.GetType())).ToList();
        }

        static readonly Dictionary<Type, int> _orders = new Dictionary<Type, int>();
        static int Order(Type type)
        {
            if (!_orders.TryGetValue(type, out int order))
                _orders[type] = order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return order;
        }

        static void StartPass()
        {
            foreach (Behaviour b in Behaviours())
                if (!b._started && b._awoken && b._enabled && b.gameObject.activeInHierarchy && !b._destroyed)
                {
                    b._started = true;
                    Message(b, "Start");
                }
        }

        static void Broadcast(string message)
        {
            foreach (Behaviour b in Behaviours())
                if (b._started && b._enabled && b.gameObject.activeInHierarchy && !b._destroyed) Message(b, message);
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            var key = (type, name, parameters);
            if (_methods.TryGetValue(key, out MethodInfo found)) return found;
            // Only the name and the parameter count are matched, not the parameter types; a miss
            // is cached as null too.
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);
            return _methods[key] = found;
        }

        /// <summary>Sends a message: calls the method of that name, if the object has one.</summary>
        internal static object Message(object target, string name, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), name, args.Length);
            if (m == null) return null;
            try
            {
                object result = m.Invoke(target, args);
                if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine);
                return result;
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                // The script's exception is rethrown with its own stack and propagates out of Step
                // to the host, ending the frame. Unity would log it and carry on.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>Sends a message to every component of an object (trigger and collision messages).</summary>
        internal static void SendToObject(GameObject go, string name, object arg)
        {
            foreach (Component c in go._components.ToList())
                if (c is MonoBehaviour && !c._destroyed) Message(c, name, arg);
        }

        internal static void Awaken(Component c)
        {
            FillSerializedFields(c);
            if (!(c is Behaviour b) || b._awoken) return;
            b._awoken = true;
            Message(b, "Awake");
            if (b._enabled && !b._destroyed && b.gameObject.activeInHierarchy) Message(b, "OnEnable");
        }

        /// <summary>As a scene's serializer does: serialized arrays, lists and plain serializable classes are never null.</summary>
        internal static void FillSerializedFields(object target)
        {
            foreach (FieldInfo f in Cloner.SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null) continue;
                Type t = f.FieldType;
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
                else if (t.IsClass && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                         && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                    f.SetValue(target, Activator.CreateInstance(t));
            }
        }

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go._components.ToList())
            {
                if (c._destroyed || !(c is Behaviour b)) continue;
                if (!b._awoken) Awaken(b);
                else if (b._enabled) Message(b, "OnEnable");
            }
            foreach (Transform child in go.transform._children.ToList()) if (child.gameObject._activeSelf) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go._components.ToList())
            {
                if (c is MonoBehaviour mb) StopCoroutines(mb);
                if (c is Behaviour b && b._awoken && b._enabled && !b._destroyed) Message(b, "OnDisable");
            }
            foreach (Transform child in go.transform._children.ToList()) if (child.gameObject._activeSelf) Deactivate(child.gameObject);
        }

        // ---- destruction and scenes ----

        internal static void ScheduleDestroy(Object target, float delay)
        {
            _destroys.Add((target, Time.time + delay));
            // Outside a frame, an immediate Destroy happens at once; inside one, it waits for the
            // ProcessDestroys at the end of the frame.
            if (!_inFrame && delay <= 0f) ProcessDestroys();
        }

        static void ProcessDestroys()
        {
            foreach (var d in _destroys.ToList())
                if (d.at <= Time.time) { _destroys.Remove(d); DestroyNow(d.target); }
        }

        internal static void DestroyNow(Object target)
        {
            if (target._destroyed) return;
            switch (target)
            {
                case GameObject go:
                    if (go.activeInHierarchy) Deactivate(go);
                    DestroyTree(go);
                    go.transform._parent?._children.Remove(go.transform);
                    go.transform._parent = null;
                    break;
                // Destroying a Transform does nothing here; Unity refuses and logs an error.
                case Transform _:
                    break;
                case Component c:
                    if (c is Behaviour b && b._awoken && b._enabled && c.gameObject.activeInHierarchy) Message(b, "OnDisable");
                    if (c is MonoBehaviour mb) StopCoroutines(mb);
                    if (c is Behaviour ab && ab._awoken) Message(c, "OnDestroy");
                    c.gameObject._components.Remove(c);
                    c._destroyed = true;
                    break;
                default:
                    Message(target, "OnDisable");
                    Message(target, "OnDestroy");
                    target._destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go._components.ToList())
            {
                if (c is MonoBehaviour mb) StopCoroutines(mb);
                if (c is Behaviour b && b._awoken && !c._destroyed) Message(c, "OnDestroy");
                c._destroyed = true;
            }
            foreach (Transform child in go.transform._children.ToList()) DestroyTree(child.gameObject);
            go._destroyed = true;
            _objects.Remove(go);
        }

        internal static void RequestSceneLoad(string sceneName)
        {
            _pendingScene = sceneName;
            if (!_inFrame) LoadPendingScene();
        }

        static void LoadPendingScene()
        {
            string scene = _pendingScene;
            _pendingScene = null;
            foreach (GameObject go in _objects.ToList())
                if (!go._destroyed && go.transform._parent == null && !go._keptOnLoad) DestroyNow(go);
            SceneManager.Loaded(scene);
        }

        // ---- coroutines and invokes ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { _owner = owner, _routine = routine };
            c._stack.Push(routine);
            _coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine, IEnumerator enumerator)
        {
            foreach (Coroutine c in _coroutines.ToList())
                if (c._owner == owner && (c == routine || (enumerator != null && c._routine == enumerator))) Finish(c);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in _coroutines.ToList()) if (ReferenceEquals(c._owner, owner)) Finish(c);
        }

        static void Finish(Coroutine c)
        {
            c._done = true;
            c._stack.Clear();
            _coroutines.Remove(c);
        }

        static bool Ready(Coroutine c)
        {
            switch (c._waitFor)
            {
                case WaitForSeconds _: return Time.time >= c._until;
                case CustomYieldInstruction y: return !y.keepWaiting;
                case Coroutine other: return other._done;
                default: return true;
            }
        }

        static void ResumeCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine c in _coroutines.ToList())
            {
                if (c._done) continue;
                if (c._owner._destroyed || !c._owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                if (ready(c)) Advance(c);
            }
        }

        static void Advance(Coroutine c)
        {
            while (!c._done && c._stack.Count > 0)
            {
                IEnumerator top = c._stack.Peek();
                if (!top.MoveNext())
                {
                    if (c._done) return;   // a routine that stopped itself has an empty stack
                    c._stack.Pop();
                    continue;
                }
                if (c._done) return;
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    c._stack.Push(nested);
                    continue;
                }
                c._waitFor = current;
                c._yieldFrame = current is WaitForEndOfFrame && _inFrame ? Time.frameCount - 1 : Time.frameCount;
                if (current is WaitForSeconds ws) c._until = Time.time + ws._seconds;
                return;
            }
            if (!c._done) Finish(c);
        }

        internal static void Invoke(MonoBehaviour owner, string methodName, float delay)
        {
            _invokes.Add((owner, FindMethod(owner.GetType(), methodName, 0), Time.time + delay));
        }

        static void RunInvokes()
        {
            foreach (var call in _invokes.ToList())
            {
                if (call.at > Time.time) continue;
                _invokes.Remove(call);
                if (!call.owner._destroyed) call.method.Invoke(call.owner, null);
            }
        }
    }
}
