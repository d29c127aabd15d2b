// Stand-in for the Corgi Engine's GameManager: not the real Corgi Engine. It pauses game time,
// toggles pause on the TogglePause event and counts lives.
using UnityEngine;
using MoreMountains.Tools;

namespace MoreMountains.CorgiEngine
{
    public enum PauseMethods { PauseMenu, NoPauseMenu }

    public class GameManager : MMPersistentSingleton<GameManager>, MMEventListener<CorgiEngineEvent>
    {
        public int MaximumLives = 0;
        public int CurrentLives = 0;
        public string GameOverScene;
        public bool Paused { get; set; }

        protected float _timeScaleBeforePause = 1f;

        protected virtual void OnEnable() { this.MMEventStartListening<CorgiEngineEvent>(); }
        protected virtual void OnDisable() { this.MMEventStopListening<CorgiEngineEvent>(); }

        /// <summary>Stops game time; with the pause menu the GUI shows its pause screen.</summary>
        public virtual void Pause(PauseMethods pauseMethod = PauseMethods.PauseMenu)
        {
            if (Paused) return;
            _timeScaleBeforePause = Time.timeScale;
            Time.timeScale = 0f;
            Paused = true;
            if (pauseMethod == PauseMethods.PauseMenu) FindObjectOfType<GUIManager>()?.SetPause(true);
        }

        public virtual void UnPause(PauseMethods pauseMethod = PauseMethods.PauseMenu)
        {
            if (!Paused) return;
            Time.timeScale = _timeScaleBeforePause;
            Paused = false;
            if (pauseMethod == PauseMethods.PauseMenu) FindObjectOfType<GUIManager>()?.SetPause(false);
        }

        public virtual void LoseLife() { CurrentLives--; }

        public virtual void OnMMEvent(CorgiEngineEvent engineEvent)
        {
            if (engineEvent.EventType != CorgiEngineEventTypes.TogglePause) return;
            if (Paused) UnPause(); else Pause();
        }
    }
}
