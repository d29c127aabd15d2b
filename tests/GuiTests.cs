/*
 * These tests drive the game's GUI components through a simulated engine loop and check what the
 * player would see. Each test builds its scene with Make, which wires a component up before it
 * wakes. Input is fed through Key or Axis, and each sets a value for one step and clears it for
 * the next. Tests that need menus, pause or weapons call Managers first. Assertions then read
 * sprites, colours, selection, time scale and screen state. EngineTest's constructor and Dispose
 * reset the engine, so no objects or input carry over from one test to the next.
 */
using System;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using SyviNo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Jobs G1-G9: pause, GUI manager, menu navigation, hearts, ammo bar, notebook, resolution, radio button, quit.</summary>
    public class GuiTests : EngineTest
    {
        /// <summary>
        /// Shared sprite instances that assertions compare by reference, so a heart's or radio
        /// button's state is read from which of these four is assigned.
        /// </summary>
        static readonly Sprite Full = new Sprite { name = "Full" }, Empty = new Sprite { name = "Empty" }, On = new Sprite { name = "On" }, Off = new Sprite { name = "Off" };

        /// <summary>An object of the scene: built inactive, its component set up, then woken.</summary>
        static T Make<T>(string name, Action<T> setup = null, Transform parent = null, Vector2 position = default) where T : Component
        {
            // Because the object is inactive while the component is added and set up, the fields
            // assigned in setup are already in place when the component's activation callbacks run
            // on SetActive(true).
            var go = new GameObject(name);
            go.SetActive(false);
            // The parent is attached without keeping world position, then the position below is
            // set in world space, so position is absolute even under a parent.
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.position = position;
            T component = go.AddComponent<T>();
            setup?.Invoke(component);
            go.SetActive(true);
            return component;
        }

        /// <summary>
        /// The key is held for exactly one step and released on the next, so a press is seen once
        /// and a later Key call counts as a fresh press rather than a held key.
        /// </summary>
        static void Key(KeyCode key)
        {
            Input.SetKey(key, true);
            EngineLoop.Step();
            Input.SetKey(key, false);
            EngineLoop.Step();
        }

        /// <summary>
        /// The axis goes back to zero on the second step so that two Axis calls in a row read as
        /// two separate pushes, not one held direction.
        /// </summary>
        static void Axis(string axis, float value)
        {
            Input.SetAxis(axis, value);
            EngineLoop.Step();
            Input.SetAxis(axis, 0f);
            EngineLoop.Step();
        }

        /// <summary>The managers every level holds: input, game (with its weapon inventory) and the event system.</summary>
        static TCM_GameManager Managers(InventoryItem weapon = null)
        {
            // Input manager and event system are created before the game manager, so they exist
            // when it wakes.
            Make<TCM_InputManager>("Input Manager");
            Make<EventSystem>("Event System");
            // The private weapon inventory field is injected before the game manager wakes. Its
            // content is a one-slot array, and that slot is null when no weapon is passed.
            return Make<TCM_GameManager>("Game Manager", gm => Scene.Set(gm, "_weaponInventory", Make<Inventory>("Weapons", i => i.Content = new[] { weapon })));
        }

        static TCM_HeartsGUI Hearts(Transform parent = null)
        {
            // Five hearts of two units each show a range of ten units, which matches the maximum
            // of 10 used in the hearts tests. Only updates tagged "Player1" are meant for this
            // display.
            return Make<TCM_HeartsGUI>("Hearts", h =>
            {
                h.PlayerID = "Player1";
                h.HeartProvision = 5;
                h.UnitsPerHeart = 2f;
                h.HeartFull = Full;
                h.HeartEmpty = Empty;
                h.InactiveColor = Color.black;
                h.BumpColor = Color.red;
            }, parent);
        }

        static Button Entry(Transform parent, string name, Vector2 position, Action onClick = null)
        {
            // A click listener is added only when an action is given, so entries built without one
            // do nothing when pressed.
            return Make<Button>(name, b => { if (onClick != null) b.onClick.AddListener(() => onClick()); }, parent, position);
        }

        static bool SfxPaused()
        {
            // Reads whether the FMOD SFX bus is paused, so the pause test can check that sound
            // effects stop with the game.
            FMODUnity.RuntimeManager.GetBus("bus:/SFX").getPaused(out bool paused);
            return paused;
        }

        [Fact]
        public void PauseKeyStopsGameTimeAndShowsThePauseScreenUntilPressedAgain()
        {
            Managers();
            var pauseScreen = new GameObject("Pause Screen");
            pauseScreen.SetActive(false);
            var menu = pauseScreen.AddComponent<TCM_GUIMenu>();
            menu.Selectables = new[] { Entry(pauseScreen.transform, "Resume", Vector2.zero).gameObject };
            Make<TCM_GUIManager>("GUI", g => g.PauseScreen = pauseScreen);
            Scene.Player(Vector2.zero, p => p.AddComponent<CharacterPause>());
            // Ten steps let start-up logic settle. During play the cursor is expected to be
            // hidden.
            EngineLoop.Step(10);
            Assert.False(Cursor.visible);

            Key(KeyCode.Escape);
            // With the time scale at 0, Time.time should stay at this value for the whole second
            // run below.
            float pausedAt = Time.time;
            EngineLoop.Run(1f);

            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(pausedAt, Time.time);
            Assert.True(pauseScreen.activeSelf);
            Assert.True(Cursor.visible);
            Assert.True(SfxPaused());

            // A second Escape press is expected to undo every effect of pausing: time scale,
            // clock, pause screen, cursor and SFX bus.
            Key(KeyCode.Escape);

            Assert.Equal(1f, Time.timeScale);
            Assert.True(Time.time > pausedAt);
            Assert.False(pauseScreen.activeSelf);
            Assert.False(Cursor.visible);
            Assert.False(SfxPaused());
        }

        [Fact]
        public void PausingAgainReturnsFromASettingsPageToTheSettingsMenu()
        {
            TCM_GameManager game = Managers();
            // Pages start inactive, so any page that is showing was turned on by the GUI manager.
            GameObject Page(string name) { var go = new GameObject(name); go.SetActive(false); return go; }
            var gui = Make<TCM_GUIManager>("GUI", g =>
            {
                g.PauseScreen = Page("Pause Screen");
                g.HelperUI = Page("Helper");
                g.SettingsMenu = Page("Settings");
                g.AudioMenu = Page("Audio");
            });
            EngineLoop.Step();

            game.Pause();
            Assert.True(gui.HelperUI.activeSelf);
            // The player is simulated moving from the settings page into the audio page before
            // unpausing. Pausing again is expected to show the settings menu and hide the audio
            // page.
            gui.SettingsMenu.SetActive(false);
            gui.AudioMenu.SetActive(true);
            game.UnPause();
            Assert.False(gui.HelperUI.activeSelf);
            game.Pause();

            Assert.True(gui.SettingsMenu.activeSelf);
            Assert.False(gui.AudioMenu.activeSelf);
        }

        [Fact]
        public void GuiShowsTheHitOnTheHeartsAndTheCurrentWeapon()
        {
            var stapler = ScriptableObject.CreateInstance<InventoryEngineWeapon>();
            stapler.Icon = new Sprite { name = "Stapler" };
            Managers(stapler);
            var gui = Make<TCM_GUIManager>("GUI", g =>
            {
                g.HealthList = new[] { Hearts(g.transform) };
                g.WeaponDisplay = Make<TCM_WeaponDisplay>("Weapon", w => w.WeaponImage = w.gameObject.AddComponent<Image>(), g.transform);
            });
            Character player = Scene.Player(Vector2.zero);
            // Two steps let the GUI find the player and the equipped weapon.
            EngineLoop.Step(2);

            player.GetComponent<TCM_Health>().Damage(4, new GameObject("Enemy"), 0f, 0f);
            // Half a second lets the heart change finish its bump, after which the emptied last
            // heart takes InactiveColor (black). With two units per heart, the expected row of
            // three full and two empty hearts corresponds to four units lost.
            EngineLoop.Run(0.5f);

            var hearts = gui.HealthList[0].GetComponentsInChildren<Image>();
            Assert.Equal(new[] { Full, Full, Full, Empty, Empty }, Array.ConvertAll(hearts, h => h.sprite));
            Assert.Equal(Color.black, hearts[4].color);
            Assert.Equal(stapler.Icon, gui.WeaponDisplay.WeaponImage.sprite);
            Assert.True(gui.WeaponDisplay.WeaponImage.enabled);
        }

        [Fact]
        public void WithoutWeaponTheIconAndEnergyAreHiddenUntilOneIsEquipped()
        {
            Managers();
            TCM_HeartsGUI energy = null;
            var gui = Make<TCM_GUIManager>("GUI", g =>
            {
                g.EnergyList = new[] { energy = Hearts(g.transform) };
                g.WeaponDisplay = Make<TCM_WeaponDisplay>("Weapon", w => w.WeaponImage = w.gameObject.AddComponent<Image>(), g.transform);
            });
            EngineLoop.Step(2);

            // With the weapon slot empty (Managers was called without a weapon), both the weapon
            // icon and the energy hearts start hidden.
            Assert.False(gui.WeaponDisplay.WeaponImage.enabled);
            Assert.False(energy.gameObject.activeSelf);

            var gun = ScriptableObject.CreateInstance<InventoryEngineWeapon>();
            gun.Icon = new Sprite { name = "Gun" };
            // No step follows the trigger, so the display must update inside the event callback
            // itself.
            MMInventoryEvent.Trigger(MMInventoryEventType.EquipRequest, null, "Weapons", gun, 1, 0);

            Assert.Equal(gun.Icon, gui.WeaponDisplay.WeaponImage.sprite);
            Assert.True(energy.gameObject.activeSelf);
        }

        [Fact]
        public void ArrowsSelectTheNearestEntryMeleePressesItAndDashGoesBack()
        {
            Managers();
            int pressed = 0, back = 0;
            var go = new GameObject("Menu");
            go.SetActive(false);
            var menu = go.AddComponent<TCM_GUIMenu>();
            // Layout: Top (0,0), Near (0,-1), Far (0,-3), Right (2,0). Back sits at (0,5) and is
            // not among the Selectables.
            Button top = Entry(go.transform, "Top", new Vector2(0, 0));
            Button near = Entry(go.transform, "Near", new Vector2(0, -1));
            Button far = Entry(go.transform, "Far", new Vector2(0, -3));
            Button right = Entry(go.transform, "Right", new Vector2(2, 0), () => pressed++);
            menu.Selectables = new[] { top.gameObject, near.gameObject, far.gameObject, right.gameObject };
            menu.ReturnButton = Entry(go.transform, "Back", new Vector2(0, 5), () => back++);
            // The menu is woken only after its entries and return button are assigned, because
            // Make-style deferred waking is done here by hand.
            go.SetActive(true);
            EngineLoop.Step(10);

            // With nothing selected, the first push selects Top. The next push down picks Near,
            // one unit below, over Far, three below. Right from Near (0,-1) reaches Right (2,0).
            Axis("Vertical", -1f);
            Assert.Equal(top.gameObject, EventSystem.current.currentSelectedGameObject);
            Axis("Vertical", -1f);
            Assert.Equal(near.gameObject, EventSystem.current.currentSelectedGameObject);
            Axis("Horizontal", 1f);
            Assert.Equal(right.gameObject, EventSystem.current.currentSelectedGameObject);

            // X presses the selected entry (Right, which counts presses), and Z fires the return
            // button even though it is not selectable.
            Key(KeyCode.X);
            Key(KeyCode.Z);

            Assert.Equal(1, pressed);
            Assert.Equal(1, back);
        }

        [Fact]
        public void NavigationSkipsDisabledEntriesAndThoseOffTheDirection()
        {
            Managers();
            var go = new GameObject("Menu");
            go.SetActive(false);
            var menu = go.AddComponent<TCM_GUIMenu>();
            Button first = Entry(go.transform, "Locked", Vector2.zero);
            // The first entry is locked, so the first push down is expected to land on Second
            // instead.
            first.interactable = false;
            Button second = Entry(go.transform, "Second", new Vector2(0, -1));
            Button third = Entry(go.transform, "Third", new Vector2(3, -3));
            menu.Selectables = new[] { first.gameObject, second.gameObject, third.gameObject };
            go.SetActive(true);
            EngineLoop.Step(10);

            Axis("Vertical", -1f);
            Assert.Equal(second.gameObject, EventSystem.current.currentSelectedGameObject);
            // Third is three units below but also three to the side, and the test expects it to
            // count as off the downward direction, leaving Second selected. Pushing up also stays
            // on Second, because the only entry above is locked.
            Axis("Vertical", -1f);
            Assert.Equal(second.gameObject, EventSystem.current.currentSelectedGameObject);
            Axis("Vertical", 1f);
            Assert.Equal(second.gameObject, EventSystem.current.currentSelectedGameObject);
        }

        [Fact]
        public void HeartsEmptyOneAfterAnotherWithABump()
        {
            TCM_HeartsGUI hearts = Hearts();
            EngineLoop.Step();
            // Ten of ten units fills all five hearts. The step lets that settle before the change.
            hearts.UpdateHearts(10f, 0f, 10f, "Player1");
            EngineLoop.Step();

            // Six of ten units means three full hearts. After three steps only the last heart has
            // emptied, still coloured and scaled above 1, while heart 4 is still full. This shows
            // the hearts empty one at a time from the end.
            hearts.UpdateHearts(6f, 0f, 10f, "Player1");
            var images = hearts.GetComponentsInChildren<Image>();
            EngineLoop.Step(3);

            Assert.Equal(Empty, images[4].sprite);
            Assert.NotEqual(Color.black, images[4].color);
            Assert.True(images[4].transform.localScale.x > 1f, "the changed heart grows: " + images[4].transform.localScale.x);
            Assert.Equal(Full, images[3].sprite);

            // After half a second both emptied hearts are black and the bumped heart is back at
            // scale one.
            EngineLoop.Run(0.5f);

            Assert.Equal(new[] { Full, Full, Full, Empty, Empty }, Array.ConvertAll(images, h => h.sprite));
            Assert.Equal(Color.black, images[3].color);
            Assert.Equal(Color.black, images[4].color);
            Assert.Equal(Vector3.one, images[4].transform.localScale);

            // An update for another player ID is expected to be ignored. Zero units would
            // otherwise empty the first heart.
            hearts.UpdateHearts(0f, 0f, 10f, "Player2");
            Assert.Equal(Full, images[0].sprite);
        }

        [Fact]
        public void AmmoBarShowsTheCountAndItsSlices()
        {
            var ammo = Make<TCM_AmmoDisplay>("Ammo", a =>
            {
                a.ForegroundBar = Make<Image>("Bar", null, a.transform).transform;
                a.TextDisplay = a.gameObject.AddComponent<Text>();
            });

            // The expected text is "6/10", and the bar's cutoff is 6 / 10 = 0.6.
            ammo.UpdateAmmoDisplays(true, 6, 10, 2, 2, true);
            EngineLoop.Step();

            Material bar = ammo.ForegroundBar.GetComponent<Image>().material;
            Assert.Equal("6/10", ammo.TextDisplay.text);
            Assert.Equal(0.6f, bar.GetFloat("_Cutoff"), 4);
            Assert.Equal(0.2f, bar.GetFloat("_BarOffset"), 4);
        }

        [Fact]
        public void NotebookShowsAPagePerCompletedLevelAndFlipsWithTheArrows()
        {
            Managers();
            // Level1 and Level3 are complete and Level2 is only unlocked, so the notebook is
            // expected to show pages for levels 1 and 3 only.
            MMSaveLoadManager.Save(new TCM_ProgressManager.PlayerSaveData
            {
                LevelProgress = new[]
                {
                    new TCM_ProgressManager.LevelData { SceneName = "Level1", LevelComplete = true },
                    new TCM_ProgressManager.LevelData { SceneName = "Level2", LevelUnlocked = true },
                    new TCM_ProgressManager.LevelData { SceneName = "Level3", LevelComplete = true },
                }
            }, "Slot 0.data", "SyviNo Saves");
            // Slot 0 is loaded so that the progress manager holds the save written above before
            // the notebook wakes.
            Make<TCM_ProgressManager>("Progress").LoadSlotProgress(0);
            int closed = 0;
            var go = new GameObject("Notebook");
            go.SetActive(false);
            var notebook = go.AddComponent<TCM_NotebookMenu>();
            notebook.Pages = Array.ConvertAll(new[] { "Level1", "Level2", "Level3" }, scene =>
                new TCM_NotebookMenu.PageInfo { SceneName = scene, GO = Make<Image>("Page " + scene, null, go.transform).gameObject });
            notebook.FlipRightButton = Entry(go.transform, "Right", Vector2.zero, notebook.FlipPageRight);
            notebook.FlipLeftButton = Entry(go.transform, "Left", Vector2.zero, notebook.FlipPageLeft);
            notebook.ReturnButton = Entry(go.transform, "Return", Vector2.zero, () => closed++);
            go.SetActive(true);
            EngineLoop.Step(10);
            // Joins the scene names of the active pages, so a single shown page yields just its
            // name.
            Func<string> shown = () => string.Join(",", Array.FindAll(notebook.Pages, p => p.GO.activeSelf).Select(p => p.SceneName));

            // Level1 shows first. Right skips the incomplete Level2 to reach Level3, the next
            // right wraps back to Level1, and left wraps to Level3. The Cancel axis fires the
            // return button.
            Assert.Equal("Level1", shown());
            Key(KeyCode.RightArrow);
            Assert.Equal("Level3", shown());
            Key(KeyCode.RightArrow);
            Assert.Equal("Level1", shown());
            Key(KeyCode.LeftArrow);
            Assert.Equal("Level3", shown());
            Axis("Cancel", 1f);
            Assert.Equal(1, closed);
        }

        static TCM_RadioButton Radio(Transform parent, string name, Action<GameObject> setup = null)
        {
            return Make<TCM_RadioButton>(name, r =>
            {
                r.gameObject.AddComponent<Image>();
                r.OnSprite = On;
                r.OffSprite = Off;
                r.StartsOn = false;
                // The tick starts hidden and the button starts off, so only a click can turn it
                // on.
                r.TickImage = Make<Image>("Tick", null, r.transform);
                r.TickImage.gameObject.SetActive(false);
                // Extra components are added in setup before the Button, and Swap is the first
                // click listener. Listeners added afterwards, such as ApplyResolution, therefore
                // run after the swap.
                setup?.Invoke(r.gameObject);
                var button = r.gameObject.AddComponent<Button>();
                button.onClick.AddListener(r.Swap);
            }, parent);
        }

        [Fact]
        public void ResolutionButtonSetsTheScreenAndIsTickedWhenTheMenuReopens()
        {
            var menu = Make<TCM_VisualMenu>("Visual Menu");
            TCM_ResolutionSelector Option(int width, int height)
            {
                TCM_ResolutionSelector selector = null;
                // The selector is created inside the radio's setup, so it is captured through the
                // closure and exists before the radio wakes.
                Radio(menu.transform, width + "x" + height, go =>
                {
                    selector = go.AddComponent<TCM_ResolutionSelector>();
                    selector.Width = width;
                    selector.Height = height;
                    selector.VisualMenu = menu;
                });
                selector.GetComponent<Button>().onClick.AddListener(selector.ApplyResolution);
                return selector;
            }
            TCM_ResolutionSelector full = Option(1920, 1080), small = Option(1280, 720);
            EngineLoop.Step();
            // Turning the menu off and on simulates reopening it. After that the 1920x1080 option
            // is expected to be ticked and the 1280x720 one not.
            menu.gameObject.SetActive(false);
            menu.gameObject.SetActive(true);

            Assert.Equal(On, full.GetComponent<Image>().sprite);
            Assert.Equal(Off, small.GetComponent<Image>().sprite);

            // The click runs Swap and then ApplyResolution. The screen is then expected at
            // 1280x720, windowed after ApplyWindow(false), with the tick moved to the small
            // option.
            small.GetComponent<Button>().OnPointerClick(null);
            small.ApplyWindow(false);

            Assert.Equal(1280, Screen.width);
            Assert.Equal(720, Screen.height);
            Assert.False(Screen.fullScreen);
            Assert.Equal(On, small.GetComponent<Image>().sprite);
            Assert.Equal(Off, full.GetComponent<Image>().sprite);
        }

        [Fact]
        public void RadioButtonTurnsTheOthersOffAndStaysOnWhenClickedAgain()
        {
            var group = new GameObject("Group").transform;
            // A and B share one parent, which is the only thing grouping them in this test.
            TCM_RadioButton a = Radio(group, "A"), b = Radio(group, "B");
            EngineLoop.Step();

            a.GetComponent<Button>().OnPointerClick(null);
            b.GetComponent<Button>().OnPointerClick(null);
            // Clicking B a second time is expected to leave it on rather than toggle it off.
            b.GetComponent<Button>().OnPointerClick(null);

            Assert.Equal(On, b.GetComponent<Image>().sprite);
            Assert.True(b.TickImage.gameObject.activeSelf);
            Assert.Equal(Off, a.GetComponent<Image>().sprite);
            Assert.False(a.TickImage.gameObject.activeSelf);
        }

        [Fact]
        public void QuitButtonEndsTheGame()
        {
            TCM_GameManager game = Managers();
            var quit = Make<TCM_QuitGame>("Quit");
            var button = quit.gameObject.AddComponent<Button>();
            button.onClick.AddListener(quit.ExitGame);
            EngineLoop.Step();

            button.OnPointerClick(null);

            // Unity's equality reports destroyed objects as null, so these checks expect quitting
            // to destroy both the game manager and the quit object.
            Assert.True(game == null);
            Assert.True(quit == null);
        }
    }
}
