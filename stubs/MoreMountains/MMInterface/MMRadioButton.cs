// Stand-in for MoreMountains.MMInterface.MMRadioButton: not the real MoreMountains library.
using UnityEngine;
using UnityEngine.UI;

namespace MoreMountains.MMInterface
{
    public class MMRadioButton : MonoBehaviour
    {
        public Sprite OnSprite;
        public Sprite OffSprite;
        protected Image _image;
        protected SpriteRenderer _spriteRenderer;
        public virtual void Swap() { }
        public virtual void SwitchToOnSprite() { }
        public virtual void SwitchToOffSprite() { }
        protected virtual void SpriteOn() { }
        protected virtual void SpriteOff() { }
    }
}
