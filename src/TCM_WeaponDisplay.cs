using MoreMountains.CorgiEngine;
using UnityEngine;
using UnityEngine.UI;

namespace SyviNo
{
	/// <summary>
	/// Shows the icon of the player's current weapon, or nothing without one
	/// </summary>
	public class TCM_WeaponDisplay : MonoBehaviour
	{
		public Image WeaponImage;

		public virtual void UpdateWeapon(InventoryEngineWeapon weapon)
		{
			WeaponImage.sprite = weapon != null ? weapon.Icon : null;
			// Hidden without a weapon, since an Image with no sprite draws a plain rectangle.
			WeaponImage.enabled = weapon != null;
		}
	}
}
