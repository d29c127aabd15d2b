/*
 * Checks the persistent-object component, the default key map with its swap and refusal rules and
 * its deep copy, and the icon lookups that turn key codes, axis names and actions into text and
 * sprites. Test parallelization is switched off for the whole assembly because these tests drive
 * shared static engine state such as the scene manager and EngineLoop, so they must run one at a
 * time.
 */
using SyviNo;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Jobs A1-A3: kept objects, the key map and the input icons.</summary>
    public class CoreTests : EngineTest
    {
        [Fact]
        public void KeptObjectSurvivesASceneLoadWhileOthersGo()
        {
            // Only this object gets TCM_DontDestroyOnLoad; the second object is the control that
            // should be unloaded with the scene.
            var kept = new GameObject("Managers");
            kept.AddComponent<TCM_DontDestroyOnLoad>();
            var other = new GameObject("Level Object");

            // Unity applies LoadScene on the next frame, so one engine step has to run before the
            // checks can see the new scene.
            SceneManager.LoadScene("Level 2");
            EngineLoop.Step();

            // Unity's overloaded == makes a destroyed object compare equal to null, so these two
            // lines check destruction rather than the C# reference.
            Assert.True(kept != null);
            Assert.True(other == null);
            Assert.Equal("Level 2", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void DefaultKeyMapBindsTheGameKeys()
        {
            var preset = ScriptableObject.CreateInstance<TCM_InputPresetObj>();
            // The map is stored on the preset and read back through it, so the test also covers a
            // preset holding the default map.
            preset.Inputs = TCM_InputDatabase.Default();

            TCM_InputDatabase map = preset.Inputs;
            Assert.Equal(KeyCode.LeftArrow, map.GetInputData(TCM_InputDatabase.InputID.Left).KeyboardID);
            Assert.Equal(KeyCode.Space, map.Jump.KeyboardID);
            Assert.Equal(KeyCode.X, map.Melee.KeyboardID);
            Assert.Equal(KeyCode.Z, map.Dash.KeyboardID);
            Assert.Equal(KeyCode.C, map.Shoot.KeyboardID);
            Assert.Equal(KeyCode.Joystick1Button0, map.Jump.ControllerID);
            // The count must change whenever an action is added to or removed from the default
            // map.
            Assert.Equal(24, map.InputList.Count);
        }

        [Fact]
        public void SwappingAKeyHandsTheOldKeyToTheActionThatHadTheNewOne()
        {
            TCM_InputDatabase map = TCM_InputDatabase.Default();

            // With the trailing true, the call swaps instead of refusing. Melee takes C, and
            // Shoot, which held C, is handed Melee's old X.
            Assert.True(map.SetKeyboardInput(TCM_InputDatabase.InputID.Melee, KeyCode.C, true));

            Assert.Equal(KeyCode.C, map.Melee.KeyboardID);
            Assert.Equal(KeyCode.X, map.Shoot.KeyboardID);
            // Same swap on the controller side. Melee ends with Shoot's old Joystick1Button3,
            // which shows Melee held Joystick1Button2 before the call.
            Assert.True(map.SetControllerInput(TCM_InputDatabase.InputID.Shoot, KeyCode.Joystick1Button2, true));
            Assert.Equal(KeyCode.Joystick1Button3, map.Melee.ControllerID);
        }

        [Fact]
        public void KeysOfTheWrongDeviceAndAltKeysAreRefused()
        {
            TCM_InputDatabase map = TCM_InputDatabase.Default();
            // W becomes an alternate key of Jump, which the Dash call below is then expected to
            // refuse.
            map.SetAltKeysInput(TCM_InputDatabase.InputID.Jump, new[] { KeyCode.W });

            // A joystick code is refused as a keyboard key and a keyboard code is refused as a
            // controller key. The next three asserts check that refused calls leave every binding
            // as it was.
            Assert.False(map.SetKeyboardInput(TCM_InputDatabase.InputID.Jump, KeyCode.Joystick1Button3));
            Assert.False(map.SetControllerInput(TCM_InputDatabase.InputID.Jump, KeyCode.Q));
            Assert.False(map.SetKeyboardInput(TCM_InputDatabase.InputID.Dash, KeyCode.W));
            Assert.Equal(KeyCode.Space, map.Jump.KeyboardID);
            Assert.Equal(KeyCode.Joystick1Button0, map.Jump.ControllerID);
            Assert.Equal(KeyCode.Z, map.Dash.KeyboardID);
        }

        [Fact]
        public void CloneIsDeep()
        {
            TCM_InputDatabase map = TCM_InputDatabase.Default();
            TCM_InputDatabase copy = map.Clone();

            // In the default map Fly holds V, so this swap gives the copy's Fly the Space key. The
            // original must still have Jump on Space and Fly on V.
            copy.SetKeyboardInput(TCM_InputDatabase.InputID.Jump, KeyCode.V, true);

            Assert.Equal(KeyCode.Space, map.Jump.KeyboardID);
            Assert.Equal(KeyCode.V, map.Fly.KeyboardID);
            Assert.Equal(KeyCode.Space, copy.Fly.KeyboardID);
            // Different entry objects show the copy did not just copy the list around shared
            // entries.
            Assert.NotSame(map.InputList[0], copy.InputList[0]);
        }

        [Fact]
        public void InputIconsNameAndDrawKeys()
        {
            var icons = ScriptableObject.CreateInstance<TCM_InputIcons>();
            var x = new Sprite("key X");
            var a = new Sprite("button A");
            icons.KeyboardButtonSprites = new[] { new TCM_InputIconInfo { KeyCode = KeyCode.X, Sprite = x } };
            icons.ControllerButtonSprites = new[] { new TCM_InputIconInfo { KeyCode = KeyCode.Joystick1Button0, Sprite = a } };
            icons.LeftTriggerSprite = new Sprite("LT");

            // Arrows become symbols and Left Shift an abbreviation, joystick button 0 becomes its
            // face letter, and a plain letter falls back to its own name.
            Assert.Equal("▲", icons.KeycodeToSymbol(KeyCode.UpArrow));
            Assert.Equal("L. Shift", icons.KeycodeToSymbol(KeyCode.LeftShift));
            Assert.Equal("A", icons.KeycodeToSymbol(KeyCode.Joystick1Button0));
            Assert.Equal("Q", icons.KeycodeToSymbol(KeyCode.Q));
            Assert.Same(x, icons.KeycodeToKeyboardSprite(KeyCode.X));
            // C has no entry in KeyboardButtonSprites, so the lookup yields null rather than a
            // default sprite.
            Assert.Null(icons.KeycodeToKeyboardSprite(KeyCode.C));
            Assert.Same(a, icons.KeycodeToControllerSprite(KeyCode.Joystick1Button0));
            Assert.Same(icons.LeftTriggerSprite, icons.AxisNameToSprite("Left Trigger"));
            // Only axes with their own sprite field map to a sprite; Horizontal has none.
            Assert.Null(icons.AxisNameToSprite("Horizontal"));
            // The underscore in the enum name is shown as a space.
            Assert.Equal("Switch Weapon", icons.InputToText(TCM_InputDatabase.InputID.Switch_Weapon));
            Assert.Equal("Melee", icons.InputToText(TCM_InputDatabase.InputID.Melee));
        }
    }
}
