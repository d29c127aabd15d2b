// Stand-in for UnityEngine's small services (Time, Debug, Input, KeyCode, the inspector attributes,
// yield instructions, Sprite, UnityEvent, SceneManager): not the real Unity engine. Input is a
// device whose state the host sets with Input.SetKey and Input.SetAxis.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameTime = 1f / 60f;
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        /// <summary>
        /// This is the sum of fixed 1/60 s frame steps, not wall-clock time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        /// <summary>
        /// Fixed at 1/60 s with no setter; in Unity it defaults to 0.02 s and can be set.
        /// </summary>
        public static float fixedDeltaTime { get { return FrameTime; } }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void Log(object message, Object context) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogError(object message, Object context) { LogError(message); }
        /// <summary>
        /// Both draw nothing in this stub; Unity shows them in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> _keys = new HashSet<KeyCode>(), _previousKeys = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> _axes = new Dictionary<string, float>(), _previousAxes = new Dictionary<string, float>();

        /// <summary>The device: the host presses (true) or releases (false) a key.</summary>
        public static void SetKey(KeyCode key, bool down) { if (down) _keys.Add(key); else _keys.Remove(key); }
        /// <summary>The device: the host moves an axis; a virtual button of that name is down while it is not 0.</summary>
        public static void SetAxis(string axisName, float value) { _axes[axisName] = value; }

        public static bool GetKey(KeyCode key) { return _keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return _keys.Contains(key) && !_previousKeys.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !_keys.Contains(key) && _previousKeys.Contains(key); }
        /// <summary>Keys by name, as "joystick 1 button 3" or "space".</summary>
        public static bool GetKeyDown(string name)
        {
            // Names are matched to this enum by stripping spaces, case-insensitively: "joystick 1
            // button 3" becomes "Joystick1Button3" and "space" matches Space. An unknown name
            // gives false here, where Unity throws an ArgumentException.
            string id = name.Replace("joystick 1 button ", "Joystick1Button").Replace(" ", "");
            return Enum.TryParse(id, true, out KeyCode key) && GetKeyDown(key);
        }
        internal static IEnumerable<KeyCode> KeysDown() { return new List<KeyCode>(_keys).FindAll(k => !_previousKeys.Contains(k)); }
        /// <summary>
        /// An axis never set reads 0 here, where Unity throws for an axis not set up in its input
        /// settings; there is no smoothing, so GetAxis equals GetAxisRaw.
        /// </summary>
        public static float GetAxis(string axisName) { return _axes.TryGetValue(axisName, out float v) ? v : 0f; }
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
        public static bool GetButton(string buttonName) { return GetAxis(buttonName) != 0f; }
        public static bool GetButtonDown(string buttonName) { return GetButton(buttonName) && !Previous(buttonName); }
        public static bool GetButtonUp(string buttonName) { return !GetButton(buttonName) && Previous(buttonName); }
        static bool Previous(string name) { return _previousAxes.TryGetValue(name, out float v) && v != 0f; }

        internal static void EndFrame()
        {
            _previousKeys.Clear(); _previousKeys.UnionWith(_keys);
            _previousAxes.Clear(); foreach (var a in _axes) _previousAxes[a.Key] = a.Value;
        }
        internal static void Reset() { _keys.Clear(); _previousKeys.Clear(); _axes.Clear(); _previousAxes.Clear(); }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11,
        Joystick1Button0 = 350, Joystick1Button1, Joystick1Button2, Joystick1Button3, Joystick1Button4, Joystick1Button5,
        Joystick1Button6, Joystick1Button7, Joystick1Button8, Joystick1Button9, Joystick1Button10, Joystick1Button11,
    }

    // Inspector attributes: they only describe fields to the editor.
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute(float height = 8f) { } }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
    /// <summary>Scripts with a lower order run their messages first in each frame.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrder : Attribute
    {
        public int order { get; }
        public DefaultExecutionOrder(int order) { this.order = order; }
    }
    public class PropertyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class)] public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName, menuName;
        public int order;
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting { get { return !_predicate(); } }
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting { get { return _predicate(); } }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float _seconds;
        float _until = -1f;
        public WaitForSecondsRealtime(float time) { _seconds = time; }
        public override bool keepWaiting
        {
            get
            {
                if (_until < 0f) _until = Time.realtimeSinceStartup + _seconds;
                return Time.realtimeSinceStartup < _until;
            }
        }
    }

    /// <summary>A running coroutine, as StartCoroutine hands it back.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal object _waitFor;
        internal int _yieldFrame;
        internal float _until;
        internal bool _done;
    }

    /// <summary>Missing art: a blank placeholder that only carries its name.</summary>
    public class Sprite : Object
    {
        public Sprite() { }
        public Sprite(string name) { this.name = name; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { _listeners.Add(call); }
        public void RemoveListener(UnityAction call) { _listeners.Remove(call); }
        /// <summary>
        /// Only listeners added with AddListener run; this stub has no persistent listeners set in
        /// the inspector, unlike Unity.
        /// </summary>
        public void Invoke() { foreach (UnityAction call in _listeners.ToArray()) call(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { _listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { _listeners.Remove(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in _listeners.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    /// <summary>Scenes are not written: loading one destroys what DontDestroyOnLoad did not keep,
    /// names the active scene and raises sceneLoaded, where the host builds the level in code.</summary>
    public static class SceneManager
    {
        /// <summary>
        /// Before the first LoadScene the active scene's name is empty, where Unity always reports
        /// the scene the player is in.
        /// </summary>
        static Scene _active = new Scene { name = "" };
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return _active; }
        public static void LoadScene(string sceneName) { EngineLoop.RequestSceneLoad(sceneName); }

        internal static void Loaded(string sceneName)
        {
            _active = new Scene { name = sceneName };
            sceneLoaded?.Invoke(_active, LoadSceneMode.Single);
        }
        internal static void Reset() { _active = new Scene { name = "" }; sceneLoaded = null; }
    }
}
