/*
 * Tests for game progress, save slots, settings, the save/load menu and buttons, and some player
 * behaviour, all built on the Office fixture. Office makes its assets once per test, since xUnit
 * constructs the test class anew for each test. Each Scene call loads a scene and reuses a game
 * manager it can find, or else makes one with three inventories. It then builds fresh managers
 * wired to the shared preset, slot infos and inventories, and, unless told not to, a player. Tests
 * stand for a new session by calling Application.Quit and then Scene again, and step the engine
 * loop before asserting. Title builds the save/load menu in the Title scene, and its slot rows
 * read the same slot infos the progress manager writes.
 */
using System;
using System.IO;
using FMODUnity;
using MoreMountains.CorgiEngine;
using MoreMountains.InventoryEngine;
using SyviNo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using LevelData = SyviNo.TCM_ProgressManager.LevelData;

namespace Tests
{
    /// <summary>The game's assets (key map, items, slot infos) and the scenes built from them: the kept game manager
    /// holding the three inventories, the scene's managers (GUI, input, progress) and the player.</summary>
    internal class Office
    {
        /// <summary>
        /// Handed to both the input manager and the progress manager as their default input, so
        /// both start from the same key map.
        /// </summary>
        public readonly TCM_InputPresetObj Preset = ScriptableObject.CreateInstance<TCM_InputPresetObj>();
        /// <summary>
        /// One progress info per save slot. The same array goes to the progress manager and, by
        /// index, to the menu's slot rows, so tests can read through it what the manager wrote.
        /// </summary>
        public readonly TCM_ProgressInfoObj[] Infos = new TCM_ProgressInfoObj[3];
        /// <summary>
        /// The one default shop item. The new-game test expects it in the first shop slot with
        /// quantity 2.
        /// </summary>
        public readonly TCM_UpgradeItem Espresso = Item<TCM_UpgradeItem>("Espresso", ItemClasses.Neutral, 2);
        /// <summary>
        /// A plain item with a stack of five; the save test puts two of them in the main inventory
        /// and expects both back.
        /// </summary>
        public readonly InventoryItem Stapler = Item<InventoryItem>("Stapler", ItemClasses.Neutral, 5);

        /// <summary>
        /// Progress and Input are replaced on every Scene call; earlier references belong to the
        /// previous scene's managers.
        /// </summary>
        public TCM_ProgressManager Progress;
        public TCM_InputManager Input;
        /// <summary>
        /// Assigned only when Scene has to create the game manager. A later Scene call that finds
        /// one leaves them as they are and hands them to the new progress manager.
        /// </summary>
        public Inventory Main, Weapons, Shop;
        public TCM_Player Player;

        public Office()
        {
            Preset.Inputs = TCM_InputDatabase.Default();
            for (int i = 0; i < Infos.Length; i++)
            {
                Infos[i] = ScriptableObject.CreateInstance<TCM_ProgressInfoObj>();
                // Each info starts with empty save data, so tests can read SaveData fields before
                // anything has been saved.
                Infos[i].SaveData = new TCM_ProgressManager.PlayerSaveData();
            }
        }

        /// <summary>
        /// Makes an inventory item asset whose object name, ItemID and ItemName are all the given
        /// id. Assertions compare the ItemID.
        /// </summary>
        public static T Item<T>(string id, ItemClasses itemClass, int stack) where T : InventoryItem
        {
            var item = ScriptableObject.CreateInstance<T>();
            item.name = item.ItemID = item.ItemName = id;
            item.ItemClass = itemClass;
            item.MaximumStack = stack;
            item.Icon = new Sprite(id);
            return item;
        }

        /// <summary>Loads the scene and builds its managers and, unless it is a menu, its player.</summary>
        public Office Scene(string scene, bool player = true, Action<GameObject> playerSetup = null)
        {
            // After the load, an existing game manager is looked for. When one is found, it is
            // reused with its inventories.
            SceneManager.LoadScene(scene);
            var game = UnityEngine.Object.FindObjectOfType<TCM_GameManager>();
            if (game == null)
            {
                var go = new GameObject("GameManager");
                // The object stays inactive while its fields are filled. Unity runs Awake on an
                // added component only when the object is activated, so the manager first runs
                // with its inventories already in place.
                go.SetActive(false);
                game = go.AddComponent<TCM_GameManager>();
                // The field named by the string receives the inventory. Sizes are 5 for main, 1
                // for weapons and 5 for the shop.
                Tests.Scene.Set(game, "_mainInventory", Main = Inventory(go, "MainInventory", 5));
                Tests.Scene.Set(game, "_weaponInventory", Weapons = Inventory(go, "WeaponInventory", 1));
                Tests.Scene.Set(game, "_shopInventory", Shop = Inventory(go, "ShopInventory", 5));
                go.SetActive(true);
            }
            var managers = new GameObject("Managers");
            // Kept inactive for the same reason: the GUI, input and progress managers first run
            // only after every field below is set.
            managers.SetActive(false);
            managers.AddComponent<EventSystem>();
            managers.AddComponent<TCM_GUIManager>();
            Input = managers.AddComponent<TCM_InputManager>();
            Input.DefaultInput = Preset;
            Progress = managers.AddComponent<TCM_ProgressManager>();
            Progress.SlotInfoObjs = Infos;
            Progress.DefaultInput = Preset;
            Progress.MainInventory = Main;
            Progress.WeaponInventory = Weapons;
            Progress.ShopInventory = Shop;
            Progress.DefaultShopInvContent = new InventoryItem[] { Espresso };
            // The level list the progress manager starts from. The menu test expects "Lobby" for a
            // slot saved in 1-1 and "Accounting" for one saved in 2-1.
            Progress.DefaultLevelProgress = new[] { new LevelData { LevelName = "Lobby", SceneName = "1-1" }, new LevelData { LevelName = "Accounting", SceneName = "2-1" } };
            managers.SetActive(true);
            // TCM_Player is added last, after the energy, sound events, dash and pause components
            // and the caller's playerSetup. This lets a test change or remove those components
            // before the player component is added.
            if (player)
            {
                Player = Tests.Scene.Player(Vector2.zero, go =>
                {
                    go.AddComponent<TCM_Energy>();
                    // Ten emitters; the sound test checks the ones at index 4 and 8.
                    go.AddComponent<TCM_SoundEvents>().SoundEmitters = Tests.Scene.Emitters(go.transform, 10);
                    go.AddComponent<CharacterDash>();
                    go.AddComponent<CharacterPause>();
                    playerSetup?.Invoke(go);
                    go.AddComponent<TCM_Player>();
                }).GetComponent<TCM_Player>();
            }
            // Returning the fixture allows chaining such as Scene("2-1").Progress.
            return this;
        }

        static Inventory Inventory(GameObject owner, string name, int size)
        {
            // Each inventory is a child of the game manager with an empty content array of the
            // given size.
            Inventory inventory = Tests.Scene.Child(owner.transform, name).AddComponent<Inventory>();
            inventory.Content = new InventoryItem[size];
            return inventory;
        }

        /// <summary>
        /// Where the tests look for a slot's save file, for example "Slot 0.data" for slot 0.
        /// </summary>
        public static string SaveFile(string name) { return Path.Combine(Application.persistentDataPath, "MMData", "SyviNo Saves", name); }
    }

    /// <summary>Jobs E1-E5 and F3: progress, save slots, the save/load menu and buttons, the player, its sound events.</summary>
    public class ProgressTests : EngineTest
    {
        /// <summary>
        /// Fresh per test, because xUnit creates a new ProgressTests instance for every test
        /// method.
        /// </summary>
        readonly Office _game;

        public ProgressTests() { _game = new Office(); }

        [Fact]
        public void ASavedSlotComesBackIntoTheNextSessionsPlayer()
        {
            _game.Scene("1-1");
            EngineLoop.Step(2);
            TCM_Player player = _game.Player;
            player.MaxHealth = 60;
            player.Health = 35;
            player.Energy = 4;
            player.Coupon = 3;
            player.VampireSword = true;
            _game.Main.AddItem(_game.Stapler, 2);
            // Slot 0 is the current slot by default (the no-save test asserts CurrentSaveLoadSlot
            // 0), so the file for slot 0 is the one expected.
            _game.Progress.AutoSaveSlotProgress();
            Assert.True(File.Exists(Office.SaveFile("Slot 0.data")));

            // Quitting and building the scene again stands for the next session. The new managers
            // must restore the saved health, max health, energy, coupons, sword flag and the two
            // staplers in the first main slot.
            Application.Quit();
            _game.Scene("1-1");
            EngineLoop.Step(2);

            player = _game.Player;
            Assert.Equal(new[] { 35, 60, 4, 3 }, new[] { player.Health, player.MaxHealth, player.Energy, player.Coupon });
            Assert.True(player.VampireSword);
            // Delegation was never set, so it must still be false after the load.
            Assert.False(player.Delegation);
            Assert.Equal("Stapler", _game.Main.Content[0].ItemID);
            Assert.Equal(2, _game.Main.Content[0].Quantity);
        }

        [Fact]
        public void TheSettingsFileKeepsVolumesKeyMapAndEmail()
        {
            _game.Scene("1-1");
            EngineLoop.Step(2);
            // Only Melee is rebound. The later check that Shoot is still X shows that the reload
            // keeps the keys that were not changed.
            _game.Input.InputDatabase.SetKeyboardInput(TCM_InputDatabase.InputID.Melee, KeyCode.C, true);
            // After the reload the Main and Music VCAs are expected at the first and third values,
            // 0.5 and 0.25, and SFX at 1.
            _game.Progress.UpdateAudioSettings(0.5f, -1f, 0.25f, -1f);
            _game.Progress.SaveGRoundEmail("kid@office.example");

            Application.Quit();
            _game.Scene("1-1");
            EngineLoop.Step(2);

            // The volumes are read back from the FMOD VCAs rather than from the progress manager,
            // so the settings must have been pushed to the audio system.
            RuntimeManager.GetVCA("vca:/Main").getVolume(out float master);
            RuntimeManager.GetVCA("vca:/Music").getVolume(out float music);
            RuntimeManager.GetVCA("vca:/SFX").getVolume(out float sfx);
            Assert.Equal(new[] { 0.5f, 0.25f, 1f }, new[] { master, music, sfx });
            Assert.Equal(KeyCode.C, _game.Input.InputDatabase.Melee.KeyboardID);
            Assert.Equal(KeyCode.X, _game.Input.InputDatabase.Shoot.KeyboardID);
            Assert.Equal("kid@office.example", _game.Progress.GetGRoundEmail());
        }

        [Fact]
        public void ANewGameAtTheTitleKeepsTheKeyMapSavedInALevel()
        {
            _game.Scene("1-1");
            EngineLoop.Step(2);
            // Jump is rebound to J and the settings are saved by hand. Starting a new game in slot
            // 1 from the title must not reset the key map.
            _game.Input.InputDatabase.SetKeyboardInput(TCM_InputDatabase.InputID.Jump, KeyCode.J);
            _game.Progress.SaveGameSettings();
            Application.Quit();

            Title().NewGameSlot(1);
            _game.Scene("1-1");
            EngineLoop.Step(2);
            Assert.Equal(KeyCode.J, _game.Input.InputDatabase.Jump.KeyboardID);
        }

        [Fact]
        public void ALevelWithoutASaveKeepsThePlayersValuesAndASlotWithoutAFileLoadsNothing()
        {
            _game.Scene("1-1");
            EngineLoop.Step(2);
            // No save exists yet, so the player keeps the health the scene gave it (10), and slot
            // 0's info already records the current level 1-1.
            Assert.Equal(10, _game.Player.Health);
            Assert.Equal("1-1", _game.Infos[0].SaveData.CurrentGameLevel);

            _game.Player.Coupon = 2;
            // Slot 2 has no file. The load reports false, leaves the coupons set just before it,
            // keeps slot 0 as the current slot and writes no file for slot 2.
            Assert.False(_game.Progress.LoadSlotProgress(2));
            Assert.Equal(2, _game.Player.Coupon);
            Assert.Equal(0, _game.Progress.CurrentSaveLoadSlot);
            Assert.False(File.Exists(Office.SaveFile("Slot 2.data")));
        }

        /// <summary>The title scene: the save/load menu with its slots, screens and access cards.</summary>
        TCM_SaveLoadMenu Title()
        {
            _game.Scene("Title", player: false);
            var go = new GameObject("Menu");
            go.SetActive(false);
            var menu = go.AddComponent<TCM_SaveLoadMenu>();
            menu.ContinueButton = go.AddComponent<Button>();
            menu.LoadGameSlots = Slots();
            menu.NewGameSlots = Slots();
            // Three icons and three cards. The menu test shows that the icon and card chosen for a
            // slot need not share the slot's index.
            menu.ProfileIcons = new[] { new Sprite("Kid"), new Sprite("Intern"), new Sprite("Accountant") };
            menu.AccessCards = new[] { Card(go), Card(go), Card(go) };
            menu.LoadGameScreen = new GameObject("Load Game");
            menu.InfoScreen = new GameObject("Info");
            menu.ConfirmOverwriteScreen = new GameObject("Confirm Overwrite");
            menu.NewGameScreen = new GameObject("New Game");
            menu.NewGameScreen.AddComponent<TCM_GUIMenu>();
            // All screens start hidden, so a test can tell which one a menu call shows.
            foreach (GameObject screen in new[] { menu.LoadGameScreen, menu.InfoScreen, menu.ConfirmOverwriteScreen, menu.NewGameScreen }) screen.SetActive(false);
            go.SetActive(true);
            EngineLoop.Step();
            return menu;
        }

        /// <summary>
        /// Row i of each list is bound to _game.Infos[i]. The load and new-game lists get separate
        /// rows that read the same three infos.
        /// </summary>
        TCM_SaveLoadMenu.SlotInfo[] Slots()
        {
            var slots = new TCM_SaveLoadMenu.SlotInfo[3];
            for (int i = 0; i < slots.Length; i++)
            {
                var go = new GameObject("Slot " + i);
                slots[i] = new TCM_SaveLoadMenu.SlotInfo
                {
                    SlotButton = go.AddComponent<Button>(), SlotImage = go.AddComponent<Image>(), ProgressInfo = _game.Infos[i],
                    ProfileIcon = Tests.Scene.Child(go.transform, "Icon").AddComponent<Image>(), LevelText = go.AddComponent<Text>()
                };
            }
            return slots;
        }

        static Image Card(GameObject menu) { return Tests.Scene.Child(menu.transform, "Card").AddComponent<Image>(); }

        /// <summary>Starts a new game in a slot, plays the level for a while, saves and quits.</summary>
        void Play(string scene, int slot, float seconds)
        {
            _game.Scene(scene);
            _game.Progress.ResetSlotProgress(slot);
            EngineLoop.Step(2);
            EngineLoop.Run(seconds);
            _game.Progress.AutoSaveSlotProgress();
            Application.Quit();
        }

        [Fact]
        public void TheMenuShowsEachSlotsLevelAndPlayTimeAndLoadsIt()
        {
            // Slot 1 plays 2-1 for 3 s and slot 0 plays 1-1 for 20 s, with slot 0 played last;
            // slot 2 stays unused.
            Play("2-1", 1, 3f);
            Play("1-1", 0, 20f);

            TCM_SaveLoadMenu menu = Title();
            Assert.True(menu.ContinueButton.interactable);
            menu.SetupLoadGameMenu();

            TCM_SaveLoadMenu.SlotInfo[] slots = menu.LoadGameSlots;
            Assert.Equal(new[] { "Lobby", "Accounting", "" }, new[] { slots[0].LevelText.text, slots[1].LevelText.text, slots[2].LevelText.text });
            // The unused slot shows an empty level name and a button that cannot be pressed.
            Assert.Equal(new[] { true, true, false }, new[] { slots[0].SlotButton.interactable, slots[1].SlotButton.interactable, slots[2].SlotButton.interactable });
            // Slot 1, saved in 2-1, shows the third profile icon, and selecting it shows the third
            // access card instead of the second.
            Assert.Same(menu.ProfileIcons[2], slots[1].ProfileIcon.sprite);
            Assert.InRange(_game.Infos[0].SaveData.PlayTime, 19.9f, 20.1f);
            Assert.InRange(_game.Infos[1].SaveData.PlayTime, 2.9f, 3.1f);

            menu.SelectLoadSlot(1);
            Assert.True(menu.AccessCards[2].gameObject.activeSelf);
            Assert.False(menu.AccessCards[1].gameObject.activeSelf);
            // Loading slot 1 switches to its saved scene. A fresh Scene call there must report
            // slot 1 as current.
            menu.LoadSlot(1);
            Assert.Equal("2-1", SceneManager.GetActiveScene().name);
            Assert.Equal(1, _game.Scene("2-1").Progress.CurrentSaveLoadSlot);
        }

        [Fact]
        public void ANewGameStartsTheFirstLevelFromTheDefaultsAndAUsedSlotAsksFirst()
        {
            Play("2-1", 0, 1f);
            TCM_SaveLoadMenu menu = Title();
            menu.SetupNewGameMenu();

            // Slot 0 already holds a game, so choosing it only shows the overwrite confirmation,
            // disables the new-game menu and stays on the Title scene.
            menu.NewGameSlot(0);
            Assert.True(menu.ConfirmOverwriteScreen.activeSelf);
            Assert.False(menu.NewGameScreen.GetComponent<TCM_GUIMenu>().enabled);
            Assert.Equal("Title", SceneManager.GetActiveScene().name);

            // Slot 2 is empty, so the new game starts at once in the first level, 1-1.
            menu.NewGameSlot(2);
            Assert.Equal("1-1", SceneManager.GetActiveScene().name);
            _game.Scene("1-1");
            EngineLoop.Step(2);

            Assert.Equal(2, _game.Progress.CurrentSaveLoadSlot);
            // A new game takes the defaults: 50 of 50 health, 100 energy, no coupons, the default
            // shop content, 1-1 unlocked and 2-1 locked.
            Assert.Equal(new[] { 50, 50, 100, 0 }, new[] { _game.Player.Health, _game.Player.MaxHealth, _game.Player.Energy, _game.Player.Coupon });
            Assert.Equal("Espresso", _game.Shop.Content[0].ItemID);
            Assert.Equal(2, _game.Shop.Content[0].Quantity);
            Assert.True(_game.Progress.GetLevelData("1-1").LevelUnlocked);
            Assert.False(_game.Progress.GetLevelData("2-1").LevelUnlocked);
            // Starting over in slot 2 leaves slot 0's saved level untouched.
            Assert.Equal("2-1", _game.Infos[0].SaveData.CurrentGameLevel);
        }

        [Fact]
        public void DeletingEverythingLeavesNoSavedGame()
        {
            Play("1-1", 0, 1f);
            TCM_SaveLoadMenu menu = Title();
            _game.Progress.SaveGRoundEmail("kid@office.example");
            // Run after a slot has been saved and an email set, then checked on the slot buttons,
            // slot 0's info and, after a new session, the email.
            _game.Progress.DeleteEverything();
            menu.SetupLoadGameMenu();

            foreach (TCM_SaveLoadMenu.SlotInfo slot in menu.LoadGameSlots) Assert.False(slot.SlotButton.interactable);
            Assert.Equal("", _game.Infos[0].SaveData.CurrentGameLevel);
            Assert.Equal(0f, _game.Infos[0].SaveData.PlayTime);
            Application.Quit();
            Assert.Equal("", _game.Scene("Title", player: false).Progress.GetGRoundEmail());
        }

        [Fact]
        public void SaveLoadButtonsContinueTheSavedLevel()
        {
            // With no save yet, the continue button is expected to be disabled after one step.
            _game.Scene("Level Select", player: false);
            var buttons = new GameObject("Buttons").AddComponent<TCM_SaveLoadGame>();
            buttons.ContinueButton = new GameObject("Continue");
            buttons.ContinueButton.AddComponent<Button>();
            EngineLoop.Step();
            Assert.False(buttons.ContinueButton.GetComponent<Button>().interactable);

            Play("2-1", 0, 1f);
            _game.Scene("Level Select", player: false);
            // A second button object, with no continue button, is enough to load the saved slot's
            // level, 2-1.
            buttons = new GameObject("Buttons").AddComponent<TCM_SaveLoadGame>();
            buttons.LoadGameAndLevel();
            Assert.Equal("2-1", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void LastHitInvulnerabilityShieldsTheLastHeartsBesideTheInvulnerableDashAndTheElevatorTakesTheInput()
        {
            // The health is set to 12 in playerSetup, before TCM_Player is added. Each touch of
            // the enemy then removes 3 and causes no knockback.
            _game.Scene("1-1", playerSetup: go => go.GetComponent<Health>().MaximumHealth = go.GetComponent<Health>().InitialHealth = 12);
            Image shield = FindGui().LastHealthShield = new GameObject("Shield").AddComponent<Image>();
            Tests.Scene.Floor();
            var enemy = Tests.Scene.Enemy<TCM_EntityAI>(new Vector2(5f, 0f), ai =>
            {
                ai.GetComponent<TCM_DamageOnTouch>().DamageCaused = 3;
                ai.GetComponent<TCM_DamageOnTouch>().DamageCausedKnockbackType = DamageOnTouch.KnockbackStyles.NoKnockback;
            });
            EngineLoop.Step(2);
            _game.Player.LastHitInvulnerability = _game.Player.InvulnerableDash = true;
            // The enemy is moved onto the player only after both flags are on.
            enemy.transform.position = new Vector2(0.5f, 0.5f);

            // Trace: 12 drops to 9 within 2 s with the last-health shield shown. Within 3.1 s more
            // it drops to 6 and the shield is hidden again.
            EngineLoop.Run(2f);
            Assert.Equal(9, _game.Player.Health);
            Assert.True(shield.gameObject.activeSelf);
            EngineLoop.Run(3.1f);
            Assert.Equal(6, _game.Player.Health);
            Assert.False(shield.gameObject.activeSelf);
            Health health = _game.Player.GetComponent<Health>();
            var dash = _game.Player.GetComponent<CharacterDash>();
            // A dash right after the hit at 6 is still invulnerable 1 s later, and no longer 4.5 s
            // after that. A later dash makes the player invulnerable on the next step, and that
            // lasts under 1 s.
            dash.InitiateDash();
            EngineLoop.Run(1f);
            Assert.True(health.Invulnerable, "the dash leaves the shield of the hit at 6 on");
            EngineLoop.Run(4.5f);
            Assert.False(health.Invulnerable);
            dash.InitiateDash();
            EngineLoop.Step();
            Assert.True(health.Invulnerable);
            EngineLoop.Run(1f);
            Assert.False(health.Invulnerable);

            // Entering the elevator sets the EnterDoor animator flag and stops input detection.
            // After 0.6 s the sprite is drawn at sorting order 5.
            _game.Player.EnterElevator();
            Assert.True(_game.Player.GetComponent<Animator>().GetBool("EnterDoor"));
            Assert.False(_game.Input.InputDetectionActive);
            EngineLoop.Run(0.6f);
            Assert.Equal(5, _game.Player.GetComponent<SpriteRenderer>().sortingOrder);
        }

        [Fact]
        public void DelegationKeepsTheCoworkersLayerWhenTheSlotIsLoadedAgain()
        {
            // The player's melee hits the enemy mask. The delegation mask is layer 14, the
            // coworker's layer, which lies outside that mask.
            _game.Scene("1-1", playerSetup: go => Tests.Scene.Melee(go, Tests.Scene.EnemyMask));
            _game.Player.DelegationMask = 1 << 14;
            Tests.Scene.Floor();
            Health coworker = Tests.Scene.Character("Coworker", new Vector2(1f, 0f), 14, Character.CharacterTypes.AI).GetComponent<Health>();
            EngineLoop.Step(2);
            _game.Player.Delegation = true;
            var buttons = new GameObject("Buttons").AddComponent<TCM_SaveLoadGame>();
            // Delegation is turned on, saved and loaded through the buttons. The coworker taking
            // damage (down to 9) shows the delegation layer survives the load.
            buttons.SaveGame();
            buttons.LoadGame();

            _game.Player.GetComponent<TCM_CharacterMeleeAttack>().StartMeleeAttack();
            EngineLoop.Run(0.5f);
            Assert.Equal(9, coworker.CurrentHealth);
        }

        static TCM_GUIManager FindGui() { return UnityEngine.Object.FindObjectOfType<TCM_GUIManager>(); }

        [Fact]
        public void SoundEventsPlayTheNthEmitterAndSetItsParameter()
        {
            _game.Scene("1-1");
            // Starting 3 units up over the floor makes the player fall, then land within the 2 s
            // run below.
            _game.Player.transform.position = new Vector2(0f, 3f);
            Tests.Scene.Floor();
            EngineLoop.Step(2);
            var emitters = _game.Player.GetComponent<TCM_SoundEvents>().SoundEmitters;

            // Starting the fall loop plays emitter 8 with Airborne at 1 while emitter 4 stays
            // silent. After the landing emitter 4 plays, and ending the loop sets Airborne back to
            // 0.
            _game.Player.TCM_FallSoundLoop_Start();
            Assert.True(emitters[8].IsPlaying());
            Assert.False(emitters[4].IsPlaying());
            emitters[8].EventInstance.getParameterByName("Airborne", out float airborne);
            Assert.Equal(1f, airborne);

            EngineLoop.Run(2f);
            Assert.True(emitters[4].IsPlaying());
            _game.Player.TCM_FallSoundLoop_End();
            emitters[8].EventInstance.getParameterByName("Airborne", out airborne);
            Assert.Equal(0f, airborne);
        }

        [Fact]
        public void APlayerWithoutSoundEventsLandsAndDashesInvulnerable()
        {
            // Sound events are removed before TCM_Player is added. Landing at y 0.5 and the
            // invulnerable dash must still work without them.
            _game.Scene("1-1", playerSetup: go => UnityEngine.Object.DestroyImmediate(go.GetComponent<TCM_SoundEvents>()));
            _game.Player.transform.position = new Vector2(0f, 3f);
            Tests.Scene.Floor();
            EngineLoop.Step(2);
            _game.Player.InvulnerableDash = true;
            EngineLoop.Run(1f);
            _game.Player.GetComponent<CharacterDash>().InitiateDash();
            EngineLoop.Step();
            Assert.Equal(0.5f, _game.Player.transform.position.y, 2);
            Assert.True(_game.Player.GetComponent<Health>().Invulnerable);
        }
    }
}
