/*
 * Extends the engine game manager with serialized main, weapon and shop inventories, exposed
 * read-only. It keeps the mouse cursor hidden during play and shows it only while paused.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.InventoryEngine;
using UnityEngine;

namespace SyviNo
{
	public class TCM_GameManager : GameManager
	{
		[Header("Inventory")] 
		[SerializeField] protected Inventory _mainInventory;
		[SerializeField] protected Inventory _weaponInventory;
		[SerializeField] protected Inventory _shopInventory;
		
		public Inventory MainInventory
		{
			get { return _mainInventory; }
		}

		public Inventory WeaponInventory
		{
			get { return _weaponInventory; }
		}
		
		public Inventory ShopInventory
		{
			get { return _shopInventory; }
		}
		
		protected override void Awake()
		{
			base.Awake();
			
			//We define this culture for translate the decimal separator
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			
			// The cursor stays unlocked but hidden; Pause shows it and UnPause hides it again.
			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = false;
		}
		
		public override void Pause(PauseMethods pauseMethod = PauseMethods.PauseMenu)
		{
			base.Pause(pauseMethod);
			Cursor.visible = true;
		}
		
		public override void UnPause(PauseMethods pauseMethod = PauseMethods.PauseMenu)
		{
			base.UnPause(pauseMethod);
			Cursor.visible = false;
		}
	}
}
