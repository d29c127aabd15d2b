/*
 * Extends the engine GUI manager with heart-style health and energy displays, a weapon panel and a
 * shield icon, each display matched to a player by PlayerID. While enabled it listens for
 * inventory equip requests and refreshes the weapon panel from the requested item. One frame after
 * Start it also shows the first item of the game manager's weapon inventory. Pausing or unpausing
 * sets the helper UI to the pause state and resets the settings screens to the top-level menu.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SyviNo
{
	public class TCM_GUIManager : GUIManager,MMEventListener<MMInventoryEvent>
	{
		[Header("Bindings")] 
		public TCM_HeartsGUI[] HealthList;
		/// <summary>
		/// Energy displays. They are shown only while a weapon is present, and the energy updates
		/// skip any that are inactive.
		/// </summary>
		public TCM_HeartsGUI[] EnergyList;
		public TCM_WeaponDisplay WeaponDisplay;
		public Image LastHealthShield;

		[Header("Settings")] 
		public GameObject SettingsScreen;
		public GameObject SettingsMenu;
		public GameObject AudioMenu;
		public GameObject VisualMenu;
		public GameObject ControllerMenu;
		public GameObject KeyboardMenu;
		public GameObject NoteBookMenu;
		public GameObject HelperUI;
		
		protected TCM_GameManager _gameManager;
		protected int _currentAmmo;
		protected bool _lastHitInvulnerability;
		
		protected override void Start()
		{
			base.Start();
			StartCoroutine(SetupDisplayCoroutine());
		}
		
		protected override void OnEnable()
		{
			base.OnEnable();
			this.MMEventStartListening<MMInventoryEvent>();
		}

		/// <summary>
		/// OnDisable, we stop listening to events.
		/// </summary>
		protected override void OnDisable()
		{
			base.OnDisable();
			this.MMEventStopListening<MMInventoryEvent>();
		}
		
		/// <summary>
		/// Catches events and acts on them if needed
		/// </summary>
		/// <param name="inventoryEvent">Inventory event.</param>
		public void OnMMEvent(MMInventoryEvent inventoryEvent)
		{
			MMInventoryEventType eventType = inventoryEvent.InventoryEventType;

			switch (eventType)
			{
				case MMInventoryEventType.EquipRequest:
					// Matches the exact weapon type or any subclass, so derived weapon items also
					// refresh the display. Other item types are ignored.
					var isInheritedFrom = inventoryEvent.EventItem.GetType().IsSubclassOf(typeof(InventoryEngineWeapon));
					var isOwnType = inventoryEvent.EventItem.GetType() == typeof(InventoryEngineWeapon);

					if (isOwnType || isInheritedFrom)
					{
						var weaponItem = (InventoryEngineWeapon)inventoryEvent.EventItem;
						UpdateWeaponDisplay(weaponItem);
					}
					break;
			}
		}
		
		public override void SetPause(bool state)
		{
			base.SetPause(state);
			
			// Both pause and unpause leave SettingsMenu as the only active settings page, so the
			// pause screen always reopens on the main settings page.
			if (HelperUI) HelperUI.SetActive(state);
			if (SettingsScreen) SettingsScreen.SetActive(false);
			if (SettingsMenu) SettingsMenu.SetActive(true);
			if (AudioMenu) AudioMenu.SetActive(false);
			if (VisualMenu) VisualMenu.SetActive(false);
			if (ControllerMenu) ControllerMenu.SetActive(false);
			if (KeyboardMenu) KeyboardMenu.SetActive(false);
			if (NoteBookMenu) NoteBookMenu.SetActive(false);
		}
		
		/// <summary>
		/// Updates the health bar with the corresponding parameters.
		/// </summary>
		/// <param name="currentHealth">Current health.</param>
		/// <param name="minHealth">Minimum health.</param>
		/// <param name="maxHealth">Max health.</param>
		/// <param name="playerID">Player identifier.</param>
		public override void UpdateHealthBar(float currentHealth, float minHealth, float maxHealth, string playerID)
		{
			if (HealthList == null) return;
			if (HealthList.Length == 0) return;

			foreach (TCM_HeartsGUI display in HealthList)
			{
				if(display == null) continue;

				if (display.PlayerID == playerID)
				{
					display.UpdateHearts(currentHealth, minHealth, maxHealth, playerID);
				}
			}
		}

		/// <summary>
		/// Updates the last hit invulnerability status.
		/// </summary>
		/// <param name="enable">If set to <c>true</c> enable.</param>
		public virtual void UpdateLastHitInvulnerability(bool enable)
		{
			_lastHitInvulnerability = enable;
			
			if(LastHealthShield)
				LastHealthShield.gameObject.SetActive(enable);
		}
		
		public virtual void UpdateEnergyDisplay(string playerID, int currentEnergy, int maxEnergy)
		{
			if (EnergyList == null) return;
			if (EnergyList.Length == 0) return;

			foreach (TCM_HeartsGUI display in EnergyList)
			{
				if (display == null) continue;
				// Unlike the health update, inactive energy displays are skipped, which is their
				// state after UpdateWeaponDisplay hides them for a null weapon.
				if (!display.isActiveAndEnabled) continue;

				if (display.PlayerID == playerID)
				{
					// Energy reuses the hearts widget with a minimum of 0. For example, 3 of 5
					// energy is passed as current 3, min 0, max 5.
					display.UpdateHearts(currentEnergy, 0, maxEnergy, playerID);
				}
			}
		}
		
		public virtual void UpdateWeaponDisplay(InventoryEngineWeapon weaponItem)
		{
			if (WeaponDisplay != null)
			{
				WeaponDisplay.UpdateWeapon(weaponItem);
			}

			// A null weapon hides every energy display, and any weapon shows them again.
			if (weaponItem == null)
			{
				foreach (var display in EnergyList)
				{
					if (display == null) continue;
					display.gameObject.SetActive(false);
				}
			}
			else
			{
				foreach (var display in EnergyList)
				{
					if (display == null) continue;
					display.gameObject.SetActive(true);
				}
			}
		}
		
		protected IEnumerator SetupDisplayCoroutine()
		{
			// Yields one frame before reading the game manager, so this runs after the Start calls
			// of the first frame.
			yield return null;
			
			 _gameManager = (TCM_GameManager)MMPersistentSingleton<GameManager>.Instance;
		
			 if (_gameManager)
			 {
				 // Slot 0 of the weapon inventory is treated as the current weapon. If that slot
				 // holds null, the cast yields null and the energy displays are hidden.
				 var weapon = (InventoryEngineWeapon)_gameManager.WeaponInventory.Content[0];
				 UpdateWeaponDisplay(weapon);
			
			 }
		}

		public virtual void EnergyWarning(string playerID, float WarningValue, float currentValue)
		{
			if (EnergyList == null) return;
			if (EnergyList.Length == 0) return;

			foreach (TCM_HeartsGUI display in EnergyList)
			{
				if (display == null) continue;
				if (!display.isActiveAndEnabled) continue;

				if (display.PlayerID == playerID)
				{
					// Passes the threshold and the current value to each active energy display
					// that matches the player.
					display.NotEnoughWarning(WarningValue,currentValue, playerID);
				}
			}
		}
	}
}
