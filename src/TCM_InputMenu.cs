namespace SyviNo
{
    using MoreMountains.CorgiEngine;
    using MoreMountains.Tools;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Rebinding menu for one device type. Choosing an entry starts a coroutine that pauses menu
    /// navigation and waits for a key. Update and OnGUI then capture the key, and the coroutine
    /// writes it to the database.
    /// </summary>
    public class TCM_InputMenu : MonoBehaviour
    {
        [Header("Menu Settings")]
        public TCM_GUIMenu SelectionMenu = null;
        public Text ConfirmText = null;

        [Header("Dialogue Settings")]
        public GameObject DialogueBox = null;
        public Text DialogueText = null;
        public float DialogueScrollDelay = .02f;

        [Header("Input Settings")]
        public TCM_InputDevice DeviceType = TCM_InputDevice.Keyboard;
        public InputButtonInfo[] InputButtons = null;
        public TCM_InputIcons InputIcons = null;

        protected TCM_InputManager _inputManager = null;
        /// <summary>
        /// _assigningKey covers one whole assignment and blocks a second one from starting.
        /// _waitingForKey is only true while a key is being captured.
        /// </summary>
        protected bool _assigningKey = false;
        protected bool _waitingForKey = false;
        protected KeyCode _pressedKey = KeyCode.None;
        protected string _pressedAxis = null;       // Used for assigning Xbox One Trigger Axes
        protected TCM_Player _player = null;
        protected Coroutine _dialogueCoroutine = null;

        protected virtual void Start()
        {
        }
        /// <summary>
        /// Called every frame
        /// </summary>
        protected virtual void Update()
        {
            // Update handles controller buttons, triggers and the Shift keys. All other keyboard
            // keys are captured in OnGUI.
            if (_waitingForKey)
            {
                // If Back or Start pressed on a controller, then cancel awaiting key assignment
                if ((Input.GetKeyDown(KeyCode.Joystick1Button6) || Input.GetKeyDown(KeyCode.Joystick1Button7)))
                {
                    _pressedKey = KeyCode.None;
                    _waitingForKey = false;
                    return;
                }

                // If on Keyboard mode, detect keys first
                if (DeviceType == TCM_InputDevice.Keyboard)
                {
                    if (Input.GetKeyDown(KeyCode.LeftShift))
                    {
                        _pressedKey = KeyCode.LeftShift;
                        _waitingForKey = false;
                        return;
                    }
                    else if (Input.GetKeyDown(KeyCode.RightShift))
                    {
                        _pressedKey = KeyCode.RightShift;
                        _waitingForKey = false;
                        return;
                    }
                }
                // If on Controller mode, only use Joystick Buttons first
                else if (DeviceType == TCM_InputDevice.Controller)
                {
                    // Joystick buttons 0 to 9 are polled, for example button 3 parses to
                    // KeyCode.Joystick1Button3. Buttons 6 and 7 are reserved for cancelling.
                    for (int i = 0; i < 10; i++)
                    {
                        if (i == 6 || i == 7) { continue; }   // Ignore Back and Start buttons

                        if (Input.GetKeyDown("joystick 1 button " + i))
                        {
                            string keyString = "Joystick1Button" + i;
                            _pressedKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), keyString);
                            _waitingForKey = false;
                            break;
                        }
                    }

                    // If no Joystick buttons are currently pressed, check Axes
                    if (_pressedKey == KeyCode.None)
                    {
                        // A trigger past 0.5 is stored as an axis name, which matches the 0.5
                        // threshold that TCM_InputManager applies to axis bindings.
                        if (Input.GetAxis("Left Trigger") > 0.5f)
                        {
                            _pressedAxis = "Left Trigger";
                            _pressedKey = KeyCode.None;     // Zero out pressedKey as the user has explicitly pressed an Axis
                            _waitingForKey = false;
                        }
                        else if (Input.GetAxis("Right Trigger") > 0.5f)
                        {
                            _pressedAxis = "Right Trigger";
                            _pressedKey = KeyCode.None;     // Zero out pressedKey as the user has explicitly pressed an Axis
                            _waitingForKey = false;
                        }
                    }
                }
            }
        }

        protected virtual void OnEnable()
        {
            // This is a hard cast and throws if the scene's InputManager is not a
            // TCM_InputManager.
            _inputManager = (TCM_InputManager)InputManager.Instance;

            // Only the first player is used. If there is none, _player stays null and the pause
            // toggling is skipped.
            if (LevelManager.Instance != null && LevelManager.Instance.Players != null && LevelManager.Instance.Players.Count > 0)
            {
                Character character = LevelManager.Instance.Players[0];
                if (character)
                {
                    _player = character.GetComponent<TCM_Player>();
                }
            }

            UpdateAllButtons();
            StopAllCoroutines();        // Kinda quick and dirty, but prevents nasty bugs if user has already began AssignKeyCoroutine
            _assigningKey = false;
            SelectionMenu.PauseSelection(false);

            // Any running text animation is stopped first so that two coroutines never write
            // DialogueText at once.
            if (_dialogueCoroutine != null) { StopCoroutine(_dialogueCoroutine); }
            _dialogueCoroutine = StartCoroutine(AnimateDialogueText("Press ENTER to change key"));
            DialogueBox.gameObject.SetActive(true);
        }

        /// <summary>
        /// Restores pause, aborts any assignment in progress, rebuilds the live buttons from the
        /// edited database and saves the settings.
        /// </summary>
        protected virtual void OnDisable()
        {
            if (_player) { _player.EnablePause(true); }
            StopAllCoroutines();
            _assigningKey = false;
            SelectionMenu.PauseSelection(false);
            DialogueBox.gameObject.SetActive(false);

            // When disabled, refresh all of the controller Buttons
            _inputManager.RefreshButtons();

            // Save the new Keys into PlayerPrefs
            MMSingleton<TCM_ProgressManager>.Instance.SaveGameSettings();

            ConfirmText.gameObject.SetActive(false);
        }

        /// <summary>
        /// Called when a key is detected
        /// </summary>
        protected virtual void OnGUI()
        {
            // Return is ignored because it opens the rebinding, and Escape always cancels, so
            // neither key can be bound here. In controller mode, any key whose name lacks
            // "Joystick" is ignored and waiting continues.
            if (_waitingForKey)
            {
                Event e = Event.current;
                if (e != null)
                {
                    // If detected a key
                    if (e.isKey && e.keyCode != KeyCode.Return)
                    {
                        // If Esc pressed, cancel
                        if (e.keyCode == KeyCode.Escape)
                        {
                            _pressedKey = KeyCode.None;
                            _waitingForKey = false;
                            return;
                        }

                        // If on Keyboard, then register all keyboard keys and cancel
                        if (DeviceType == TCM_InputDevice.Keyboard)
                        {
                            _pressedKey = e.keyCode;
                            _waitingForKey = false;
                            return;
                        }
                        else if (DeviceType == TCM_InputDevice.Controller)
                        {
                            // Only permit keys starting with 'Joystick' for reassigning Controller keys
                            if (e.keyCode.ToString().Contains("Joystick"))
                            {
                                // If Back or Start pressed, then just register it as None
                                if (e.keyCode == KeyCode.Joystick1Button6 || e.keyCode == KeyCode.Joystick1Button7)
                                {
                                    // Back and Start are treated as a cancel, since None leaves
                                    // the binding unchanged.
                                    _pressedKey = KeyCode.None;
                                }
                                else
                                {
                                    _pressedKey = e.keyCode;
                                }
                                _waitingForKey = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the InputButtonInfo struct using the given InputID
        /// </summary>
        /// <returns>The input button info.</returns>
        /// <param name="inputID">Input ID.</param>
        public virtual InputButtonInfo GetInputButtonInfo(TCM_InputDatabase.InputID inputID)
        {
            // If InputButtons has no entry for inputID, this returns a default struct whose Button
            // and Text are null.
            InputButtonInfo inputButtonInfo = new InputButtonInfo();
            foreach (InputButtonInfo ibInfo in InputButtons)
            {
                if (ibInfo.InputID == inputID) { inputButtonInfo = ibInfo; break; }
            }
            return inputButtonInfo;
        }

        /// <summary>
        /// Updates all the Input Button UIs to the current InputData
        /// </summary>
        public void UpdateAllButtons()
        {
            // Every entry in InputButtons must have both Button and Text assigned.
            foreach (InputButtonInfo ibInfo in InputButtons)
            {
                // Get the current corresponding InputData from the actual InputDatabase of InputManager
                TCM_InputData inputData = _inputManager.InputDatabase.GetInputData(ibInfo.InputID);

                // Update the Input UI to match the data

                // If Keyboard mode, then set the Button to match KeyboardMapping to the appropriate sprite
                // If there is no sprite, then write as text directly over the Button sprite instead
                if (DeviceType == TCM_InputDevice.Keyboard)
                {
                    // Get Sprite if available
                    Sprite keySprite = InputIcons.KeycodeToKeyboardSprite(inputData.KeyboardID);

                    // If Sprite is available, show sprite via imageObj
                    if (keySprite != null)
                    {
                        ibInfo.Button.image.sprite = keySprite;     // Set Image using Sprite
                        ibInfo.Text.text = ""; // Clear Text in case it were overridden earlier
                    }
                    // If no Sprite is available, indicate on Text
                    else
                    {
                        ibInfo.Text.text = InputIcons.KeycodeToSymbol(inputData.KeyboardID);
                        ibInfo.Button.image.sprite = InputIcons.ButtonBackground;
                    }
                }
                // If Controller mode, override imageObj with corresponding Controller Button sprite
                else if (DeviceType == TCM_InputDevice.Controller)
                {
                    ibInfo.Text.text = "";
                    Sprite keySprite = null;

                    // The controller key takes precedence over the axis for the icon. If neither
                    // is bound, the sprite is cleared.
                    if (inputData.ControllerID != KeyCode.None)
                    {
                        keySprite = InputIcons.KeycodeToControllerSprite(inputData.ControllerID);
                    }
                    else if (!string.IsNullOrEmpty(inputData.AxisName))
                    {
                        keySprite = InputIcons.AxisNameToSprite(inputData.AxisName);
                    }

                    ibInfo.Button.image.sprite = keySprite;
                }

                ibInfo.Button.interactable = true;
            }
        }

        /// <summary>
        /// Does preparation assignment before launching the coroutine for detecting and assigning keyboard input
        /// </summary>
        /// <param name="inputName">Input name in string form</param>
        public virtual void AssignKeyboardInput(string inputName)
        {
            // Ignored while another assignment is running. Enum.Parse throws if inputName does not
            // match an InputID name, and the match is case-sensitive.
            if (_assigningKey == false)
            {
                // Find the corresponding InputButtonInfo
                TCM_InputDatabase.InputID inputID = (TCM_InputDatabase.InputID)System.Enum.Parse(typeof(TCM_InputDatabase.InputID), inputName);
                InputButtonInfo ibinfo = GetInputButtonInfo(inputID);
                StartCoroutine(AssignKeyboardInputCoroutine(ibinfo));
            }
        }

        /// <summary>
        /// Coroutine to detect and assign keyboard input to the given button
        /// </summary>
        /// <returns>The input coroutine.</returns>
        /// <param name="inputButtonInfo">The assigned input's Button info</param>
        public virtual IEnumerator AssignKeyboardInputCoroutine(InputButtonInfo inputButtonInfo)
        {
            _assigningKey = true;
            SelectionMenu.PauseSelection(true);
            // One frame delay, as for the controller: the key that chose this entry is still going down
            yield return null;
            _waitingForKey = true;
            // Reset after the one-frame wait so that only a key pressed after the prompt appears
            // is taken.
            _pressedKey = KeyCode.None;
            inputButtonInfo.Button.interactable = false;

            string prompt = "Change '" + InputIcons.InputToText(inputButtonInfo.InputID) + "' button now.\n" + "Press any key now or ESC / START to Cancel ";
            if (_dialogueCoroutine != null) { StopCoroutine(_dialogueCoroutine); }
            _dialogueCoroutine = StartCoroutine(AnimateDialogueText(prompt));
            DialogueBox.gameObject.SetActive(true);

            if (_player) { _player.EnablePause(false); }

            // Catch the next appropriate input
            while (_waitingForKey)
            {
                yield return null;
            }

            // Once we have a new Keycode, set it in the InputDatabase
            if (_pressedKey != KeyCode.None)
            {
                _inputManager.InputDatabase.SetKeyboardInput(inputButtonInfo.InputID, _pressedKey);
            }

            DialogueBox.gameObject.SetActive(false);

            // Update the Input UI
            UpdateAllButtons();
            inputButtonInfo.Button.interactable = true;

            // Re-enable the Menu scrolling
            _assigningKey = false;
            yield return new WaitForSecondsRealtime(.2f);       // Small delay until the user lets go of the key pressed
            if (!_assigningKey) { SelectionMenu.PauseSelection(false); }

            if (_player) { _player.EnablePause(true); }
        }

        /// <summary>
        /// Does preparation assignment before launching the coroutine for detecting and assigning controller input
        /// </summary>
        /// <param name="inputName">Input name in string form</param>
        public virtual void AssignControllerInput(string inputName)
        {
            if (_assigningKey == false)
            {
                // Find the corresponding InputButtonInfo
                TCM_InputDatabase.InputID inputID = (TCM_InputDatabase.InputID)System.Enum.Parse(typeof(TCM_InputDatabase.InputID), inputName);
                InputButtonInfo ibinfo = GetInputButtonInfo(inputID);
                StartCoroutine(AssignControllerInputCoroutine(ibinfo));
            }
        }

        /// <summary>
        /// Coroutine to detect and assign controller input to the given button
        /// </summary>
        /// <returns>The input coroutine.</returns>
        /// <param name="inputButtonInfo">The assigned input's Button info</param>
        public virtual IEnumerator AssignControllerInputCoroutine(InputButtonInfo inputButtonInfo)
        {
            _assigningKey = true;
            _pressedKey = KeyCode.None;
            // Both results are cleared so that a key or trigger from an earlier assignment is not
            // applied again.
            _pressedAxis = "";
            SelectionMenu.PauseSelection(true);
            inputButtonInfo.Button.interactable = false;

            string prompt = "Change '" + InputIcons.InputToText(inputButtonInfo.InputID) + "' button now.\n" + "Press any key now or ESC / START to Cancel ";
            if (_dialogueCoroutine != null) { StopCoroutine(_dialogueCoroutine); }
            _dialogueCoroutine = StartCoroutine(AnimateDialogueText(prompt));
            DialogueBox.gameObject.SetActive(true);

            if (_player) { _player.EnablePause(false); }

            // One frame delay as user may be still pressing the button that chose this Assign function from the GUIMenu and return from one level up
            yield return null;
            _waitingForKey = true;

            // Catch the next appropriate input
            while (_waitingForKey)
            {
                yield return null;
            }

            // Once we have either a new Keycode or axis name,  set it in the InputDatabase
            if (_pressedKey != KeyCode.None)
            {
                _inputManager.InputDatabase.SetControllerInput(inputButtonInfo.InputID, _pressedKey);
            }
            else if (!string.IsNullOrEmpty(_pressedAxis))
            {
                _inputManager.InputDatabase.SetAxisInput(inputButtonInfo.InputID, _pressedAxis, 1f);
            }

            DialogueBox.gameObject.SetActive(false);

            // Update the Input UI
            UpdateAllButtons();
            inputButtonInfo.Button.interactable = true;

            // Re-enable the Menu scrolling
            _assigningKey = false;
            yield return new WaitForSecondsRealtime(.2f);       // Small delay until the user lets go of the key pressed
            if (!_assigningKey) { SelectionMenu.PauseSelection(false); }

            if (_player) { _player.EnablePause(true); }
        }

        /// <summary>
        /// Resets the keyboard inputs to default.
        /// </summary>
        public virtual void ResetKeyboardInputs()
        {
            _inputManager.ResetKeyboardInputs();
            UpdateAllButtons();
        }

        /// <summary>
        /// Resets the controller inputs to default.
        /// </summary>
        public virtual void ResetControllerInputs()
        {
            // Controller bindings can be a key or an axis, so both are reset together.
            _inputManager.ResetControllerInputs();
            _inputManager.ResetAxisInputs();
            UpdateAllButtons();
        }

        /// <summary>
        /// A coroutine that animates the dialogue text by one letter at a time
        /// </summary>
        /// <returns>The dialogue text.</returns>
        /// <param name="text">Text.</param>
        protected virtual IEnumerator AnimateDialogueText(string text)
        {
            // A delay of zero or less writes the text at once. The realtime waits keep the
            // animation running even when time is scaled to 0.
            if (DialogueScrollDelay > 0)
            {
                DialogueText.text = "";
                yield return new WaitForSecondsRealtime(DialogueScrollDelay);

                string fullText = text;

                // Each step shows the first i + 1 characters. For example, "Hi!" at a delay of .02
                // shows "H", "Hi" and then "Hi!", which takes about 0.08 seconds including the
                // first wait.
                for (int i = 0; i < fullText.Length; i++)
                {
                    string tempText = fullText;

                    if ((i + 1) < fullText.Length)
                    {
                        tempText = fullText.Remove(i + 1);
                    }

                    DialogueText.text = tempText;
                    yield return new WaitForSecondsRealtime(DialogueScrollDelay);
                }

                DialogueText.text = fullText;
            }
            else
            {
                DialogueText.text = text;
            }
        }

        /// <summary>
        /// Data class to attach to an Input Button on the UI in the Inspector
        /// </summary>
        [System.Serializable]
        public struct InputButtonInfo
        {
            /// <summary>
            /// Since this is a struct, GetInputButtonInfo returns a copy. Button and Text are
            /// references, though, so changes made through them still reach the UI.
            /// </summary>
            public TCM_InputDatabase.InputID InputID;
            public Button Button;
            public Text Text;
        }
    }
}
