/*
 * Radio button whose Swap only ever switches on, for either a UI image or a sprite renderer, and
 * which shows or hides an optional tick image alongside the on and off sprites. A missing tick
 * image is skipped.
 */
using MoreMountains.MMInterface;
using UnityEngine;
using UnityEngine.UI;

namespace SyviNo
{
    public class TCM_RadioButton : MMRadioButton
    {
        public Image TickImage;
        
        public override void Swap()
        {
            if ((_image != null) && (_image.sprite != OnSprite))
            {
                SwitchToOnSprite();
            }
            if ((_spriteRenderer != null) && (_spriteRenderer.sprite != OnSprite))
            {
                SwitchToOnSprite();
            }
        }
        
        protected override void SpriteOn()
        {
            base.SpriteOn();
            if (TickImage)
            {
                TickImage.gameObject.SetActive(true);   
            }
        }
        
        protected override void SpriteOff()
        {
            base.SpriteOff();
            if (TickImage)
            {
                TickImage.gameObject.SetActive(false);    
            }
        }
    }
}
