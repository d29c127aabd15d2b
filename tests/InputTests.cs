/*
 * Checks that key and axis input reaches the player, the rebinding page and the on-screen button
 * guides. Each test builds a small scene, sets simulated keys or axes with Input.SetKey and
 * Input.SetAxis, and steps the engine loop. It then checks the player's position, the enemy's
 * health, the energy stock, the menu label or the guide's sprite, text and colour. Manager and
 * Level build the input manager and a player, Press turns a key into a full press and release, and
 * Icons and Guide build what the display tests read.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using SyviNo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Jobs D1-D3: the input manager drives the player from the key map, the rebinding page, the button guide.</summary>
    public class InputTests : EngineTest
    {
        /// <summary>
        /// Builds the input manager on an inactive object. Unity defers Awake and OnEnable of a
        /// component added to an inactive object until SetActive(true), so the manager starts only
        /// once it exists in full.
        /// </summary>
        static TCM_InputManager Manager()
        {
            var go = new GameObject("Input Manager");
            go.SetActive(false);
            var manager = go.AddComponent<TCM_InputManager>();
            go.SetActive(true);
            return manager;
        }

        /// <summary>The input manager, the floor and a player that walks, jumps, dashes, pauses and hits enemies in melee.</summary>
        static Character Level(out TCM_InputManager manager)
        {
            // The input manager is created before the player, so it already exists when the
            // player's abilities start.
            manager = Manager();
            Scene.Floor();
            Character player = Scene.Player(Vector2.zero, go =>
            {
                go.AddComponent<CharacterJump>();
                go.AddComponent<CharacterDash>();
                go.AddComponent<CharacterPause>();
                Scene.Melee(go, Scene.EnemyMask);
            });
            // One Step lets the new components run their start-up before any key is pressed.
            EngineLoop.Step();
            return player;
        }

        /// <summary>Holds the key for the frames, then releases it.</summary>
        static void Press(KeyCode key, int frames = 1)
        {
            Input.SetKey(key, true);
            // With the default of one frame the key is down for exactly one Step.
            EngineLoop.Step(frames);
            Input.SetKey(key, false);
            // This extra Step after the release lets the button-up be seen. Without it the release
            // would fall into the next Press or assertion, and up-event counts such as the jump
            // releases in the first test would be off.
            EngineLoop.Step();
        }

        /// <summary>Icons with a sprite for the keyboard X key and the controller's X button.</summary>
        static TCM_InputIcons Icons()
        {
            var icons = ScriptableObject.CreateInstance<TCM_InputIcons>();
            icons.ButtonBackground = new Sprite("Blank Key");
            // Only X has an icon, one for the keyboard and one for the pad. Any other bound key
            // falls back to ButtonBackground with a text label, which the guide test checks with
            // LeftShift.
            icons.KeyboardButtonSprites = new[] { new TCM_InputIconInfo { KeyCode = KeyCode.X, Sprite = new Sprite("Key X") } };
            icons.ControllerButtonSprites = new[] { new TCM_InputIconInfo { KeyCode = KeyCode.Joystick1Button2, Sprite = new Sprite("Pad X") } };
            return icons;
        }

        /// <summary>
        /// Short position readers for the assertions and their failure messages.
        /// </summary>
        static float X(Component c) { return c.transform.position.x; }
        static float Y(Component c) { return c.transform.position.y; }

        [Fact]
        public void KeysOfTheDefaultMapMoveThePlayerAndMakeItJumpDashAndHit()
        {
            // The test expects the default map to walk on the right arrow, jump on Space, dash on
            // Z and melee on X.
            Character player = Level(out TCM_InputManager manager);
            Health enemy = Scene.Character("Enemy", new Vector2(6f, 0f), Scene.EnemyLayer, Character.CharacterTypes.AI).GetComponent<Health>();
            int releases = 0;
            // Counts the jump button's up events, so the test can check that one ten-frame hold
            // gives exactly one release.
            manager.JumpButton.ButtonUpMethod += () => releases++;

            Press(KeyCode.RightArrow, 20);
            Assert.True(X(player) > 0.5f, "right arrow walks right: " + X(player));

            float ground = Y(player);
            Press(KeyCode.Space, 10);
            Assert.True(Y(player) > ground + 1f, "space jumps: " + Y(player));
            // A second of running lets the jump land, so the dash is measured from the ground.
            EngineLoop.Run(1f);
            Assert.Equal(1, releases);

            float before = X(player);
            Press(KeyCode.Z);
            EngineLoop.Run(0.3f);
            Assert.True(X(player) > before + 2f, "z dashes forward: " + X(player));

            int health = enemy.CurrentHealth;
            Press(KeyCode.X);
            // One melee press takes exactly one point from the enemy. The enemy stands six units
            // right, and the player has walked and dashed towards it.
            Assert.Equal(health - 1, enemy.CurrentHealth);
        }

        [Fact]
        public void ShootKeyFiresTheEnergyBlasterWhileItsEnergyLasts()
        {
            Manager();
            Scene.Managers();
            Scene.Floor();
            Character player = Scene.Player(Vector2.zero, go =>
            {
                var stock = go.AddComponent<TCM_Energy>();
                // Worked numbers: 3 energy with no recovery and a cost of 2 per shot. The first
                // shot leaves 1, and a second shot is refused because 1 is less than 2.
                stock.InitialEnergy = stock.DefaultMaxEnergy = 3;
                stock.RecoveryActive = false;
                TCM_ProjectileWeapon blaster = Scene.Gun(Scene.Shot<Projectile>());
                blaster.EnergyBased = true;
                blaster.EnergyConsumption = 2;
                go.AddComponent<CharacterHandleWeapon>().InitialWeapon = blaster;
            });
            EngineLoop.Step();
            TCM_Energy energy = player.GetComponent<TCM_Energy>();

            Press(KeyCode.C);
            // Two more Steps give the projectile time to spawn and move ahead of the player.
            EngineLoop.Step(2);
            Projectile shot = Object.FindObjectOfType<Projectile>();
            Assert.Equal(1, energy.CurrentEnergy);
            Assert.True(shot != null && X(shot) > X(player), "C fires a shot ahead of the player");

            // The first shot is deactivated because FindObjectOfType skips inactive objects. The
            // later null check then proves that no second shot was made.
            shot.gameObject.SetActive(false);
            EngineLoop.Run(1f);
            Press(KeyCode.C);
            EngineLoop.Step(2);
            Assert.Equal(1, energy.CurrentEnergy);
            Assert.Null(Object.FindObjectOfType<Projectile>());
        }
    
        [Fact]
        public void RebindingPageBindsThePressedKeyShowsItAndTheSettingsKeepIt()
        {
            // The game and progress managers are built inactive and then activated, so they start
            // together. At the end the test reads the saved binding back from Settings.data.
            var managers = new GameObject("Managers");
            managers.SetActive(false);
            managers.AddComponent<TCM_GameManager>();
            managers.AddComponent<TCM_ProgressManager>();
            managers.SetActive(true);
            Character player = Level(out _);
            new GameObject("Event System").AddComponent<EventSystem>();

            var page = new GameObject("Keyboard Page");
            page.SetActive(false);
            GameObject entry = Scene.Child(page.transform, "Jump Entry");
            var button = entry.AddComponent<Button>();
            button.image = entry.AddComponent<Image>();
            var label = Scene.Child(entry.transform, "Label").AddComponent<Text>();
            var navigation = page.AddComponent<TCM_GUIMenu>();
            navigation.Selectables = new[] { entry };
            var menu = page.AddComponent<TCM_InputMenu>();
            menu.SelectionMenu = navigation;
            menu.ConfirmText = Scene.Child(page.transform, "Confirm").AddComponent<Text>();
            menu.DialogueBox = Scene.Child(page.transform, "Dialogue");
            menu.DialogueText = menu.DialogueBox.AddComponent<Text>();
            menu.InputIcons = Icons();
            menu.InputButtons = new[] { new TCM_InputMenu.InputButtonInfo { InputID = TCM_InputDatabase.InputID.Jump, Button = button, Text = label } };
            // A click hands the action's name to AssignKeyboardInput, and the page then takes the
            // next key pressed as the new binding.
            button.onClick.AddListener(() => menu.AssignKeyboardInput("Jump"));
            page.SetActive(true);
            EngineLoop.Step();
            // Before any rebinding the label shows the default jump key.
            Assert.Equal("Space", label.text);

            // Holding the vertical axis down for ten frames drives the page's navigation. X is
            // then pressed on the page, and A is the key expected to be bound.
            Input.SetAxis("Vertical", -1f);
            EngineLoop.Step(10);
            Input.SetAxis("Vertical", 0f);
            Press(KeyCode.X);
            Press(KeyCode.A);
            Assert.Equal("A", label.text);

            float ground = Y(player);
            Press(KeyCode.Space, 10);
            // After the move to A, Space no longer jumps: the height stays at the ground to three
            // decimals.
            Assert.Equal(ground, Y(player), 3);
            Press(KeyCode.A, 10);
            Assert.True(Y(player) > ground + 1f, "A jumps: " + Y(player));

            // Closing the page comes before reading the save file, and by then the file holds A
            // for the jump key.
            page.SetActive(false);
            var settings = (TCM_ProgressManager.GameSettings)MMSaveLoadManager.Load(typeof(TCM_ProgressManager.GameSettings), "Settings.data", "SyviNo Saves");
            Assert.Equal(KeyCode.A, settings.InputKeys.Jump.KeyboardID);
        }
    
        [Fact]
        public void ButtonGuideShowsTheBoundKeyAndTheControllerButtonOnceThePadIsUsed()
        {
            TCM_InputManager manager = Manager();
            EngineLoop.Step();
            TCM_GUIButtonGuide guide = Guide(TCM_InputDatabase.InputID.Melee);
            // With the keyboard as the last device, the melee guide shows the X key sprite.
            Assert.Equal("Key X", guide.Image.sprite.name);

            // Any controller button makes the controller the last device. The guide then shows the
            // pad icon and clears its label.
            Press(KeyCode.Joystick1Button0);
            Assert.Equal("Pad X", guide.Image.sprite.name);
            Assert.Equal("", guide.Text.text);

            // Space switches back to the keyboard before LeftShift, which has no icon, is bound.
            // The guide then shows the blank key sprite with the short name "L. Shift".
            Press(KeyCode.Space);
            manager.InputDatabase.SetKeyboardInput(TCM_InputDatabase.InputID.Melee, KeyCode.LeftShift);
            EngineLoop.Step();
            Assert.Equal("L. Shift", guide.Text.text);
            Assert.Equal("Blank Key", guide.Image.sprite.name);
        }

        /// <summary>A button guide for the action, with its image and label.</summary>
        static TCM_GUIButtonGuide Guide(TCM_InputDatabase.InputID action)
        {
            // The fields are set while the object is inactive, so the guide's start-up already
            // sees its action, icons, image and label.
            var go = new GameObject(action + " Guide");
            go.SetActive(false);
            var guide = go.AddComponent<TCM_GUIButtonGuide>();
            guide.InputID = action;
            guide.InputIcons = Icons();
            guide.Image = go.AddComponent<Image>();
            guide.Text = Scene.Child(go.transform, "Label").AddComponent<Text>();
            go.SetActive(true);
            EngineLoop.Step();
            return guide;
        }

        [Fact]
        public void HiddenButtonGuideShowsAgainWhenItsActionGetsAKey()
        {
            TCM_InputManager manager = Manager();
            EngineLoop.Step();
            TCM_GUIButtonGuide reload = Guide(TCM_InputDatabase.InputID.Reload), grab = Guide(TCM_InputDatabase.InputID.Grab);
            // Half a second lets the guides settle. Reload shows R in white, while the grab image
            // is fully transparent because grab has no keyboard key in the default map.
            EngineLoop.Run(0.5f);
            Assert.Equal("R", reload.Text.text);
            Assert.Equal(Color.white, reload.Image.color);
            Assert.Equal(0f, grab.Image.color.a);

            // After a pad button the reload guide fades out too, so the test expects reload to
            // have no controller button in that map.
            Press(KeyCode.Joystick1Button0);
            EngineLoop.Run(0.5f);
            Assert.Equal(0f, reload.Image.color.a);
            Press(KeyCode.Space);
            // Back on the keyboard, binding G to grab brings its guide back in white with the
            // label G, and reload shows again.
            manager.InputDatabase.SetKeyboardInput(TCM_InputDatabase.InputID.Grab, KeyCode.G);
            EngineLoop.Run(0.5f);
            Assert.Equal(Color.white, reload.Image.color);
            Assert.Equal("G", grab.Text.text);
            Assert.Equal(Color.white, grab.Image.color);
        }

        [Fact]
        public void InputTurnedOffIgnoresTheKeysButPause()
        {
            // A GameManager is created first so that Escape has something to pause, and the test
            // reads GameManager.Instance at the end.
            new GameObject("Game Manager").AddComponent<GameManager>();
            Character player = Level(out TCM_InputManager manager);
            manager.InputDetectionActive = false;

            Press(KeyCode.RightArrow, 20);
            Press(KeyCode.Space, 10);
            // With detection off, the arrows and Space leave the player at spawn: x 0 and y 0.5,
            // its resting height on the floor.
            Assert.Equal(0f, X(player), 3);
            Assert.Equal(0.5f, Y(player), 3);

            // Escape still works: it pauses the game and sets the time scale to 0.
            Press(KeyCode.Escape);
            Assert.True(GameManager.Instance.Paused);
            Assert.Equal(0f, Time.timeScale);
        }

        [Fact]
        public void ANewMapWithSwappedKeysAppliesAtOnce()
        {
            Character player = Level(out TCM_InputManager manager);
            TCM_InputDatabase map = TCM_InputDatabase.Default();
            // Z becomes the jump key of a fresh default map, and the true argument swaps the keys.
            // Space then dashes, so Z's old action moves to Space.
            map.SetKeyboardInput(TCM_InputDatabase.InputID.Jump, KeyCode.Z, true);
            manager.InputDatabase = map;
            // RefreshButtons makes the manager use the map it was just given, without restarting.
            manager.RefreshButtons();

            Press(KeyCode.Z, 10);
            Assert.True(Y(player) > 1.5f, "z jumps: " + Y(player));
            Assert.Equal(0f, X(player), 3);
            EngineLoop.Run(1f);

            Press(KeyCode.Space);
            EngineLoop.Run(0.3f);
            Assert.True(X(player) > 2f, "space dashes: " + X(player));
        }

        [Fact]
        public void StickAndTriggerAxesActAsButtonsOfTheController()
        {
            Character player = Level(out TCM_InputManager manager);

            // An axis of -1 held for 20 frames walks the player left and marks the controller as
            // the last input device.
            Input.SetAxis("Horizontal", -1f);
            EngineLoop.Step(20);
            Input.SetAxis("Horizontal", 0f);
            Assert.True(X(player) < -0.5f, "the stick walks left: " + X(player));
            Assert.Equal(TCM_InputDevice.Controller, manager.LastInputDevice);

            // Jump gets an axis binding, so the Right Trigger at 1 counts as pressed. The trigger
            // is never released: after 1.2 s the player is back at 0.5, so a held trigger jumps
            // only once.
            manager.InputDatabase.SetAxisInput(TCM_InputDatabase.InputID.Jump, "Right Trigger", 1f);
            Input.SetAxis("Right Trigger", 1f);
            EngineLoop.Run(0.3f);
            Assert.True(Y(player) > 1.5f, "the trigger jumps: " + Y(player));
            EngineLoop.Run(1.2f);
            Assert.Equal(0.5f, Y(player), 2);
        }
    }
}
