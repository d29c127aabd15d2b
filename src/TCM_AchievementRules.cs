/*
 * Keeps achievement state for the game and unlocks achievements in reaction to global events. On
 * wake it loads the achievement list and saved progress and caches the progress manager, and while
 * enabled it listens on six event channels. Level start and completion unlock by active scene
 * name, enemy deaths unlock by the killer's tag, and shop purchases check the remaining coffee
 * stock. Every unlock is passed on to Steam user stats, and two helpers read the progress manager
 * to test whether all upgrades are bought and all levels completed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using MoreMountains.Tools;
using MoreMountains.CorgiEngine;
using Steamworks;

namespace SyviNo
{
	public class TCM_AchievementRules: MMPersistentSingleton<TCM_AchievementRules>, MMEventListener<MoreMountains.Tools.MMGameEvent>, MMEventListener<MoreMountains.CorgiEngine.MMCharacterEvent>, MMEventListener<CorgiEngineEvent>, MMEventListener<MoreMountains.CorgiEngine.MMDamageTakenEvent>, MMEventListener<TCM_ShopEvent>, MMEventListener<MoreMountains.Tools.MMAchievementUnlockedEvent>
    {
        /// <summary>
        /// The inspector button calls ResetAchievements below by name; the bool only carries the
        /// attribute.
        /// </summary>
        [MMInspectorButton("ResetAchievements")]
        public bool ResetAchievementsBtn;
        
        protected TCM_ProgressManager _progressManager;

        protected virtual void Awake()
        {
            // load achievements data
            MMAchievementManager.LoadAchievementList();
            // Awake runs before OnEnable starts listening, so achievements are loaded before any
            // event can unlock one.
            MMAchievementManager.LoadSavedAchievements();
            // Cached once here; both Check helpers return false while it is null.
            _progressManager = TCM_ProgressManager.Instance;
        }

        /// <summary>
        /// OnEnable, we want to start listening for certain events
        /// </summary>
        protected virtual void OnEnable()
        {
            // Each subscription here has a matching unsubscribe in OnDisable, so a disabled
            // instance stops reacting to events.
            this.MMEventStartListening<MoreMountains.Tools.MMGameEvent>();
            this.MMEventStartListening<MoreMountains.CorgiEngine.MMCharacterEvent>();
            this.MMEventStartListening<CorgiEngineEvent>();
            this.MMEventStartListening<MMDamageTakenEvent>();
            this.MMEventStartListening<TCM_ShopEvent>();
            this.MMEventStartListening<MMAchievementUnlockedEvent>();
        }

        /// <summary>
        /// OnDisable, we want to stop listening for certain events
        /// </summary>
        protected virtual void OnDisable()
        {
            this.MMEventStopListening<MoreMountains.Tools.MMGameEvent>();
            this.MMEventStopListening<MoreMountains.CorgiEngine.MMCharacterEvent>();
            this.MMEventStopListening<CorgiEngineEvent>();
            this.MMEventStopListening<MMDamageTakenEvent>();
            this.MMEventStopListening<TCM_ShopEvent>();
            this.MMEventStopListening<MMAchievementUnlockedEvent>();
        }
        
        /// <summary>
        /// When we get a Save game event, we save the achievements
        /// </summary>
        /// <param name="gameEvent">Game event.</param>
        public virtual void OnMMEvent (MoreMountains.Tools.MMGameEvent gameEvent)
        {
            // Only the game event named Save is handled; other event names are ignored.
            switch (gameEvent.EventName)
            {
	            case "Save":
		            MMAchievementManager.SaveAchievements();
		            break;
            }
        }
        
        public virtual void OnMMEvent(MoreMountains.CorgiEngine.MMCharacterEvent characterEvent)
        {
        }

        public virtual void OnMMEvent(CorgiEngineEvent corgiEngineEvent)
        {
	        switch (corgiEngineEvent.EventType)
	        {
                case CorgiEngineEventTypes.LevelStart:
                    // Scenes are matched by exact active-scene name, so renaming a scene stops its
                    // achievement from unlocking.
                    if (SceneManager.GetActiveScene().name == "0.1_Tutorial_Final")
	                {
                        MMAchievementManager.UnlockAchievement("Clock In");
	                }
                    break;
                // At most one branch fires per completion, and a scene not named below unlocks
                // nothing.
                case CorgiEngineEventTypes.LevelComplete:
                    if (SceneManager.GetActiveScene().name == "0.1_Tutorial_Final")
                    {
                        MMAchievementManager.UnlockAchievement("Keyboard Warrior");
                    }
                    else if (SceneManager.GetActiveScene().name == "1.2_Tutorial_Final")
                    {
                        MMAchievementManager.UnlockAchievement("Assistant Manager");
                    }
                    else if (SceneManager.GetActiveScene().name == "1.1_CustomerService_Final")
                    {
	                    MMAchievementManager.UnlockAchievement("Damage Control");
                    }
		            else if (SceneManager.GetActiveScene().name == "1.3_CustomerService_Final")
		            {
			            MMAchievementManager.UnlockAchievement("Stress Manager");
		            }
		            else if (SceneManager.GetActiveScene().name == "2.1_HumanResources_Final")
		            {
			            MMAchievementManager.UnlockAchievement("Business As Usual");
		            }
		            else if (SceneManager.GetActiveScene().name == "3.3_Accounting_Final")
		            {
			            MMAchievementManager.UnlockAchievement("Balancing The Books");
		            }
		            else if (SceneManager.GetActiveScene().name == "4.1_R&D_Final")
		            {
			            MMAchievementManager.UnlockAchievement("Pay Day");
		            }
		            else if (SceneManager.GetActiveScene().name == "5.1_Marketing_Final")
		            {
			            MMAchievementManager.UnlockAchievement("Just Business");
		            }
		            else if (SceneManager.GetActiveScene().name == "5.3_Marketing_Final")
		            {
			            MMAchievementManager.UnlockAchievement("Middle Management");
		            }
		            else if (SceneManager.GetActiveScene().name == "6.1_Sales&Legal_Final")
		            {
			            MMAchievementManager.UnlockAchievement("Punch Card");
		            }
		            else if (SceneManager.GetActiveScene().name == "7.0_FinalBoss_Final")
		            {
			            MMAchievementManager.UnlockAchievement("Hostile Takeover");
		            }
		            else if (SceneManager.GetActiveScene().name == "7.1_Lobby_Final")
		            {
			            // complete the game in under 15 minutes
			            float playTimeInMinutes = MMSingleton<TCM_ProgressManager>.Instance.PlayTime / 60; 
			            // The three thresholds are independent checks, so a fast run unlocks every
			            // one it beats. A PlayTime of 540 gives 9 minutes, which unlocks the
			            // under-15 and under-10 achievements but not the under-5 one.
			            if (playTimeInMinutes < 15.0f)
			            {
				            MMAchievementManager.UnlockAchievement("Office Hours");
			            }
			            // complete the game in under 10 minutes
			            if (playTimeInMinutes < 10.0f)
			            {
				            MMAchievementManager.UnlockAchievement("Peak Hour");
			            }
			            // complete the game in under 5 minutes
			            if (playTimeInMinutes < 5.0f)
			            {
				            MMAchievementManager.UnlockAchievement("Rush Hour");
			            }
			            // The same condition is also checked after each shop purchase, so
			            // Salaryman can unlock either here or at the purchase that completes the
			            // upgrade set.
			            if (CheckAllUpgradesUnlocked() && CheckAllLevelsCompleted())
			            {
				            // complete the game after obtaining all upgrades
				            MMAchievementManager.UnlockAchievement("Salaryman");
			            }
		            }
                    break;
	        }
        }

        public virtual void OnMMEvent(MMDamageTakenEvent damageTakenEvent)
        {
	        // Only deaths of AI characters count. Health must be at or below zero and the affected
	        // character must be set before the instigator's tag picks the achievement.
	        if (damageTakenEvent.CurrentHealth <= 0 && damageTakenEvent.AffectedCharacter != null && damageTakenEvent.AffectedCharacter.CharacterType == Character.CharacterTypes.AI)
	        {
                // Tags are tested in order and the first match wins; an instigator with none of
                // these tags unlocks nothing.
                if (damageTakenEvent.Instigator.CompareTag("Shredder"))
                {
	                MMAchievementManager.UnlockAchievement("Not Safe for Work");
                }
                else if (damageTakenEvent.Instigator.CompareTag("Ice Block"))
                {
	                MMAchievementManager.UnlockAchievement("Workplace Hazard");
                }
		        else if (damageTakenEvent.Instigator.CompareTag("Turret"))
		        {
			        MMAchievementManager.UnlockAchievement("Conflict Resolution");
		        }
		        else if (damageTakenEvent.Instigator.CompareTag("Crusher"))
		        {
			        MMAchievementManager.UnlockAchievement("Safety Training");
		        }
	        }
        }

        public void OnMMEvent(TCM_ShopEvent shopEvent)
        {
	        // Only purchases are considered; other shop event types do nothing.
	        if (shopEvent.EventType == TCM_ShopEventTypes.Purchase)
	        {
                // no coffees left in the shop
                int totalCoffees = 0;
                // Sums the quantities of all non-null inventory entries. An empty or all-null
                // inventory also totals zero and unlocks the achievement.
                foreach (var itemCoffee in shopEvent.ShopInventory.Content)
                {
                    if (itemCoffee != null)
                    {
                        totalCoffees += itemCoffee.Quantity;
                    }
                }

                if (totalCoffees == 0)
                {
                    MMAchievementManager.UnlockAchievement("Coffee Addict");
                }
                
                if (CheckAllUpgradesUnlocked() && CheckAllLevelsCompleted())
                {
                    // complete the game after obtaining all upgrades
                    MMAchievementManager.UnlockAchievement("Salaryman");
                }
	        }
        }

        public virtual void OnMMEvent(MMAchievementUnlockedEvent achievementUnlockedEvent)
        {
            // Mirrors every local unlock to Steam by achievement ID, so the IDs passed to
            // UnlockAchievement are the names Steam receives.
            SteamUserStats.SetAchievement(achievementUnlockedEvent.Achievement.AchievementID);
        }

        public virtual void ResetAchievements()
		{
			// Resets the achievements of the list identified as AchievementsList.
			MMAchievementManager.ResetAchievements("AchievementsList");
		}
        
        protected virtual bool CheckAllUpgradesUnlocked()
        {
            if (_progressManager == null)
            {
                return false;
            }
            // All six saved values must meet their thresholds: max health at least 15, max energy
            // at least 20, energy recovery delay at most 3, and the three unlock flags set.
            return (_progressManager._savedMaxHealth >= 15 && _progressManager._savedMaxEnergy >= 20 && _progressManager._savedEnergyRecoveryDelay <= 3f && 
                    _progressManager._savedInvulnerableDash && _progressManager._savedDelegation && _progressManager._savedVampireSword);
        }
        
        protected virtual bool CheckAllLevelsCompleted()
        {
            if (_progressManager == null)
            {
                return false;
            }
            TCM_ProgressManager.LevelData[] levelProgress = _progressManager.GetLevelProgress();
            // An empty level list counts as not completed, so Salaryman cannot unlock before
            // progress holds any level.
            if (levelProgress.Length == 0)
            {
                return false;
            }
            for (int i = 0; i < levelProgress.Length; i++)
            {
                // Returns at the first incomplete level; the result is true only when every entry
                // is complete.
                if (!levelProgress[i].LevelComplete)
                {
                    return false;
                }
            }
            return true;
        }
	}
}
