// Stand-in for the Corgi Engine's GUI pieces (HeartsGUI, AmmoDisplay) and InventoryEngineWeapon:
// not the real Corgi Engine. HeartsGUI draws its hearts on initialization; AmmoDisplay keeps the fill
// its bar is given, redraws its front bar each frame and shows its text.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MoreMountains.CorgiEngine
{
    public class HeartsGUI : MonoBehaviour
    {
        public Sprite HeartFull;
        public Sprite HeartEmpty;
        public Vector2 HeartSize = new Vector2(50, 50);
        public int HeartProvision;
        protected List<Image> Hearts;
        protected virtual void Start() { Initialization(); }
        protected virtual void Update() { }
        protected virtual void Initialization()
        {
            Hearts = new List<Image>();
            DrawHearts();
        }
        protected virtual void DrawHearts() { }
    }

    /// <summary>A progress bar (MMProgressBar in Corgi) with an ammo text.</summary>
    public class AmmoDisplay : MonoBehaviour
    {
        public Transform ForegroundBar;
        public Text TextDisplay;
        protected float _targetFill;

        protected virtual void Update() { UpdateFrontBar(); }

        /// <summary>The bar's target fill becomes where the current value lies between min and max.</summary>
        public virtual void UpdateBar(float currentValue, float minValue, float maxValue)
        {
            _targetFill = (currentValue - minValue) / (maxValue - minValue);
        }

        protected virtual void UpdateFrontBar() { }

        public virtual void UpdateTextDisplay(string newText)
        {
            if (TextDisplay != null) TextDisplay.text = newText;
        }

        public virtual void UpdateAmmoDisplays(bool magazineBased, int totalAmmo, int maxAmmo, int ammoInMagazine, int magazineSize, bool displayTotal) { }
    }

    public class InventoryEngineWeapon : MoreMountains.InventoryEngine.InventoryItem { }
}
