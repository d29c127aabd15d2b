using UnityEngine;

namespace SyviNo
{
    /// <summary>
    /// The visual options menu: applies the chosen resolution and window mode to the screen
    /// </summary>
    public class TCM_VisualMenu : MonoBehaviour
    {
        public virtual void SetResolution(int width, int height)
        {
            // Keeps the current window mode.
            Screen.SetResolution(width, height, Screen.fullScreen);
        }

        public virtual void SetWindowMode(bool fullscreen)
        {
            // Keeps the current size; only the mode changes.
            Screen.SetResolution(Screen.width, Screen.height, fullscreen);
        }
    }
}
