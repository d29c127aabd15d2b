// Stand-in for the Corgi Engine's GUIManager: not the real Corgi Engine. SetPause shows or hides the
// pause screen; the player's Health hands its health to UpdateHealthBar, which here has no bar of its
// own to fill (the game's GUI manager overrides it).
using UnityEngine;
using MoreMountains.Tools;

namespace MoreMountains.CorgiEngine
{
    public class GUIManager : MMSingleton<GUIManager>
    {
        public GameObject PauseScreen;

        protected virtual void Start() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }

        public virtual void SetPause(bool state)
        {
            if (PauseScreen != null) PauseScreen.SetActive(state);
        }

        public virtual void UpdateHealthBar(float currentHealth, float minHealth, float maxHealth, string playerID) { }
    }
}
