// Stand-in for the Corgi Engine's GUIManager: not the real Corgi Engine. It shows the pause screen
// and receives the player's health.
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
