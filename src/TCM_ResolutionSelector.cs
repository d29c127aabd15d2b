/*
 * One resolution choice in a menu: on enable its radio button is switched on when the screen
 * matches Width and Height and off otherwise, and its apply methods forward the resolution or the
 * fullscreen flag to the visual menu.
 */
using MoreMountains.MMInterface;
using UnityEngine;
using UnityEngine.UI;

namespace SyviNo
{
    public class TCM_ResolutionSelector : MonoBehaviour
    {
        public int Width = 1920;
        public int Height = 1200;
        public TCM_VisualMenu VisualMenu;
        
        protected virtual void OnEnable()
        {
            TCM_RadioButton button = GetComponent<TCM_RadioButton>();
            if (button)
            {
                if ((Screen.width == Width) && (Screen.height == Height))
                {
                    button.SwitchToOnSprite();    
                }
                else
                {
                    button.SwitchToOffSprite();
                }
            }
        }
        
        public void ApplyResolution()
        {
            VisualMenu.SetResolution(Width, Height);
        }

        public void ApplyWindow(bool fullscreen)
        {
            VisualMenu.SetWindowMode(fullscreen);
        }
    }
}
