// Stand-in for the Corgi Engine's GUI pieces (HeartsGUI, AmmoDisplay) and InventoryEngineWeapon:
// not the real Corgi Engine.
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
        protected virtual void Start() { }
        protected virtual void Update() { }
        /// <summary>Draws the hearts.</summary>
        protected virtual void Initialization() { DrawHearts(); }
        protected virtual void DrawHearts() { }
    }

    public class AmmoDisplay : MonoBehaviour
    {
        public Transform ForegroundBar;
        protected float _targetFill;
        public virtual void UpdateBar(float currentValue, float minValue, float maxValue) { }
        protected virtual void UpdateFrontBar() { }
        public virtual void UpdateTextDisplay(string newText) { }
        public virtual void UpdateAmmoDisplays(bool magazineBased, int totalAmmo, int maxAmmo, int ammoInMagazine, int magazineSize, bool displayTotal) { }
    }

    public class InventoryEngineWeapon : MoreMountains.InventoryEngine.InventoryItem { }
}
