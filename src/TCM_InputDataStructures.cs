/*
 * Holds a set of bindings, one TCM_InputData entry per action, each pairing a keyboard key, a
 * gamepad button, an optional axis and extra alt keys, and lets callers remap them. Default()
 * builds a stock layout and Clone() a copy whose entries are new objects; both finish with
 * Initialize(), which gathers the entry fields into InputList. GetInputData maps an InputID to its
 * entry, and every Set method goes through it to write the new binding, optionally handing the
 * target's old binding to other entries that already used the new key or axis. Because the
 * keyboard and controller setters scan InputList, Initialize must run before them and again after
 * any entry field is replaced.
 */
using System.Collections.Generic;
using UnityEngine;

// Analog Library
namespace SyviNo
{
    /// <summary>
    /// One action's bindings; an entry counts as bound when any one of keyboard key, controller
    /// button or axis name is set.
    /// </summary>
    [System.Serializable]
    public class TCM_InputData
    {
        public TCM_InputDatabase.InputID InputID;
        public KeyCode KeyboardID;
        public KeyCode ControllerID;
        public string AxisName;
        /// <summary>
        /// Sign of the axis value that triggers this action, paired with AxisName; 0 when no axis
        /// is used.
        /// </summary>
        public float AxisDirection;
        /// <summary>
        /// Extra keys for this action; the keyboard and controller setters refuse any new key
        /// already listed here in any entry.
        /// </summary>
        public KeyCode[] AltKeys;
        
        /// <summary>
        /// Produces an unbound entry whose InputID is None, so IsValid() returns false for it.
        /// </summary>
        public TCM_InputData()
        {
            InputID = TCM_InputDatabase.InputID.None;
            KeyboardID = KeyCode.None;
            ControllerID = KeyCode.None;
            AxisName = "";
            AxisDirection = 0;
            AltKeys = new KeyCode[0];
        }

        /// <summary>
        /// A null altKeys becomes an empty array, so code built through this constructor can
        /// iterate AltKeys without a null check.
        /// </summary>
        public TCM_InputData(TCM_InputDatabase.InputID inputID, KeyCode keyboardID, KeyCode controllerID, string axisName = "", float axisDirection = 0f, KeyCode[] altKeys = null)
        {
            InputID = inputID;
            KeyboardID = keyboardID;
            ControllerID = controllerID;
            AxisName = axisName;
            AxisDirection = axisDirection;
            AltKeys = altKeys != null ? altKeys : new KeyCode[0];
        }

        /// <summary>
        /// Copies each value, but AltKeys is passed through as the same array instance, so the copy
        /// and the original share it until one side is given a new array.
        /// </summary>
        public TCM_InputData Clone()
        {
            return new TCM_InputData(InputID, KeyboardID, ControllerID, AxisName, AxisDirection, AltKeys);
        }

        // Validation method
        public bool IsValid()
        {
            // Example: Push in Default() has no key, no button and an empty axis name, so it is
            // invalid even though its InputID is set.
            return InputID != TCM_InputDatabase.InputID.None &&
                   (KeyboardID != KeyCode.None || ControllerID != KeyCode.None || !string.IsNullOrEmpty(AxisName));
        }
    }

    /// <summary>
    /// The full binding table, with one named field per action and a list view over them that
    /// Initialize() builds.
    /// </summary>
    [System.Serializable]
    public class TCM_InputDatabase
    {
        /// <summary>
        /// None is declared last, so its value is 24 and default(InputID) is Up, not None.
        /// </summary>
        [System.Serializable]
        public enum InputID
        {
            Up,
            Down,
            Left,
            Right,
            Jump,
            Swim,
            Glide,
            Interact,
            Jetpack,
            Run,
            Dash,
            Fly,
            Shoot,
            Secondary_Shoot,
            Reload,
            Switch_Weapon,
            Switch_Weapon_Prev,
            Pause,
            Push,
            Switch_Character,
            Time_Control,
            Grab,
            Throw,
            Melee,
            None
        }

        /// <summary>
        /// Each field holds the entry for the enum value of the same name; the Set methods change
        /// these objects in place.
        /// </summary>
        public TCM_InputData Up;
        public TCM_InputData Down;
        public TCM_InputData Left;
        public TCM_InputData Right;
        public TCM_InputData Jump;
        public TCM_InputData Swim;
        public TCM_InputData Glide;
        public TCM_InputData Interact;
        public TCM_InputData Jetpack;
        public TCM_InputData Run;
        public TCM_InputData Dash;
        public TCM_InputData Fly;
        public TCM_InputData Shoot;
        public TCM_InputData SecondaryShoot;
        public TCM_InputData Reload;
        public TCM_InputData SwitchWeapon;
        public TCM_InputData SwitchWeaponPrev;
        public TCM_InputData Pause;
        public TCM_InputData Push;
        public TCM_InputData SwitchCharacter;
        public TCM_InputData TimeControl;
        public TCM_InputData Grab;
        public TCM_InputData Throw;
        public TCM_InputData Melee;

        /// <summary>
        /// Stays null until Initialize() runs; it holds references to the field objects, not
        /// copies, so edits through either are seen by both.
        /// </summary>
        protected List<TCM_InputData> _inputList;
        public List<TCM_InputData> InputList
        {
            get { return _inputList; }
        }

        /// <summary>
        /// Leaves every field and the list null; call Initialize() after filling the fields and
        /// before using the Set methods.
        /// </summary>
        public TCM_InputDatabase()
        {
        }

        public static TCM_InputDatabase Default()
        {
            // Space and Joystick1Button0 are shared by Jump, Swim, Glide and Interact, and
            // LeftShift by Run and SwitchWeapon; Push, TimeControl, Grab and Throw start unbound.
            TCM_InputDatabase database = new TCM_InputDatabase
            {
                Up = new TCM_InputData(InputID.Up, KeyCode.UpArrow, KeyCode.None, "Vertical", -1f),
                Down = new TCM_InputData(InputID.Down, KeyCode.DownArrow, KeyCode.None, "Vertical", 1f),
                Left = new TCM_InputData(InputID.Left, KeyCode.LeftArrow, KeyCode.None, "Horizontal", -1f),
                Right = new TCM_InputData(InputID.Right, KeyCode.RightArrow, KeyCode.None, "Horizontal", 1f),
                Jump = new TCM_InputData(InputID.Jump, KeyCode.Space, KeyCode.Joystick1Button0, "", 0f),
                Swim = new TCM_InputData(InputID.Swim, KeyCode.Space, KeyCode.Joystick1Button0, "", 0f),
                Glide = new TCM_InputData(InputID.Glide, KeyCode.Space, KeyCode.Joystick1Button0, "", 0f),
                Interact = new TCM_InputData(InputID.Interact, KeyCode.Space, KeyCode.Joystick1Button0, "", 0f),
                Jetpack = new TCM_InputData(InputID.Jetpack, KeyCode.LeftControl, KeyCode.Joystick1Button1, "", 0f),
                Run = new TCM_InputData(InputID.Run, KeyCode.LeftShift, KeyCode.Joystick1Button2, "", 0f),
                Dash = new TCM_InputData(InputID.Dash, KeyCode.Z, KeyCode.Joystick1Button1, "", 0f),
                Fly = new TCM_InputData(InputID.Fly, KeyCode.V, KeyCode.Joystick1Button6, "", 0f),
                Shoot = new TCM_InputData(InputID.Shoot, KeyCode.C, KeyCode.Joystick1Button3, "", 0f),
                Melee = new TCM_InputData(InputID.Melee, KeyCode.X, KeyCode.Joystick1Button2, "", 0f),
                Reload = new TCM_InputData(InputID.Reload, KeyCode.R, KeyCode.None, "", 0f),
                SecondaryShoot = new TCM_InputData(InputID.Secondary_Shoot, KeyCode.LeftAlt, KeyCode.None, "", 0f),
                SwitchWeapon = new TCM_InputData(InputID.Switch_Weapon, KeyCode.LeftShift, KeyCode.Joystick1Button5, "", 0f),
                SwitchWeaponPrev = new TCM_InputData(InputID.Switch_Weapon_Prev, KeyCode.LeftControl, KeyCode.Joystick1Button4, "", 0f),
                Pause = new TCM_InputData(InputID.Pause, KeyCode.Escape, KeyCode.Joystick1Button7, "", 0f),
                Push = new TCM_InputData(InputID.Push, KeyCode.None, KeyCode.None, "", 0f),
                SwitchCharacter = new TCM_InputData(InputID.Switch_Character, KeyCode.P, KeyCode.None, "", 0f),
                TimeControl = new TCM_InputData(InputID.Time_Control, KeyCode.None, KeyCode.None, "", 0f),
                Grab = new TCM_InputData(InputID.Grab, KeyCode.None, KeyCode.None, "", 0f),
                Throw = new TCM_InputData(InputID.Throw, KeyCode.None, KeyCode.None, "", 0f),
            };
            
            // Initialize the list after setting all properties
            database.Initialize();
            return database;
        }

        /// <summary>
        /// The list order follows the enum order, so the entry at index i is the one for the
        /// InputID whose value is i.
        /// </summary>
        public void Initialize()
        {
            _inputList = new List<TCM_InputData>
            {
                Up, Down, Left, Right, Jump, Swim, Glide, Interact, Jetpack, Run, 
                Dash, Fly, Shoot, SecondaryShoot, Reload, SwitchWeapon, SwitchWeaponPrev,
                Pause, Push, SwitchCharacter, TimeControl, Grab, Throw, Melee
            };
        }

        /// <summary>
        /// Each field is cloned on its own, so every field must be non-null first; the clone gets
        /// its own list through Initialize().
        /// </summary>
        public TCM_InputDatabase Clone()
        {
            TCM_InputDatabase clone = new TCM_InputDatabase
            {
                Up = Up.Clone(),
                Down = Down.Clone(),
                Left = Left.Clone(),
                Right = Right.Clone(),
                Jump = Jump.Clone(),
                Swim = Swim.Clone(),
                Glide = Glide.Clone(),
                Interact = Interact.Clone(),
                Jetpack = Jetpack.Clone(),
                Run = Run.Clone(),
                Dash = Dash.Clone(),
                Fly = Fly.Clone(),
                Shoot = Shoot.Clone(),
                SecondaryShoot = SecondaryShoot.Clone(),
                Reload = Reload.Clone(),
                SwitchWeapon = SwitchWeapon.Clone(),
                SwitchWeaponPrev = SwitchWeaponPrev.Clone(),
                Pause = Pause.Clone(),
                Push = Push.Clone(),
                SwitchCharacter = SwitchCharacter.Clone(),
                TimeControl = TimeControl.Clone(),
                Grab = Grab.Clone(),
                Throw = Throw.Clone(),
                Melee = Melee.Clone(),
            };
            
            // Initialize the list after cloning
            clone.Initialize();
            return clone;
        }

        // Helper method to get input data by ID
        public TCM_InputData GetInputData(InputID inputID)
        {
            // Returns the stored field object itself, so callers that change it change the
            // database.
            switch (inputID)
            {
                case InputID.Up: return Up;
                case InputID.Down: return Down;
                case InputID.Left: return Left;
                case InputID.Right: return Right;
                case InputID.Jump: return Jump;
                case InputID.Swim: return Swim;
                case InputID.Glide: return Glide;
                case InputID.Interact: return Interact;
                case InputID.Jetpack: return Jetpack;
                case InputID.Run: return Run;
                case InputID.Dash: return Dash;
                case InputID.Fly: return Fly;
                case InputID.Shoot: return Shoot;
                case InputID.Secondary_Shoot: return SecondaryShoot;
                case InputID.Reload: return Reload;
                case InputID.Switch_Weapon: return SwitchWeapon;
                case InputID.Switch_Weapon_Prev: return SwitchWeaponPrev;
                case InputID.Pause: return Pause;
                case InputID.Push: return Push;
                case InputID.Switch_Character: return SwitchCharacter;
                case InputID.Time_Control: return TimeControl;
                case InputID.Grab: return Grab;
                case InputID.Throw: return Throw;
                case InputID.Melee: return Melee;
                // For None, a fresh entry is returned that the database does not hold, so a Set
                // call on None returns true but leaves the table unchanged.
                default: return new TCM_InputData();
            }
        }

        // Methods to modify input mappings
        public bool SetKeyboardInput(InputID inputID, KeyCode newKey, bool swapExistingKeys = false)
        {
            // Keyboard keys are told apart from gamepad buttons by their KeyCode name, e.g.
            // Joystick1Button0 is refused here; KeyCode.None passes and clears the key.
            if (newKey.ToString().Contains("Joystick"))
                return false;

            bool found = false;
            TCM_InputData inputData = GetInputData(inputID);
            
            // A null result means that field was never assigned, and the method returns false
            // without changes.
            if (inputData != null)
            {
                // Check if the new key conflicts with alt keys
                foreach (TCM_InputData input in _inputList)
                {
                    // Alt keys of every entry, this one included, are reserved; a match stops the
                    // call before anything is changed.
                    foreach (KeyCode altKey in input.AltKeys)
                    {
                        if (altKey == newKey)
                            return false;
                    }
                }

                // Swap existing keys if requested
                if (swapExistingKeys && newKey != KeyCode.None)
                {
                    // The swap must run before the target is overwritten, since it hands out the
                    // target's current key.
                    foreach (TCM_InputData existingInput in _inputList)
                    {
                        // Example with Default(): setting Run to Space with swapping gives Jump,
                        // Swim, Glide and Interact Run's old LeftShift; without swapping, all five
                        // would share Space.
                        if (existingInput.InputID != inputID && existingInput.KeyboardID == newKey)
                        {
                            // Swap the keys
                            existingInput.KeyboardID = inputData.KeyboardID;
                        }
                    }
                }
                
                inputData.KeyboardID = newKey;
                found = true;
            }
            
            return found;
        }

        public bool SetControllerInput(InputID inputID, KeyCode newKey, bool swapExistingKeys = false)
        {
            // Only KeyCodes whose name contains Joystick are accepted, so KeyCode.None cannot be
            // set through this method.
            if (!newKey.ToString().Contains("Joystick"))
                return false;

            bool found = false;
            TCM_InputData inputData = GetInputData(inputID);
            
            if (inputData != null)
            {
                // Check if the new key conflicts with alt keys
                foreach (TCM_InputData input in _inputList)
                {
                    foreach (KeyCode altKey in input.AltKeys)
                    {
                        if (altKey == newKey)
                            return false;
                    }
                }

                // Swap existing keys if requested
                if (swapExistingKeys && newKey != KeyCode.None)
                {
                    foreach (TCM_InputData existingInput in _inputList)
                    {
                        // A displaced entry takes the target's button together with its axis name
                        // and direction, so the whole controller binding moves across.
                        if (existingInput.InputID != inputID && existingInput.ControllerID == newKey)
                        {
                            // Swap the keys
                            existingInput.ControllerID = inputData.ControllerID;
                            existingInput.AxisName = inputData.AxisName;
                            existingInput.AxisDirection = inputData.AxisDirection;
                        }
                    }
                }
                
                inputData.ControllerID = newKey;
                // With swapping, the target keeps only the new button; without it, an existing
                // axis stays bound next to the button.
                if (swapExistingKeys)
                {
                    // Clear axis when swapping to button
                    inputData.AxisName = "";
                    inputData.AxisDirection = 0f;
                }
                found = true;
            }
            
            return found;
        }

        public bool SetAxisInput(InputID inputID, string axisName, float axisDirection, bool swapExistingKeys = false)
        {
            bool found = false;
            TCM_InputData inputData = GetInputData(inputID);
            
            if (inputData != null)
            {
                // Swap existing keys if requested
                if (swapExistingKeys)
                {
                    // Entries are matched by axis name alone, not direction; an empty axisName
                    // matches every entry without an axis.
                    foreach (TCM_InputData existingInput in _inputList)
                    {
                        // Example with Default(): giving Left the Vertical axis with direction 1
                        // and swapping turns Up and Down into Horizontal with direction -1 and no
                        // button.
                        if (existingInput.InputID != inputID && existingInput.AxisName == axisName)
                        {
                            // Swap the axis settings
                            existingInput.AxisName = inputData.AxisName;
                            existingInput.AxisDirection = inputData.AxisDirection;
                            existingInput.ControllerID = inputData.ControllerID;
                        }
                    }
                }
                
                inputData.AxisName = axisName;
                inputData.AxisDirection = axisDirection;
                // With swapping, the target's controller button is cleared so it is driven by the
                // axis alone.
                if (swapExistingKeys)
                {
                    // Clear button when swapping to axis
                    inputData.ControllerID = KeyCode.None;
                }
                found = true;
            }
            
            return found;
        }

        public bool SetAltKeysInput(InputID inputID, KeyCode[] altKeys)
        {
            bool found = false;
            TCM_InputData inputData = GetInputData(inputID);
            
            if (inputData != null)
            {
                // The array is stored as given, and null is not replaced with an empty array as
                // the constructor does, though the keyboard and controller setters iterate every
                // entry's AltKeys.
                inputData.AltKeys = altKeys;
                found = true;
            }
            
            return found;
        }
    }
}
