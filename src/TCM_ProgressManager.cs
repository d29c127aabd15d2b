/*
 * Keeps one run's progress and the game-wide settings, moving them between the live player and
 * inventories, an in-memory mirror of fields, and files written through MMSaveLoadManager. Each
 * save slot is a PlayerSaveData file named by slot number, while volumes, input bindings, the
 * GroundEmail value and the current slot share one GameSettings file. Awake reads the settings
 * first so the remembered slot is known. On each LevelStart event, Initialization runs one frame
 * later: it finds the player and managers, loads that slot, marks the scene unlocked and saves
 * straight away. Saving copies player and inventory state into the _saved fields and then into a
 * new PlayerSaveData, and loading does the reverse; each save also rewrites the settings file and
 * refreshes the slot-info assets.
 */
using System.Collections;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using MoreMountains.CorgiEngine;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using SyviNo;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SyviNo
{
    public class TCM_ProgressManager : MMSingleton<TCM_ProgressManager>, MMEventListener<CorgiEngineEvent>
    {
        /// <summary>
        /// One entry of the level list; entries are matched by SceneName, and their array order
        /// decides which level counts as next when one is completed.
        /// </summary>
        [System.Serializable]
        public class LevelData
        {
            public string LevelName;
            public string SceneName;
            public bool LevelComplete;
            public bool LevelUnlocked;
        }    

        /// <summary>
        /// Contents of one slot file; SaveSlotProgress sets every field before writing, and
        /// LoadSlotProgress copies them back to the player and the _saved fields.
        /// </summary>
        [System.Serializable]
        public class PlayerSaveData
        {
            public int Health = 50;
            public int MaxHealth = 50;
            public int Energy = 10;
            public int MaxEnergy = 10;
            public float EnergyRecoveryDelay;
            public int Coupon = 0;
            public bool InvulnerableDash = false;
            public bool Delegation = false;
            public bool VampireSword = false;
            public bool LastHitInvulnerability = false;

            public string CurrentGameLevel = "";
            public LevelData[] LevelProgress;
            public float PlayTime;
            /// <summary>
            /// Time.time at the moment of saving; LoadSlotProgress does not read it back.
            /// </summary>
            public float LastSavedTime;

            /// <summary>
            /// Each inventory is stored as a SerializedInventory snapshot, and an unassigned
            /// inventory is saved as a new, empty one.
            /// </summary>
            public SerializedInventory MainInv = new SerializedInventory();
            public SerializedInventory WeaponInv = new SerializedInventory();
            public SerializedInventory ShopInv = new SerializedInventory();           
        }

        /// <summary>
        /// Settings shared by all slots in one file; CurrentSaveLoadSlot lets the last used slot
        /// survive a restart, since Awake reads it before any slot is loaded.
        /// </summary>
        [System.Serializable]
        public class GameSettings
        {
            public int CurrentSaveLoadSlot;
            public TCM_InputDatabase InputKeys;
            public float MasterVolume = 1f;
            public float SfxVolume = 1f;
            public float BgmVolume = 1f;
            public float VoVolume = 1f;
            public string GroundEmail = "";

            /// <summary>
            /// Gives a fresh object slot 0, volumes of 1 and the TCM_InputDatabase default
            /// bindings, so it is complete even before the manager fills it.
            /// </summary>
            public GameSettings()
            {
                CurrentSaveLoadSlot = 0;
                MasterVolume = 1f;
                SfxVolume = 1f;
                BgmVolume = 1f;
                VoVolume = 1f;
                InputKeys = TCM_InputDatabase.Default();
                GroundEmail = "";
            }
        }


        /// <summary>
        /// One asset per slot, indexed by slot number; RefreshSlotsInfo copies each slot file's
        /// data into the asset with the same index.
        /// </summary>
        [Header("Slot Info")]
        public TCM_ProgressInfoObj[] SlotInfoObjs;

        /// <summary>
        /// The Default values below are what ResetSlotProgress and ResetGameSettings write into the
        /// saved state; DefaultLevelProgress also supplies level names and DefaultInput the
        /// fallback bindings.
        /// </summary>
        [Header("Health")]
        public int DefaultHealth = 50;
        public int DefaultMaxHealth = 50;

        [Header("Energy")]
        public int DefaultEnergy = 100;
        public int DefaultMaxEnergy = 100;
        public float DefaultEnergyRecoveryDelay = 5f;

        [Header("Coupon")]
        public int DefaultCoupon = 0;

        [Header("Upgrades")]
        public bool DefaultInvulnerableDash = false;
        public bool DefaultDelegation = false;
        public bool DefaultVampireSword = false;
        public bool DefaultLastHitInvulnerability = false;

        [Header("Main Inventory")]
        public Inventory MainInventory;
        /// <summary>
        /// On reset the inventory is resized to DefaultMainInvSize, then each non-null item here is
        /// added at its MaximumStack.
        /// </summary>
        public InventoryItem[] DefaultMainInvContent;
        public int DefaultMainInvSize = 5;

        [Header("Weapon Inventory")]
        public Inventory WeaponInventory;
        public InventoryItem[] DefaultWeaponInvContent;
        public int DefaultWeaponInvSize = 5;

        [Header("Shop Inventory")]
        public Inventory ShopInventory;
        public InventoryItem[] DefaultShopInvContent;
        public int DefaultShopInvSize = 5;

        [Header("Level Progress")]
        public int DefaultSaveLoadSlot = 0;
        /// <summary>
        /// Array order matters: completing one entry unlocks the following one, and
        /// GetLatestLevelName scans in this order.
        /// </summary>
        public LevelData[] DefaultLevelProgress;

        [Header("Input")]
        public TCM_InputPresetObj DefaultInput;

        [Header("Audio")]
        public float DefaultMasterVolume = 1f;
        public float DefaultSfxVolume = 1f;
        public float DefaultBgmVolume = 1f;
        public float DefaultVoVolume = 1f;

        /// <summary>
        /// Mirror of the state last saved, loaded or reset; SaveSlotProgress writes these to disk,
        /// and they are the only source when no player is known. MMReadOnly shows them in the
        /// inspector without allowing edits.
        /// </summary>
        [Header("Status")]
        [MMReadOnly] public int _savedHealth = 5;
        [MMReadOnly] public int _savedMaxHealth = 5;
        [MMReadOnly] public int _savedEnergy = 100;
        [MMReadOnly] public int _savedMaxEnergy = 100;
        [MMReadOnly] public float _savedEnergyRecoveryDelay = 5f;
        [MMReadOnly] public int _savedCoupon = 0;
        [MMReadOnly] public bool _savedInvulnerableDash = false;
        [MMReadOnly] public bool _savedDelegation = false;
        [MMReadOnly] public bool _savedVampireSword = false;
        [MMReadOnly] public bool _savedLastHitInvulnerability = false;

        [MMReadOnly] public string _currentGameLevel = "";
        [MMReadOnly] public int _currentSaveLoadSlot = 0;
        [MMReadOnly] public LevelData[] _savedLevelProgress;
        [MMReadOnly] public float _savedPlayTime = 0f;

        [MMReadOnly] public float _savedMasterVolume = 1f;
        [MMReadOnly] public float _savedSfxVolume = 1f;
        [MMReadOnly] public float _savedBgmVolume = 1f;
        [MMReadOnly] public float _savedVoVolume = 1f;

        [MMReadOnly] public TCM_InputDatabase _savedInputKeys;
        [MMReadOnly] public string _savedGroundEmail = "";

        /// <summary>
        /// Time.time of the last save; it is used to add elapsed time to _savedPlayTime and to
        /// ignore a LevelComplete arriving within 1 second of a save.
        /// </summary>
        protected float _lastSavedTime;
        protected float _lastLoadTime;

        /// <summary>
        /// Each MMInspectorButton draws an inspector button that calls the named method; the bool
        /// fields only carry the attribute.
        /// </summary>
        [MMInspectorButton("ResetDefaultSlotProgress")]
        public bool ResetDefaultSlotBtn;
        [MMInspectorButton("SaveDefaultSlotProgress")]
        public bool SaveDefaultSlotBtn;
        [MMInspectorButton("LoadDefaultSlotProgress")]
        public bool LoadDefaultSlotBtn;
        [MMInspectorButton("ResetGameSettings")]
        public bool ResetSettingsBtn;
        [MMInspectorButton("DeleteEverything")]
        public bool DeleteEverythingBtn;
        [MMInspectorButton("RefreshSlotsInfo")]
        public bool RefreshSlotsInfoBtn;

        protected TCM_GameManager _gameManager;
        protected TCM_InputManager _inputManager;

        /// <summary>
        /// Slot files are named from _saveFileName, a space, the slot number and the extension,
        /// e.g. slot 2 gives Slot 2.data, all under this folder; settings use one fixed file name
        /// in the same folder.
        /// </summary>
        protected const string _saveFolderName = "SyviNo Saves";
        protected const string _saveFileName = "Slot";
        protected const string _saveFileExtension = ".data";
        protected const string _saveSettingsName = "Settings.data";
        /// <summary>
        /// FMOD VCA paths; Awake resolves them into the handles below, and LoadGameSettings uses
        /// those handles to apply volumes.
        /// </summary>
        protected const string _masterVcaName = "vca:/Main";
        protected const string _sfxVcaName = "vca:/SFX";
        protected const string _bgmVcaName = "vca:/Music";
        protected const string _voVcaName = "vca:/VO";
        protected VCA _masterVca;
        protected VCA _sfxVca;
        protected VCA _bgmVca;
        protected VCA _voVca;

        public string CurrentGameLevel { get => _currentGameLevel; set => _currentGameLevel = value; }
        /// <summary>
        /// Returns the live array, not a copy, so changes made through it alter what the next save
        /// writes.
        /// </summary>
        public LevelData[] LevelProgress { get => _savedLevelProgress; }
        public float LastSavedTime { get => _lastSavedTime; }
        public float PlayTime { get => _savedPlayTime; }

        #region GameSettings
        /// <summary>
        /// The volume setters only change the stored value; FMOD volumes change when
        /// LoadGameSettings runs, and the file changes only when SaveGameSettings runs.
        /// </summary>
        public float MasterVolume { get => _savedMasterVolume; set => _savedMasterVolume = value; }

        public float SfxVolume { get => _savedSfxVolume; set => _savedSfxVolume = value; }

        public float BgmVolume { get => _savedBgmVolume; set => _savedBgmVolume = value; }

        public float VoVolume { get => _savedVoVolume; set => _savedVoVolume = value; }

        public string GRoundEmail { get => _savedGroundEmail; set => _savedGroundEmail = value; }
        #endregion

        public int CurrentSaveLoadSlot { get => _currentSaveLoadSlot; }

        /// <summary>
        /// Set in Initialization after LevelStart; until then it is null, and saves write the
        /// _saved fields as they stand.
        /// </summary>
        public TCM_Player Player { get; protected set; }

        /// <summary>
        /// The VCA handles must exist before LoadGameSettings, which sets their volumes. Bindings
        /// cannot reach the input manager yet, because _inputManager is assigned only in
        /// Initialization, which loads the settings again.
        /// </summary>
        protected virtual void Awake()
        {
            _currentSaveLoadSlot = DefaultSaveLoadSlot;

            _masterVca = RuntimeManager.GetVCA(_masterVcaName);
            _sfxVca = RuntimeManager.GetVCA(_sfxVcaName);
            _bgmVca = RuntimeManager.GetVCA(_bgmVcaName);
            _voVca = RuntimeManager.GetVCA(_voVcaName);

            LoadGameSettings();
        }

        protected virtual void Start()
        {
        }

        /// <summary>
        /// Registers for CorgiEngineEvent so OnMMEvent receives LevelStart and LevelComplete;
        /// OnDisable removes the registration.
        /// </summary>
        protected virtual void OnEnable()
        {
            this.MMEventStartListening();
        }

        protected virtual void OnDisable()
        {
            this.MMEventStopListening();
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>
        /// Waits one frame, so Initialization runs after the frame in which LevelStart was raised
        /// rather than inside the event dispatch.
        /// </summary>
        protected virtual IEnumerator InitRoutine()
        {
            yield return null;
            Initialization();
        }

        /// <summary>
        /// Find and remember player, and load last save slot progress.
        /// </summary>
        protected virtual void Initialization()
        {
            // Only the first player registered with LevelManager is used.
            Character player = LevelManager.Instance.Players[0];
            if (player)
            {
                Player = player.GetComponent<TCM_Player>();
            }
            else
            {
                Debug.LogError("Progress Manager: Player not found!");
            }

            // The cast requires GameManager.Instance to be a TCM_GameManager; the null check
            // covers only a missing instance.
            _gameManager = (TCM_GameManager)GameManager.Instance;
            if (!_gameManager)
            {
                Debug.LogError("Progress Manager: Game Manager not found!");
            }

            _inputManager = (TCM_InputManager)InputManager.Instance;
            if (!_inputManager)
            {
                Debug.LogError("Progress Manager: Input Manager not found!");
            }

            // Both timestamps start now, so the first save adds almost no play time for the period
            // before this level began.
            _lastLoadTime = Time.time;
            _lastSavedTime = Time.time;

            // Loads the slot remembered by the settings read in Awake; LoadGameSettings runs again
            // so the saved bindings reach the input manager, which is now known.
            AutoLoadSlotProgress();
            LoadGameSettings();

            // Replaces the level name read from the slot with the scene actually running, then
            // unlocks that scene's entry and saves, so reaching a level is stored at once.
            _currentGameLevel = SceneManager.GetActiveScene().name;

            UnlockOrCompleteLevel(SceneManager.GetActiveScene().name, true, false);

            AutoSaveSlotProgress();

        }

        /// <summary>
        /// LevelComplete is handled only if more than 1 second has passed since the last save. For
        /// example, after a save at Time.time 40.0, a LevelComplete at 40.6 is ignored, while one
        /// at 41.5 completes the scene, unlocks the next entry and saves.
        /// </summary>
        public virtual void OnMMEvent(CorgiEngineEvent gameEvent)
        {
            switch (gameEvent.EventType)
            {
                case CorgiEngineEventTypes.LevelStart:
                    StartCoroutine(InitRoutine());
                    break;

                case CorgiEngineEventTypes.LevelComplete:
                    if (Time.time - _lastSavedTime > 1f)
                    {
                        UnlockOrCompleteLevel(SceneManager.GetActiveScene().name, true, true);
                        AutoSaveSlotProgress();
                    }
                    break;
            }
        }

        #region Level Progress
        /// <summary>
        /// Scans in array order and returns the SceneName of the first entry that is unlocked but
        /// not complete; for entries complete, unlocked and locked it returns the second. It
        /// returns an empty string when no such entry exists.
        /// </summary>
        public virtual string GetLatestLevelName()
        {
            for (int i = 0; i < _savedLevelProgress.Length; i++)
            {
                LevelData data = _savedLevelProgress[i];
                if (!data.LevelComplete && data.LevelUnlocked)
                {
                    return data.SceneName;
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the stored entry itself, so setting its flags changes saved progress; it returns
        /// null when no SceneName matches.
        /// </summary>
        public virtual LevelData GetLevelData(string sceneName)
        {
            for (int i = 0; i < _savedLevelProgress.Length; i++)
            {
                LevelData data = _savedLevelProgress[i];
                if (data.SceneName == sceneName)
                {
                    return data;
                }
            }
            return null;
        }

        public virtual LevelData[] GetLevelProgress()
        {
            return _savedLevelProgress;
        }

        /// <summary>
        /// Looks in DefaultLevelProgress, not the saved array, so names come from the inspector
        /// list; it returns an empty string if the scene is not listed.
        /// </summary>
        public virtual string GetLevelNameFromScene(string sceneName)
        {
            for (int i = 0; i < DefaultLevelProgress.Length; i++)
            {
                if (sceneName == DefaultLevelProgress[i].SceneName)
                {
                    return DefaultLevelProgress[i].LevelName;
                }
            }

            return "";
        }

        /// <summary>
        /// Matches on SceneName even though the parameter is called levelName. Every matching entry
        /// is updated, and true is returned if at least one entry matched, even when both flags are
        /// false. Completing entry i also unlocks entry i + 1 unless i is the last index.
        /// </summary>
        public virtual bool UnlockOrCompleteLevel(string levelName, bool unlock, bool complete)
        {
            bool b_success = false;

            for (int i = 0; i < _savedLevelProgress.Length; i++)
            {
                if (_savedLevelProgress[i].SceneName == levelName)
                {
                    if (unlock)
                    {
                        _savedLevelProgress[i].LevelUnlocked = true;
                    }

                    if (complete)
                    {
                        _savedLevelProgress[i].LevelComplete = true;

                        // also unlock next level
                        if (i < _savedLevelProgress.Length - 1)
                        {
                            _savedLevelProgress[i + 1].LevelUnlocked = true;
                        }
                    }

                    b_success = true;
                }
            }

            return b_success;
        }
        #endregion

        #region SaveLoadProgress
        /// <summary>
        /// Saves to whichever slot was last saved, loaded or read from the settings file.
        /// </summary>
        public virtual bool AutoSaveSlotProgress()
        {
            return SaveSlotProgress(_currentSaveLoadSlot);
        }

        /// <summary>
        /// Copies the live player and inventories into the _saved fields, builds a PlayerSaveData
        /// from them and writes it. It then makes this slot current, rewrites the settings file so
        /// the slot is remembered, and refreshes the slot-info assets. It always returns true.
        /// </summary>
        public virtual bool SaveSlotProgress(int slot)
        {
            // Update player saved status
            if (Player)
            {
                // Without a player these fields keep their last loaded or reset values, and those
                // are what gets written.
                _savedMaxHealth = Player.MaxHealth;
                _savedHealth = Player.Health;

                _savedMaxEnergy = Player.MaxEnergy;
                _savedEnergy = Player.Energy;
                _savedEnergyRecoveryDelay = Player.EnergyRecoveryDelay;

                _savedCoupon = Player.Coupon;
                _savedInvulnerableDash = Player.InvulnerableDash;
                _savedDelegation = Player.Delegation;
                _savedVampireSword = Player.VampireSword;
                _savedLastHitInvulnerability = Player.LastHitInvulnerability;
            }

            // save inventory
            SerializedInventory mainInv = new SerializedInventory();
            if (MainInventory)
            {
                MainInventory.FillSerializedInventory(mainInv);
                // Besides the snapshot for this slot, each inventory also writes its own save
                // through SaveInventory.
                MainInventory.SaveInventory();
            }

            SerializedInventory weaponInv = new SerializedInventory();
            if (WeaponInventory)
            {
                WeaponInventory.FillSerializedInventory(weaponInv);
                WeaponInventory.SaveInventory();
            }

            SerializedInventory shopInv = new SerializedInventory();
            if (ShopInventory)
            {
                ShopInventory.FillSerializedInventory(shopInv);
                ShopInventory.SaveInventory();
            }

            // create saveData
            if (_lastSavedTime > 0f)
            {
                // Adds the time since the previous save; e.g. a last save at 30 s and a save now
                // at 90 s adds 60 s. Because _lastSavedTime then becomes now, no interval is
                // counted twice.
                _savedPlayTime += Time.time - _lastSavedTime;
            }
            PlayerSaveData saveData = new PlayerSaveData();

            saveData.MaxHealth = _savedMaxHealth;
            saveData.Health = _savedHealth;

            saveData.MaxEnergy = _savedMaxEnergy;
            saveData.Energy = _savedEnergy;
            saveData.EnergyRecoveryDelay = _savedEnergyRecoveryDelay;

            saveData.Coupon = _savedCoupon;
            saveData.InvulnerableDash = _savedInvulnerableDash;
            saveData.Delegation = _savedDelegation;
            saveData.VampireSword = _savedVampireSword;
            saveData.LastHitInvulnerability = _savedLastHitInvulnerability;

            saveData.CurrentGameLevel = _currentGameLevel;
            // Stores the same array reference that the in-memory progress uses.
            saveData.LevelProgress = _savedLevelProgress;
            saveData.PlayTime = _savedPlayTime;
            saveData.LastSavedTime = Time.time;

            saveData.MainInv = mainInv;
            saveData.WeaponInv = weaponInv;
            saveData.ShopInv = shopInv;

            // save                        
            MMSaveLoadManager.Save(saveData,  _saveFileName + " " + slot + _saveFileExtension, _saveFolderName);

            // refresh saveLoadSlot
            _currentSaveLoadSlot = slot; _lastSavedTime = Time.time;
            // Persists _currentSaveLoadSlot, just set to this slot, so the next start resumes
            // here.
            SaveGameSettings();
            RefreshSlotsInfo();
            
            // Slots are zero-based in code and shown one-based in logs, so slot 0 logs as Slot 1.
            Debug.Log("TCM_Progress Manager : Save Slot " + (slot + 1) + " Success!");
            return true;
        }

        public virtual bool AutoLoadSlotProgress()
        {
            return LoadSlotProgress(_currentSaveLoadSlot);
        }

        /// <summary>
        /// Reads the slot file; when it is missing, the method returns false and leaves all state
        /// unchanged. On success the data goes to the player and inventories only if a player is
        /// known, always goes to the _saved fields, and this slot then becomes current.
        /// </summary>
        public virtual bool LoadSlotProgress(int slot)
        {
            bool isLoaded = false;

            // load
            PlayerSaveData data = (PlayerSaveData)MMSaveLoadManager.Load(typeof(PlayerSaveData), _saveFileName + " " + slot + _saveFileExtension, _saveFolderName);

            if (data != null)
            {
                // transfer to player
                if (Player)
                {
                    Player.MaxHealth = data.MaxHealth;
                    Player.Health = data.Health;

                    Player.MaxEnergy = data.MaxEnergy;
                    Player.Energy = data.Energy;
                    Player.EnergyRecoveryDelay = data.EnergyRecoveryDelay;

                    Player.Coupon = data.Coupon;
                    Player.InvulnerableDash = data.InvulnerableDash;
                    Player.Delegation = data.Delegation;
                    Player.VampireSword = data.VampireSword;
                    Player.LastHitInvulnerability = data.LastHitInvulnerability;

                    // transfer inventory
                    if (MainInventory)
                    {
                        MainInventory.ExtractSerializedInventory(data.MainInv);
                        // Raises InventoryLoaded under this inventory's name so its listeners
                        // learn the contents were replaced.
                        MMInventoryEvent.Trigger(MMInventoryEventType.InventoryLoaded, null, MainInventory.name, null, 0, 0);
                    }

                    if (WeaponInventory)
                    {
                        WeaponInventory.ExtractSerializedInventory(data.WeaponInv);
                        MMInventoryEvent.Trigger(MMInventoryEventType.InventoryLoaded, null, WeaponInventory.name, null, 0, 0);
                    }

                    if (ShopInventory)
                    {
                        ShopInventory.ExtractSerializedInventory(data.ShopInv);
                        MMInventoryEvent.Trigger(MMInventoryEventType.InventoryLoaded, null, ShopInventory.name, null, 0, 0);
                    }
                }

                // transfer to saved variables
                _savedMaxHealth = data.MaxHealth;
                // The _saved fields are updated even without a player, so a later save keeps this
                // slot's values.
                _savedHealth = data.Health;

                _savedMaxEnergy = data.MaxEnergy;
                _savedEnergy = data.Energy;
                _savedEnergyRecoveryDelay = data.EnergyRecoveryDelay;

                _savedCoupon = data.Coupon;
                _savedInvulnerableDash = data.InvulnerableDash;
                _savedDelegation = data.Delegation;
                _savedVampireSword = data.VampireSword;
                _savedLastHitInvulnerability = data.LastHitInvulnerability;

                _currentGameLevel = data.CurrentGameLevel;
                // Replaces the progress array with the loaded one; arrays or entries obtained
                // earlier through LevelProgress or GetLevelData no longer belong to the current
                // data.
                _savedLevelProgress = data.LevelProgress;
                _savedPlayTime = data.PlayTime;

                // load succesful
                isLoaded = true;

                _lastLoadTime = Time.time;
                _currentSaveLoadSlot = slot;
                RefreshSlotsInfo();
            }

            // log
            if (isLoaded)
            {
                Debug.Log("TCM_Progress Manager : Load Slot " + (slot + 1) + " Success!");
            }
            else
            {
                Debug.Log("TCM_Progress Manager : Load Slot " + (slot + 1) + " Failed!");
            }

            return isLoaded;
        }

        public virtual void ResetAutoSlotProgress()
        {
            ResetSlotProgress(_currentSaveLoadSlot);
        }

        /// <summary>
        /// Puts default stats, inventories and level progress into memory, then saves them to the
        /// slot and loads them back, which pushes the defaults onto the player and raises the
        /// inventory events. All three inventories are used without null checks, so they must be
        /// assigned.
        /// </summary>
        public virtual void ResetSlotProgress(int slot)
        {
            _savedMaxHealth = DefaultMaxHealth;
            _savedHealth = DefaultHealth;

            _savedMaxEnergy = DefaultMaxEnergy;
            _savedEnergy = DefaultEnergy;
            _savedEnergyRecoveryDelay = DefaultEnergyRecoveryDelay;

            _savedCoupon = DefaultCoupon;
            _savedInvulnerableDash = DefaultInvulnerableDash;
            _savedDelegation = DefaultDelegation;
            _savedVampireSword = DefaultVampireSword;
            _savedLastHitInvulnerability = DefaultLastHitInvulnerability;

            MainInventory.EmptyInventory();
            MainInventory.ResizeArray(DefaultMainInvSize);
            foreach (InventoryItem item in DefaultMainInvContent)
            {
                if (item)
                {
                    // Each default item is added as one full stack of its MaximumStack; null
                    // entries in the content list are skipped.
                    MainInventory.AddItem(item, item.MaximumStack);
                }
            }

            WeaponInventory.EmptyInventory();
            WeaponInventory.ResizeArray(DefaultWeaponInvSize);
            foreach (InventoryItem item in DefaultWeaponInvContent)
            {
                if (item)
                {
                    WeaponInventory.AddItem(item, item.MaximumStack);
                }
            }

            ShopInventory.EmptyInventory();
            ShopInventory.ResizeArray(DefaultShopInvSize);
            foreach (InventoryItem item in DefaultShopInvContent)
            {
                if (item)
                {
                    ShopInventory.AddItem(item, item.MaximumStack);
                }
            }

            _savedLevelProgress = DefaultLevelProgress;
            _currentGameLevel = "";
            _savedPlayTime = 0f;
            // Setting _lastSavedTime to now makes the save below add 0 to the play time, which was
            // just reset to 0.
            _lastSavedTime = Time.time;

            Debug.Log("TCM_Progress Manager : Reset Slot " + (slot + 1) + " Success!");

            SaveSlotProgress(slot);
            LoadSlotProgress(slot);
        }

        public virtual void DeleteEverything()
        {
            // delete save files
            MMSaveLoadManager.DeleteSaveFolder(_saveFolderName);

            // reset
            for (int i = 4; i >= 0; i--)
            {
                // Deletes the whole save folder first, then rebuilds slots 4 down to 0 with
                // defaults, each reset writing a fresh file. Going downward leaves slot 0 as the
                // last loaded and current slot, and the game settings are reset and rewritten
                // last.
                ResetSlotProgress(i);
            }
            ResetGameSettings();

            // log
            Debug.Log("TCM_Progress Manager : Deleted All Saves & Game Settings!");
        }
        #endregion

        #region DefaultSaveLoadSlot
        /// <summary>
        /// Inspector-button targets that act on DefaultSaveLoadSlot instead of the current slot.
        /// </summary>
        protected virtual void SaveDefaultSlotProgress()
        {
            SaveSlotProgress(DefaultSaveLoadSlot);
        }

        protected virtual void LoadDefaultSlotProgress()
        {
            LoadSlotProgress(DefaultSaveLoadSlot);
        }

        protected virtual void ResetDefaultSlotProgress()
        {
            ResetSlotProgress(DefaultSaveLoadSlot);
        }
        #endregion

        #region GameSettings
        /// <summary>
        /// A value of -1 or less leaves that volume unchanged, so a caller can set one channel;
        /// e.g. 0.5, -1, -1, -1 changes only master. Nothing is applied to FMOD or saved here.
        /// </summary>
        public virtual void UpdateAudioSettings(float masterVol, float sfxVol, float bgmVol, float voVol)
        {
            if (masterVol > -1f)
            {
                _savedMasterVolume = masterVol;
            }

            if (sfxVol > -1f)
            {
                _savedSfxVolume = sfxVol;
            }

            if (bgmVol > -1f)
            {
                _savedBgmVolume = bgmVol;
            }

            if (voVol > -1f)
            {
                _savedVoVolume = voVol;
            }
        }

        /// <summary>
        /// A null or empty address leaves the stored one as it is, but the settings file is written
        /// either way.
        /// </summary>
        public virtual void SaveGRoundEmail(string s_email)
        {
            if (!string.IsNullOrEmpty(s_email))
            {
                _savedGroundEmail = s_email;
            }

            SaveGameSettings();
        }
        public virtual string GetGRoundEmail()
        {
            return _savedGroundEmail;
        }

        /// <summary>
        /// Builds a GameSettings from the in-memory values and writes it. Bindings come from the
        /// live input manager when there is one; otherwise they come from the DefaultInput preset
        /// if none are stored yet, and otherwise the stored ones are kept. The file receives a
        /// further Clone of _savedInputKeys rather than the field itself.
        /// </summary>
        public virtual bool SaveGameSettings()
        {
            GameSettings gameSettings = new GameSettings();

            gameSettings.MasterVolume = _savedMasterVolume;
            gameSettings.SfxVolume = _savedSfxVolume;
            gameSettings.BgmVolume = _savedBgmVolume;
            gameSettings.VoVolume = _savedVoVolume;
            gameSettings.GroundEmail = _savedGroundEmail;
            gameSettings.CurrentSaveLoadSlot = _currentSaveLoadSlot;

            if (_inputManager)
            {
                _savedInputKeys = _inputManager.InputDatabase.Clone();
            }
            else if (_savedInputKeys?.InputList == null)
            {
                _savedInputKeys = DefaultInput.Inputs.Clone();
            }
            gameSettings.InputKeys = _savedInputKeys.Clone();

            MMSaveLoadManager.Save(gameSettings, _saveSettingsName, _saveFolderName);

            Debug.Log("TCM_Progress Manager : Save Game Settings Success!");
            return true;
        }

        /// <summary>
        /// Returns false and changes nothing when no settings file exists. Otherwise it restores
        /// the volumes and applies them to the four VCAs, restores the current slot and
        /// GroundEmail, and, if the input manager is known, gives it a clone of the bindings and
        /// refreshes its buttons.
        /// </summary>
        public virtual bool LoadGameSettings()
        {
            GameSettings gameSettings = (GameSettings)MMSaveLoadManager.Load(typeof(GameSettings), _saveSettingsName, _saveFolderName);

            if (gameSettings != null)
            {
                _savedMasterVolume = gameSettings.MasterVolume;
                _savedSfxVolume = gameSettings.SfxVolume;
                _savedBgmVolume = gameSettings.BgmVolume;
                _savedVoVolume = gameSettings.VoVolume;
                // This is what makes AutoLoadSlotProgress pick the last used slot after a restart.
                _currentSaveLoadSlot = gameSettings.CurrentSaveLoadSlot;

                _masterVca.setVolume(_savedMasterVolume);
                _sfxVca.setVolume(_savedSfxVolume);
                _bgmVca.setVolume(_savedBgmVolume);
                _voVca.setVolume(_savedVoVolume);

                _savedGroundEmail = gameSettings.GroundEmail;

                _savedInputKeys = gameSettings.InputKeys.Clone();
                if (_savedInputKeys != null && _inputManager)
                {
                    _inputManager.InputDatabase = _savedInputKeys.Clone();
                    _inputManager.RefreshButtons();
                }

                Debug.Log("TCM_Progress Manager : Load Game Settings Success!");
                return true;
            }

            Debug.Log("TCM_Progress Manager : Load Game Settings Failed!");
            return false;
        }

        /// <summary>
        /// Restores default volumes, slot 0 and an empty GroundEmail. Bindings are reset on the
        /// input manager and captured from it, or taken from DefaultInput when there is no manager.
        /// Saving and then loading writes the file and pushes the volumes and bindings back out.
        /// </summary>
        public virtual void ResetGameSettings()
        {
            _currentSaveLoadSlot = 0;
            _savedMasterVolume = DefaultMasterVolume;
            _savedSfxVolume = DefaultSfxVolume;
            _savedBgmVolume = DefaultBgmVolume;
            _savedVoVolume = DefaultVoVolume;
            _savedGroundEmail = "";

            if (_inputManager)
            {
                _inputManager.ResetKeyboardInputs();
                _inputManager.ResetControllerInputs();
                _inputManager.ResetAxisInputs();
                _inputManager.ResetAltInputs();
                _savedInputKeys = _inputManager.InputDatabase.Clone();
            }
            else if (DefaultInput)
            {
                _savedInputKeys = DefaultInput.Inputs.Clone();
            }

            SaveGameSettings();
            LoadGameSettings();
        }

        /// <summary>
        /// Fills index i of SlotInfoObjs from the file of slot i; null entries are skipped, and an
        /// asset whose slot has no file keeps its old data.
        /// </summary>
        public virtual void RefreshSlotsInfo()
        {
            for (int i = 0; i < SlotInfoObjs.Length; i++)
            {
                if (SlotInfoObjs[i] != null)
                {
                    // load
                    PlayerSaveData data = (PlayerSaveData)MMSaveLoadManager.Load(typeof(PlayerSaveData),
                        _saveFileName + " " + i + _saveFileExtension, _saveFolderName);

                    if (data != null)
                    {
                        SlotInfoObjs[i].UpdateProgressInfo(data);
                    }
                }
            }
        }
        #endregion
    }
}
