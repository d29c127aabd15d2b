// Stand-in for MoreMountains.MMInterface.MMRadioButton and its base MMSpriteReplace: not the real
// MoreMountains library. At Start it finds its Image or SpriteRenderer and shows its on or off sprite;
// Swap and SwitchToOn/OffSprite change that sprite, and turning a radio button on turns the other
// buttons of its group (same tag and group name) off.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MoreMountains.MMInterface
{
    public class MMRadioButton : MonoBehaviour
    {
        public Sprite OnSprite;
        public Sprite OffSprite;
        public bool StartsOn = true;
        public string RadioButtonGroupName;
        protected Image _image;
        protected SpriteRenderer _spriteRenderer;
        protected List<MMRadioButton> _group;

        protected virtual void Start()
        {
            _image = GetComponent<Image>();
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _group = new List<MMRadioButton>();
            foreach (MMRadioButton other in FindObjectsOfType<MMRadioButton>())
                if (other.gameObject != gameObject && other.CompareTag(tag) && other.RadioButtonGroupName == RadioButtonGroupName) _group.Add(other);
            if (OnSprite == null || OffSprite == null) return;
            if (_image != null) _image.sprite = StartsOn ? OnSprite : OffSprite;
            if (_spriteRenderer != null) _spriteRenderer.sprite = StartsOn ? OnSprite : OffSprite;
        }

        public virtual void Swap()
        {
            if (_image != null)
            {
                if (_image.sprite != OnSprite) SwitchToOnSprite(); else SwitchToOffSprite();
            }
            if (_spriteRenderer != null)
            {
                if (_spriteRenderer.sprite != OnSprite) SwitchToOnSprite(); else SwitchToOffSprite();
            }
        }

        public virtual void SwitchToOnSprite()
        {
            if ((_image == null && _spriteRenderer == null) || OnSprite == null) return;
            SpriteOn();
        }

        public virtual void SwitchToOffSprite()
        {
            if ((_image == null && _spriteRenderer == null) || OffSprite == null) return;
            SpriteOff();
        }

        protected virtual void SpriteOn()
        {
            if (_image != null) _image.sprite = OnSprite;
            if (_spriteRenderer != null) _spriteRenderer.sprite = OnSprite;
            foreach (MMRadioButton other in _group) other.SwitchToOffSprite();
        }

        protected virtual void SpriteOff()
        {
            if (_image != null) _image.sprite = OffSprite;
            if (_spriteRenderer != null) _spriteRenderer.sprite = OffSprite;
        }
    }
}
