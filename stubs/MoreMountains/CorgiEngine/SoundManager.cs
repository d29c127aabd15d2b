// Stand-in for the Corgi Engine's SoundManager and LevelSelector: not the real Corgi Engine.
using UnityEngine;
using MoreMountains.Tools;

namespace MoreMountains.CorgiEngine
{
    public class SoundManager : MMPersistentSingleton<SoundManager>
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
    }

    public class LevelSelector : MonoBehaviour
    {
        public string LevelName;
        public virtual void GoToLevel() { LevelManager.Instance.GotoLevel(LevelName); }
    }
}
