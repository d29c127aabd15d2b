// Stand-in for the Corgi Engine's GameManager: not the real Corgi Engine. As Corgi's, Pause stops game
// time (or unpauses when time is already stopped) and, with the pause menu, has the GUI show its pause
// screen; UnPause brings time back. The TogglePause event raises Pause or UnPause, which it obeys.
// It also counts lives.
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
        protected bool _inventoryOpen = false;

        protected virtual void OnEnable() { this.MMEventStartListening<CorgiEngineEvent>(); }
        protected virtual void OnDisable() { this.MMEventStopListening<CorgiEngineEvent>(); }

        /// <summary>Stops game time; with the pause menu the GUI shows its pause screen. A menu pause is refused
        /// while a menu without pause screen (shop, elevator) holds the pause; when time is already stopped it unpauses.</summary>
        public virtual void Pause(PauseMethods pauseMethod = PauseMethods.PauseMenu)
        {
            if (pauseMethod == PauseMethods.PauseMenu && _inventoryOpen) return;
            if (Time.timeScale > 0f)
            {
                _timeScaleBeforePause = Time.timeScale;
                Time.timeScale = 0f;
                Paused = true;
                if (pauseMethod == PauseMethods.PauseMenu) FindObjectOfType<GUIManager>()?.SetPause(true);
                if (pauseMethod == PauseMethods.NoPauseMenu) _inventoryOpen = true;
            }
            else
            {
                UnPause(pauseMethod);
            }
        }

        public virtual void UnPause(PauseMethods pauseMethod = PauseMethods.PauseMenu)
        {
            Time.timeScale = _timeScaleBeforePause;
            Paused = false;
            if (pauseMethod == PauseMethods.PauseMenu) FindObjectOfType<GUIManager>()?.SetPause(false);
            _inventoryOpen = false;
        }

        public virtual void LoseLife() { CurrentLives--; }

        public virtual void OnMMEvent(CorgiEngineEvent engineEvent)
        {
            switch (engineEvent.EventType)
            {
                case CorgiEngineEventTypes.TogglePause:
                    CorgiEngineEvent.Trigger(Paused ? CorgiEngineEventTypes.UnPause : CorgiEngineEventTypes.Pause);
                    break;
                case CorgiEngineEventTypes.Pause:
                    Pause();
                    break;
                case CorgiEngineEventTypes.UnPause:
                    UnPause();
                    break;
            }
        }
    }
}
