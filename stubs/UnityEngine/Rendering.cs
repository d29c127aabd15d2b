// Stand-in for Unity's rendering and animation pieces (Renderer, SpriteRenderer, Material, Animator,
// AnimationCurve, ParticleSystem, Camera, Gizmos): not the real Unity engine. Nothing is drawn or
// animated; each piece keeps what is set on it, for the game and the host to read.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        public Color color = Color.white;
        /// <summary>
        /// In Unity, the answer depends on the material's shader. Here only "_Color" and names
        /// already given to SetFloat count as present.
        /// </summary>
        public bool HasProperty(string name) { return name == "_Color" || _floats.ContainsKey(name); }
        public void SetFloat(string name, float value) { _floats[name] = value; }
        public float GetFloat(string name) { return _floats.TryGetValue(name, out float v) ? v : 0f; }
    }

    public class Renderer : Behaviour
    {
        Material _material;
        public Material material { get { return _material ?? (_material = new Material()); } set { _material = value; } }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
        public string sortingLayerName = "Default";
        public int sortingOrder;
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public struct AnimatorStateInfo
    {
        internal string _name;
        public bool IsName(string name) { return _name == name; }
    }

    /// <summary>No controller runs: parameters and the state named by Play are kept and read back.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        string _state = "";

        public void SetBool(string name, bool value) { _parameters[name] = value; }
        public void SetTrigger(string name) { _parameters[name] = true; }
        public void ResetTrigger(string name) { _parameters[name] = false; }
        public void SetFloat(string name, float value) { _parameters[name] = value; }
        public void SetInteger(string name, int value) { _parameters[name] = value; }
        public void Play(string stateName) { _state = stateName; }

        public bool GetBool(string name) { return _parameters.TryGetValue(name, out object v) && v is bool b && b; }
        public float GetFloat(string name) { return _parameters.TryGetValue(name, out object v) && v is float f ? f : 0f; }
        public int GetInteger(string name) { return _parameters.TryGetValue(name, out object v) && v is int i ? i : 0; }
        /// <summary>
        /// The layerIndex is ignored. IsName matches only the exact string last passed to Play,
        /// whereas Unity also accepts the layer-qualified path of the state.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { _name = _state }; }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>A curve through its keys, straight between them.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve() : this(new Keyframe[0]) { }
        /// <summary>As Unity does, the curve keeps its keys in time order.</summary>
        public AnimationCurve(params Keyframe[] keys) { this.keys = (keys ?? new Keyframe[0]).OrderBy(k => k.time).ToArray(); }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }
        public int length { get { return keys.Length; } }
        public Keyframe this[int index] { get { return keys[index]; } }
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                {
                    Keyframe a = keys[i - 1], b = keys[i];
                    return b.time == a.time ? b.value : a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
                }
            return keys[keys.Length - 1].value;
        }
    }

    public class ParticleSystem : Component
    {
        public struct EmissionModule
        {
            internal ParticleSystem _system;
            public bool enabled { get { return _system._emitting; } set { _system._emitting = value; } }
        }

        [SerializeField] internal bool _emitting = true;
        public EmissionModule emission { get { return new EmissionModule { _system = this }; } }
        public bool enableEmission { get { return _emitting; } set { _emitting = value; } }
    }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
        }
    }

    /// <summary>Editor drawing: nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
