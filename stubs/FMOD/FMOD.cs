// Stand-in for FMOD for Unity (FMODUnity.RuntimeManager, StudioEventEmitter, FMOD.Studio VCA, Bus,
// EventInstance): not the real FMOD. A handle not got from RuntimeManager is invalid and does nothing. No sound is made: it keeps what it was asked (which events
// play, their parameters, volumes, paused buses) and answers from that record.
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE }
}

namespace FMOD.Studio
{
    public struct VCA
    {
        internal string _path;
        public RESULT setVolume(float volume)
        {
            if (_path == null) return RESULT.ERR_INVALID_HANDLE;
            FMODUnity.RuntimeManager._volumes[_path] = volume;
            return RESULT.OK;
        }
        public RESULT getVolume(out float volume)
        {
            volume = 0f;
            if (_path == null) return RESULT.ERR_INVALID_HANDLE;
            if (!FMODUnity.RuntimeManager._volumes.TryGetValue(_path, out volume)) volume = 1f;
            return RESULT.OK;
        }
    }

    public struct Bus
    {
        internal string _path;
        public RESULT setPaused(bool paused)
        {
            if (_path == null) return RESULT.ERR_INVALID_HANDLE;
            FMODUnity.RuntimeManager._pausedBuses[_path] = paused;
            return RESULT.OK;
        }
        public RESULT getPaused(out bool paused)
        {
            paused = false;
            if (_path == null) return RESULT.ERR_INVALID_HANDLE;
            FMODUnity.RuntimeManager._pausedBuses.TryGetValue(_path, out paused);
            return RESULT.OK;
        }
    }

    /// <summary>The playing instance of an emitter's event.</summary>
    public struct EventInstance
    {
        internal FMODUnity.StudioEventEmitter _emitter;
        public RESULT setPaused(bool paused) { if (_emitter != null) _emitter._paused = paused; return RESULT.OK; }
        public RESULT getPaused(out bool paused) { paused = _emitter != null && _emitter._paused; return RESULT.OK; }
        public RESULT getParameterByName(string name, out float value)
        {
            value = 0f;
            if (_emitter != null) _emitter._parameters.TryGetValue(name, out value);
            return RESULT.OK;
        }
    }
}

namespace FMODUnity
{
    public static class RuntimeManager
    {
        internal static readonly Dictionary<string, float> _volumes = new Dictionary<string, float>();
        internal static readonly Dictionary<string, bool> _pausedBuses = new Dictionary<string, bool>();

        /// <summary>Stand-in only: every one-shot played, with where and when (game time).</summary>
        public static readonly List<(string path, Vector3 position, float time)> PlayedOneShots = new List<(string, Vector3, float)>();

        static RuntimeManager()
        {
            EngineLoop.Resetting += () => { _volumes.Clear(); _pausedBuses.Clear(); PlayedOneShots.Clear(); };
        }

        public static FMOD.Studio.VCA GetVCA(string path) { return new FMOD.Studio.VCA { _path = path }; }
        public static FMOD.Studio.Bus GetBus(string path) { return new FMOD.Studio.Bus { _path = path }; }
        public static void PlayOneShot(string path, Vector3 position) { PlayedOneShots.Add((path, position, Time.time)); }
    }

    /// <summary>A sound source: plays and stops its event and keeps its parameters.</summary>
    public class StudioEventEmitter : MonoBehaviour
    {
        internal readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();
        internal bool _paused;
        bool _playing;

        public FMOD.Studio.EventInstance EventInstance { get { return new FMOD.Studio.EventInstance { _emitter = this }; } }

        public void Play() { _playing = true; _paused = false; }
        public void Stop() { _playing = false; }
        public bool IsPlaying() { return _playing; }
        public void SetParameter(string name, float value, bool ignoreseekspeed = false) { _parameters[name] = value; }
    }
}
