using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace SyviNo
{
	/// <summary>
	/// A class used to control various ammo displays (bullets, missiles, lasers, etc) - only one exists per scene.
	/// </summary>
	public class TCM_AmmoDisplay : AmmoDisplay
	{
        protected float _currentValue = 0.5f;
        protected float _maxValue = 1f;
        /// <summary>
        /// Placeholder slice ratio until the first UpdateAmmoDisplays call replaces it.
        /// </summary>
        protected float _barSlices = 5f;
        protected float _minValue;
        
        /// <summary>
        /// This method will set the bar's current amount
        /// </summary>
        /// <param name="currentValue"></param>
        public override void UpdateBar(float currentValue, float minValue, float maxValue)
        {
	        base.UpdateBar(currentValue, minValue, maxValue);
	        _currentValue = currentValue;
	        _minValue = minValue;
	        _maxValue = maxValue;
        }
        
        /// <summary>
        /// Changes the bar cutoff's according to the current fill.
        /// </summary>
        protected override void UpdateFrontBar()
        {
	        if (ForegroundBar != null)
	        {
		        Image foregroundBarImage = ForegroundBar.GetComponent<Image>();
		        if (foregroundBarImage)
		        {
			        // Drives the bar through shader properties on the Image material instead of
			        // the Image fill.
			        foregroundBarImage.material.SetFloat("_Cutoff", _targetFill);
			        foregroundBarImage.material.SetFloat("_BarOffset", _barSlices);
		        }
	        }
        }
        
        /// <summary>
        /// This method will update the ammo displays
        /// </summary>
        /// <param name="magazineBased"></param>
        /// <param name="totalAmmo"></param>
        /// <param name="maxAmmo"></param>
        /// <param name="ammoInMagazine"></param>
        /// <param name="magazineSize"></param>
        /// <param name="displayTotal"></param>
        public override void UpdateAmmoDisplays(bool magazineBased, int totalAmmo, int maxAmmo, int ammoInMagazine, int magazineSize, bool displayTotal)
        {
	        // The magazineBased and displayTotal arguments are ignored. The display always shows
	        // total and maximum.
	        UpdateBar(totalAmmo, 0, maxAmmo);
	        UpdateTextDisplay(totalAmmo + "/" + maxAmmo);
	        // Casting to float avoids integer division. For example, 10 / 50 gives 0.2, not 0. A
	        // maxAmmo of 0 yields Infinity, or NaN when magazineSize is also 0.
	        _barSlices = (float)magazineSize / maxAmmo;
        }
    }
}
