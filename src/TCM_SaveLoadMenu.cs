/*
 * Drives the new-game and load-game slot menus. Each slot's widgets are filled from that slot's
 * saved level. An access card is shown based on the first digit of the selected slot's scene name.
 * Slot presses become progress-manager calls followed by a level change. Initialization caches the
 * progress manager singleton, and LoadSlot, NewGameSlot and ContinueGame return early when it is
 * missing. Starting a new game on an occupied slot takes two steps: NewGameSlot stores the slot
 * index and opens the confirm screen, then ConfirmOverwriteGame resets that stored slot.
 */
using UnityEngine;
using UnityEngine.UI;
using MoreMountains.Tools;
using MoreMountains.CorgiEngine;

namespace SyviNo
{
	/// <summary>
	/// Custom save/load menu
	/// </summary>
	public class TCM_SaveLoadMenu : MonoBehaviour 
	{
        /// <summary>
        /// Scene-wired widgets for one save slot, plus the object whose SaveData.CurrentGameLevel
        /// decides whether the slot holds a save.
        /// </summary>
        [System.Serializable]
        public class SlotInfo
        {
            public Button SlotButton;
            public Image SlotImage;
            public Image ProfileIcon;
            public Text LevelText;
            public TCM_ProgressInfoObj ProgressInfo;
        }

        /// <summary>
        /// Array position is the slot index handed to the progress manager by LoadSlot, NewGameSlot
        /// and ConfirmOverwriteGame.
        /// </summary>
        public SlotInfo[] NewGameSlots;
        public SlotInfo[] LoadGameSlots;
        /// <summary>
        /// Indexed by the first digit of a saved scene name, as computed in
        /// GetProfileIconFromLevel.
        /// </summary>
        public Sprite[] ProfileIcons;
        /// <summary>
        /// Indexed the same way as ProfileIcons; selection hides all of them and then shows at most
        /// one.
        /// </summary>
        public Image[] AccessCards;

        public Button ContinueButton;

        public GameObject NewGameScreen;
        public GameObject LoadGameScreen;
        public GameObject ConfirmOverwriteScreen;
        public GameObject InfoScreen;
        public Image Overlay;

        protected TCM_ProgressManager _progressManager;
        /// <summary>
        /// Slot remembered by NewGameSlot while the overwrite confirmation is open, read later by
        /// ConfirmOverwriteGame.
        /// </summary>
        protected int _currentSlotIndex;

        /// <summary>
		/// On Start(), we initialize our object
		/// </summary>
		protected virtual void Start () 
		{
            Initialization();
		}

        protected virtual void Update()
        {
        }

        /// <summary>
        /// Placeholder for game initialization
        /// </summary>
        protected virtual void Initialization()
        {
            _progressManager = MMSingleton<TCM_ProgressManager>.Instance;
            if (_progressManager)
            {
                if (ContinueButton != null)
                {                    
                    // The auto-load runs only when a Continue button is wired, so the button's
                    // state reflects the level just restored; an empty CurrentGameLevel means
                    // there is nothing to continue.
                    _progressManager.AutoLoadSlotProgress();

                    string continueLevel = _progressManager.CurrentGameLevel;
                    ContinueButton.interactable = !string.IsNullOrEmpty(continueLevel);
                }
            }
            else
            {
                Debug.LogError("TCM_SaveLoadMenu : Cannot find Progress Manager!");
            }
            Cursor.visible = true;
        }

        public virtual void SetupLoadGameMenu()
        {
            LoadGameScreen.SetActive(true);
            InfoScreen.SetActive(true);

            // Hides any access card left over from an earlier selection before the slots are
            // refreshed.
            Deselect();
            for (int i = 0; i < LoadGameSlots.Length; i++)
            {
                SlotInfo slotInfo = LoadGameSlots[i];
                
                // Get info
                bool hasSlot = slotInfo.ProgressInfo != null ? !string.IsNullOrEmpty(slotInfo.ProgressInfo.SaveData.CurrentGameLevel) : false;
                string currentGameLevel = slotInfo.ProgressInfo.SaveData.CurrentGameLevel;
                // Turns the stored scene name into the slot label; the label and icon are assigned
                // even when hasSlot is false, but they stay hidden because their components are
                // disabled.
                string level = _progressManager.GetLevelNameFromScene(currentGameLevel);

                // Set file slots
                // Load game slot button are only active if there is existing save file
                slotInfo.SlotButton.interactable = hasSlot;
                slotInfo.SlotImage.enabled = hasSlot;
                slotInfo.ProfileIcon.enabled = hasSlot;
                // Null when the name is empty or its first character isn't a digit within
                // ProfileIcons' range.
                slotInfo.ProfileIcon.sprite = GetProfileIconFromLevel(currentGameLevel);
                slotInfo.LevelText.enabled = hasSlot;
                slotInfo.LevelText.text = level;
            }
        }

        public virtual void SetupNewGameMenu ()
        {
            NewGameScreen.SetActive(true);
            InfoScreen.SetActive(true);
            
            Deselect();
            for (int i = 0; i < NewGameSlots.Length; i++)
            {
                SlotInfo slotInfo = NewGameSlots[i];

                // Same derivation as the load menu, but SlotButton.interactable is left alone so
                // empty slots can still start a new game.
                bool hasSlot = slotInfo.ProgressInfo != null ? !string.IsNullOrEmpty(slotInfo.ProgressInfo.SaveData.CurrentGameLevel) : false;
                string currentGameLevel = slotInfo.ProgressInfo.SaveData.CurrentGameLevel;
                string level = _progressManager.GetLevelNameFromScene(currentGameLevel);

                // New game slots will always be active even if there is saved game data
                // When pressed, the confirmation screen will appear if there is already existing save data
                slotInfo.SlotImage.enabled = hasSlot;
                slotInfo.ProfileIcon.enabled = hasSlot;
                slotInfo.ProfileIcon.sprite = GetProfileIconFromLevel(currentGameLevel);
                slotInfo.LevelText.enabled = hasSlot;
                slotInfo.LevelText.text = level;
            }
        }

        public virtual void SelectLoadSlot(int index)
        {
            // An out-of-range index such as -1 clears the cards instead of selecting anything.
            if (index >= 0 && index < LoadGameSlots.Length)
            {
                SlotInfo slotInfo = LoadGameSlots[index];
                DisableAllAccessCards();
                // Shows only the card matching this slot's saved level; an empty level leaves
                // every card hidden.
                EnableAccessCard(slotInfo.ProgressInfo.SaveData.CurrentGameLevel);
            }
            else
            {
                Deselect();
            }
        }

        public virtual void SelectNewGameSlot (int index)
        {
            if (index >= 0 && index < NewGameSlots.Length)
            {
                SlotInfo slotInfo = NewGameSlots[index];
                DisableAllAccessCards();
                EnableAccessCard(slotInfo.ProgressInfo.SaveData.CurrentGameLevel);
            }
            else
            {
                Deselect();
            }
        }

        public virtual void Deselect ()
        {
            DisableAllAccessCards();
        }

        public virtual void LoadSlot (int index)
        {
            if (!_progressManager)
                return;

            // Only a slot that exists and holds a saved level is loaded; any other index is
            // ignored without feedback.
            if (index >= 0 && index < LoadGameSlots.Length && !string.IsNullOrEmpty(LoadGameSlots[index].ProgressInfo.SaveData.CurrentGameLevel))
            {
                // Load slot and save
                _progressManager.LoadSlotProgress(index);
                // Settings are written after the slot is loaded and before the level change.
                _progressManager.SaveGameSettings();

                // Goto level
                MMSingleton<LevelManager>.Instance.GotoLevel(LoadGameSlots[index].ProgressInfo.SaveData.CurrentGameLevel);
            }
        }

        public virtual void NewGameSlot (int index)
        {
            if (!_progressManager)
                return;

            if (index >= 0 && index < NewGameSlots.Length)
            {
                // An empty slot starts straight away; an occupied one goes through the
                // confirmation screen first.
                if (string.IsNullOrEmpty(NewGameSlots[index].ProgressInfo.SaveData.CurrentGameLevel))
                {
                    // Reset slot
                    _progressManager.ResetSlotProgress(index);
                    // After the reset is saved, the game opens the scene of the first
                    // DefaultLevelProgress entry, which acts as the start of every new game.
                    _progressManager.SaveGameSettings();

                    // Play first stage
                    MMSingleton<LevelManager>.Instance.GotoLevel(_progressManager.DefaultLevelProgress[0].SceneName);                    
                }
                else
                {
                    ConfirmOverwriteScreen.SetActive(true);
                    // Turns off the slot menu's TCM_GUIMenu while the confirmation is shown;
                    // ConfirmOverwriteGame turns it back on.
                    NewGameScreen.GetComponent<TCM_GUIMenu> ().enabled = false;
                    _currentSlotIndex = index;
                }
            }
        }

        public virtual void ConfirmOverwriteGame ()
        {
            ConfirmOverwriteScreen.SetActive(false);
            NewGameScreen.GetComponent<TCM_GUIMenu>().enabled = true;

            // Uses the index stored by NewGameSlot, which only opens this screen after passing its
            // own progress-manager check.
            _progressManager.ResetSlotProgress(_currentSlotIndex);
            _progressManager.SaveGameSettings();

            // Play first stage
            MMSingleton<LevelManager>.Instance.GotoLevel(_progressManager.DefaultLevelProgress[0].SceneName);
        }

        public virtual void ContinueGame ()
        {
            if (!_progressManager)
                return;

            // This is the same level that set the Continue button's state in Initialization.
            string continueLevel = _progressManager.CurrentGameLevel;
            if (!string.IsNullOrEmpty(continueLevel))
                MMSingleton<LevelManager>.Instance.GotoLevel(continueLevel);        
        }

        protected virtual Sprite GetProfileIconFromLevel (string sceneName)
        {
            if (string.IsNullOrEmpty(sceneName))
                return null;

            // char.GetNumericValue reads the first character as a digit, so a name starting with
            // '2' selects ProfileIcons[2], while a letter gives -1 and fails the range check.
            int value = (int)char.GetNumericValue(sceneName[0]);
            if (value >= 0 && value < ProfileIcons.Length)
                return ProfileIcons[value];

            return null;
        }

        protected virtual void EnableAccessCard(string sceneName)
        {
            if (string.IsNullOrEmpty(sceneName))
                return;

            // Uses the same first-digit mapping as GetProfileIconFromLevel, with an additional
            // skip for unassigned card entries.
            int index = (int)char.GetNumericValue(sceneName[0]);
            if (index >= 0 && index < AccessCards.Length)
            {                
                Image accessCard = AccessCards[index];
                if (accessCard != null)
                    accessCard.gameObject.SetActive (true);
            }
        }

        protected virtual void DisableAllAccessCards()
        {
            // Every entry must be assigned, because unlike EnableAccessCard this loop has no null
            // check.
            foreach (Image img in AccessCards)
                img.gameObject.SetActive(false);
            
        }
    }
}
