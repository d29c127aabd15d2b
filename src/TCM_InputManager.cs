/*
 * Turns raw Unity input into per-action button states and a movement vector for one player, using
 * a rebindable binding database instead of only the named buttons of the Unity input manager.
 * Start fills InputDatabase, from a clone of the DefaultInput preset or from
 * TCM_InputDatabase.Default(), before base.Start runs; InitializeButtons then builds one
 * TCM_IMButton per action from those bindings. Each frame, Update sends every TCM button through
 * ProcessButtonState, which merges the button's controller key, keyboard key, axis and alt keys
 * into one state and records which device was used. SetMovement combines the direction buttons
 * with the Horizontal and Vertical axes. The Reset*Inputs methods copy one kind of default binding
 * back into the live database, and RefreshButtons rebuilds the buttons from it.
 */
using MoreMountains.CorgiEngine;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;

namespace SyviNo
{
	public class TCM_InputManager : InputManager
	{
		[Header("Preset Inputs")]
		public TCM_InputPresetObj DefaultInput;

		//Reference to current in-game input settings
		protected TCM_InputDatabase _inputDatabase;
		/// <summary>
		/// The database every TCM button takes its bindings from in InitializeButtons; it stays
		/// null until InitializeInputs runs.
		/// </summary>
		public TCM_InputDatabase InputDatabase { get => _inputDatabase; set => _inputDatabase = value; }

		//IMButton References
		public TCM_IMButton UpButton { get; protected set; }
		/// <summary>
		/// Down, Left, Right and SwitchWeaponPrev are declared here as TCM_IMButton, while the
		/// other action buttons are inherited fields whose type is the base IMButton, which is why
		/// GetIMButton and Update cast those.
		/// </summary>
		public TCM_IMButton DownButton { get; protected set; }
		public TCM_IMButton LeftButton { get; protected set; }
		public TCM_IMButton RightButton { get; protected set; }
		public TCM_IMButton SwitchWeaponPrevButton { get; protected set; }

		//Stores what device triggered the previous input frame
		protected TCM_InputDevice _lastInputDevice;
		/// <summary>
		/// Set by ProcessButtonState to the device behind the latest button input that registered;
		/// a frame with no input leaves the previous value in place.
		/// </summary>
		public TCM_InputDevice LastInputDevice { get => _lastInputDevice; protected set => _lastInputDevice = value; }

		protected override void Start()
		{
			// Must come before base.Start so that InputDatabase is filled before any button is
			// built from it.
			InitializeInputs();

			base.Start();
		}

		protected override void Update()
		{
			if (IsMobile)
			{
				return;
			}

			// While detection is off and the game is not paused, the Pause button is processed
			// explicitly because ProcessButtonState only changes state for Pause when
			// InputDetectionActive is false. Movement, secondary movement and shoot axis are
			// skipped, and GetInputButtons still runs so buttons outside TCM keep updating from
			// the Unity input manager.
			if (!InputDetectionActive && !GameManager.Instance.Paused)
			{
				// The cast assumes PauseButton was built by InitializeButtons as a TCM_IMButton.
				TCM_IMButton r_Pause = (TCM_IMButton)PauseButton;
				if (r_Pause != null)
				{
					ProcessButtonState(r_Pause);
				}
				GetInputButtons();
				return;
			}

			SetMovement();
			SetSecondaryMovement();
			SetShootAxis();
			GetInputButtons();
		}

		#region INITIALIZATION
		protected virtual void InitializeInputs()
		{
			// A null preset falls back to the built-in defaults, so InputDatabase is never left
			// null after this call.
			InputDatabase = DefaultInput != null ? DefaultInput.Inputs.Clone() : TCM_InputDatabase.Default();
		}

		protected override void InitializeButtons()
		{
			// Replaces the whole list, so a call from RefreshButtons discards the previous button
			// objects; earlier references to them no longer receive updates.
			ButtonList = new List<MMInput.IMButton>();

			// Up and Down share the ButtonID "Vertical" and Left and Right share "Horizontal"; for
			// TCM buttons that ID is not used to read input, which comes from the InputDatabase
			// entry passed next.
			ButtonList.Add(UpButton = new TCM_IMButton(PlayerID, "Vertical", InputDatabase.Up, UpButtonDown, UpButtonPressed, UpButtonUp));
			ButtonList.Add(DownButton = new TCM_IMButton(PlayerID, "Vertical", InputDatabase.Down, DownButtonDown, DownButtonPressed, DownButtonUp));
			ButtonList.Add(LeftButton = new TCM_IMButton(PlayerID, "Horizontal", InputDatabase.Left, LeftButtonDown, LeftButtonPressed, LeftButtonUp));
			ButtonList.Add(RightButton = new TCM_IMButton(PlayerID, "Horizontal", InputDatabase.Right, RightButtonDown, RightButtonPressed, RightButtonUp));

			ButtonList.Add(JumpButton = new TCM_IMButton(PlayerID, "Jump", InputDatabase.Jump, JumpButtonDown, JumpButtonPressed, JumpButtonUp));
			ButtonList.Add(SwimButton = new TCM_IMButton(PlayerID, "Swim", InputDatabase.Swim, SwimButtonDown, SwimButtonPressed, SwimButtonUp));
			ButtonList.Add(GlideButton = new TCM_IMButton(PlayerID, "Glide", InputDatabase.Glide, GlideButtonDown, GlideButtonPressed, GlideButtonUp));
			ButtonList.Add(InteractButton = new TCM_IMButton(PlayerID, "Interact", InputDatabase.Interact, InteractButtonDown, InteractButtonPressed, InteractButtonUp));
			ButtonList.Add(JetpackButton = new TCM_IMButton(PlayerID, "Jetpack", InputDatabase.Jetpack, JetpackButtonDown, JetpackButtonPressed, JetpackButtonUp));
			ButtonList.Add(RunButton = new TCM_IMButton(PlayerID, "Run", InputDatabase.Run, RunButtonDown, RunButtonPressed, RunButtonUp));
			ButtonList.Add(DashButton = new TCM_IMButton(PlayerID, "Dash", InputDatabase.Dash, DashButtonDown, DashButtonPressed, DashButtonUp));
			ButtonList.Add(FlyButton = new TCM_IMButton(PlayerID, "Fly", InputDatabase.Fly, FlyButtonDown, FlyButtonPressed, FlyButtonUp));
			ButtonList.Add(ShootButton = new TCM_IMButton(PlayerID, "Shoot", InputDatabase.Shoot, ShootButtonDown, ShootButtonPressed, ShootButtonUp));
			ButtonList.Add(SecondaryShootButton = new TCM_IMButton(PlayerID, "SecondaryShoot", InputDatabase.SecondaryShoot, SecondaryShootButtonDown, SecondaryShootButtonPressed, SecondaryShootButtonUp));
			ButtonList.Add(ReloadButton = new TCM_IMButton(PlayerID, "Reload", InputDatabase.Reload, ReloadButtonDown, ReloadButtonPressed, ReloadButtonUp));
			ButtonList.Add(SwitchWeaponButton = new TCM_IMButton(PlayerID, "SwitchWeapon", InputDatabase.SwitchWeapon, SwitchWeaponButtonDown, SwitchWeaponButtonPressed, SwitchWeaponButtonUp));
			ButtonList.Add(SwitchWeaponPrevButton = new TCM_IMButton(PlayerID, "SwitchWeaponPrev", InputDatabase.SwitchWeaponPrev, SwitchWeaponPrevButtonDown, SwitchWeaponPrevButtonPressed, SwitchWeaponPrevButtonUp));
			ButtonList.Add(PauseButton = new TCM_IMButton(PlayerID, "Pause", InputDatabase.Pause, PauseButtonDown, PauseButtonPressed, PauseButtonUp));
			ButtonList.Add(PushButton = new TCM_IMButton(PlayerID, "Push", InputDatabase.Push, PushButtonDown, PushButtonPressed, PushButtonUp));
			ButtonList.Add(SwitchCharacterButton = new TCM_IMButton(PlayerID, "SwitchCharacter", InputDatabase.SwitchCharacter, SwitchCharacterButtonDown, SwitchCharacterButtonPressed, SwitchCharacterButtonUp));
			ButtonList.Add(TimeControlButton = new TCM_IMButton(PlayerID, "TimeControl", InputDatabase.TimeControl, TimeControlButtonDown, TimeControlButtonPressed, TimeControlButtonUp));
			ButtonList.Add(GrabButton = new TCM_IMButton(PlayerID, "Grab", InputDatabase.Grab, GrabButtonDown, GrabButtonPressed, GrabButtonUp));
			ButtonList.Add(ThrowButton = new TCM_IMButton(PlayerID, "Throw", InputDatabase.Throw, ThrowButtonDown, ThrowButtonPressed, ThrowButtonUp));
			ButtonList.Add(MeleeButton = new TCM_IMButton(PlayerID, "Melee", InputDatabase.Melee, MeleeButtonDown, MeleeButtonPressed, MeleeButtonUp));
		}
		#endregion

		/// <summary>
		/// TCM buttons take their state from their own bindings, while any other IMButton in the
		/// list is read from the Unity input manager by its ButtonID.
		/// </summary>
		protected override void GetInputButtons()
		{
			foreach (MMInput.IMButton button in ButtonList)
			{
				if(!(button is TCM_IMButton tcmButton))
				{
					// The order pressed, down, up lets a release on the same frame be the last
					// trigger applied.
					if (Input.GetButton(button.ButtonID))
					{
						button.TriggerButtonPressed();
					}
					if (Input.GetButtonDown(button.ButtonID))
					{
						button.TriggerButtonDown();
					}
					if (Input.GetButtonUp(button.ButtonID))
					{
						button.TriggerButtonUp();
					}
				}
				else
				{
					ProcessButtonState(tcmButton);
				}
			}
		}

		/// <summary>
		/// Each source is scored 0 for not held or released this frame, 1 for held and 2 for
		/// pressed this frame. The highest score across all sources decides the state change.
		/// </summary>
		protected virtual void ProcessButtonState(TCM_IMButton button)
		{
			//Controller key
			float ControllerKeyValue = 0f;
			// GetKeyUp is checked last so a key released this frame scores 0 even if another check
			// matched.
			if (Input.GetKey(button.Input.ControllerID)) ControllerKeyValue = 1f;
			if (Input.GetKeyDown(button.Input.ControllerID)) ControllerKeyValue = 2f;
			if (Input.GetKeyUp(button.Input.ControllerID)) ControllerKeyValue = 0f;

			//Keyboard key
			float KeyboardKeyValue = 0f;
			if (Input.GetKey(button.Input.KeyboardID)) KeyboardKeyValue = 1f;
			if (Input.GetKeyDown(button.Input.KeyboardID)) KeyboardKeyValue = 2f;
			if (Input.GetKeyUp(button.Input.KeyboardID)) KeyboardKeyValue = 0f;

			//Axis
			float AxisValue = 0f;
			if (!string.IsNullOrEmpty(button.Input.AxisName))
			{
				float value = Input.GetAxis(button.Input.AxisName);
				// An axis only counts past half deflection in the bound direction, for example
				// AxisDirection 1 with a value of 0.7 scores 2, while a value of 0.4 or -0.7
				// scores 0. AxisDirection 0 never scores.
				if (button.Input.AxisDirection > 0 && value > .5f)
				{
					AxisValue = 2f;
				}
				else if (button.Input.AxisDirection < 0 && value < -.5f)
				{
					AxisValue = 2f;
				}
				else
				{
					AxisValue = 0f;
				}

				//A held axis went down on its first frame only
				if (AxisValue == 2f && button.State.CurrentState == MMInput.ButtonStates.ButtonPressed) AxisValue = 1f;
			}

			//Alt Keys
			float AltKeyValue = 0f;
			// Null and empty AltKeys arrays both skip this step; otherwise the best score among
			// all alt keys is kept.
			if (button.Input.AltKeys != null && button.Input.AltKeys.Length > 0)
			{
				foreach (KeyCode AltKey in button.Input.AltKeys)
				{
					float AltKeyIndividualValue = 0f;
					if (Input.GetKey(AltKey)) AltKeyIndividualValue = 1f;
					if (Input.GetKeyDown(AltKey)) AltKeyIndividualValue = 2f;
					if (Input.GetKeyUp(AltKey)) AltKeyIndividualValue = 0f;
					
					if (AltKeyIndividualValue > AltKeyValue) AltKeyValue = AltKeyIndividualValue;
				}
			}

			//Determine Highest Value
			float HighestValue = ControllerKeyValue > KeyboardKeyValue ? ControllerKeyValue : KeyboardKeyValue;
			// Example: keyboard key held (1) while the axis is past its threshold for the first
			// time (2) gives 2, so TriggerButtonDown fires even though the key was already held.
			HighestValue = HighestValue > AxisValue ? HighestValue : AxisValue;
			HighestValue = HighestValue > AltKeyValue ? HighestValue : AltKeyValue;

			//Check for button state
			if (InputDetectionActive || button == PauseButton)
			{
				// Exact float comparison is valid here because every score is one of the literals
				// 0, 1 or 2.
				switch (HighestValue)
				{
					case 0f:
						// The up trigger is sent only if the button is not already Off, so a
						// button that stays idle does not get a release every frame.
						if (button.State.CurrentState != MMInput.ButtonStates.Off) button.TriggerButtonUp();
						break;
					case 1f:
						button.TriggerButtonPressed();
						break;
					case 2f:
						button.TriggerButtonDown();
						break;
				}
			}

			//Store Input Device
			if(KeyboardKeyValue > 0f && KeyboardKeyValue >= ControllerKeyValue)
			{
				_lastInputDevice = TCM_InputDevice.Keyboard;
				return;
			}

			if (ControllerKeyValue > 0f && ControllerKeyValue > KeyboardKeyValue)
			{
				_lastInputDevice = TCM_InputDevice.Controller;
				return;
			}

			// An axis counts as controller input only when it scores above the keyboard key; alt
			// keys never change the recorded device.
			if(AxisValue > 0f && AxisValue > KeyboardKeyValue)
			{
				_lastInputDevice = TCM_InputDevice.Controller;
				return;
			}
		}

		/// <summary>
		/// Forces every button to Off directly, without going through the up callbacks, so nothing
		/// sees a ButtonUp state for buttons that were held.
		/// </summary>
		public virtual void ResetAllButtonStates()
		{
			foreach(MMInput.IMButton button in ButtonList)
			{
				button.State.ChangeState(MMInput.ButtonStates.Off);
			}
		}

		public override void SetMovement()
		{
			if (IsMobile)
			{
				return;
			}

			// Unlike Update, which still reaches this method when detection is active or the game
			// is paused, a direct call here does nothing in the inactive, unpaused case and leaves
			// _primaryMovement unchanged.
			if (!InputDetectionActive && !GameManager.Instance.Paused)
			{
				return;
			}

			Vector3 axisMove = Vector3.zero;
			if (SmoothMovement)
			{
				axisMove.x = Input.GetAxis(_axisHorizontal);
				axisMove.y = Input.GetAxis(_axisVertical);
			}
			else
			{
				axisMove.x = Input.GetAxisRaw(_axisHorizontal);
				axisMove.y = Input.GetAxisRaw(_axisVertical);
			}

			Vector3 buttonMove = Vector3.zero;
			// ButtonDown and ButtonPressed both count as held. Opposite directions cancel, so Up
			// and Down together give 0 on y.
			if (UpButton.State.CurrentState == MMInput.ButtonStates.ButtonDown || UpButton.State.CurrentState == MMInput.ButtonStates.ButtonPressed)
			{
				buttonMove.y += 1;
			}
			if (DownButton.State.CurrentState == MMInput.ButtonStates.ButtonDown || DownButton.State.CurrentState == MMInput.ButtonStates.ButtonPressed)
			{
				buttonMove.y -= 1;
			}
			if (LeftButton.State.CurrentState == MMInput.ButtonStates.ButtonDown || LeftButton.State.CurrentState == MMInput.ButtonStates.ButtonPressed)
			{
				buttonMove.x -= 1;
			}
			if (RightButton.State.CurrentState == MMInput.ButtonStates.ButtonDown || RightButton.State.CurrentState == MMInput.ButtonStates.ButtonPressed)
			{
				buttonMove.x += 1;
			}

			// On each axis the input with the larger magnitude wins, and a tie goes to the
			// buttons. Example: stick x = 0.3 with Right held gives 1, while stick x = -0.8 with
			// no button gives -0.8.
			_primaryMovement.x = Mathf.Abs(axisMove.x) > Mathf.Abs(buttonMove.x) ? axisMove.x : buttonMove.x;
			_primaryMovement.y = Mathf.Abs(axisMove.y) > Mathf.Abs(buttonMove.y) ? axisMove.y : buttonMove.y;
		}

		/// <summary>
		/// Returns null for any InputID without a case here, and also before InitializeButtons has
		/// run, since the fields are then still null.
		/// </summary>
		public virtual TCM_IMButton GetIMButton(TCM_InputDatabase.InputID inputID)
		{
			TCM_IMButton queriedButton = null;

			switch(inputID)
			{
				case TCM_InputDatabase.InputID.Up:
					queriedButton = UpButton;
					break;
				case TCM_InputDatabase.InputID.Down:
					queriedButton = DownButton;
					break;
				case TCM_InputDatabase.InputID.Left:
					queriedButton = LeftButton;
					break;
				case TCM_InputDatabase.InputID.Right:
					queriedButton = RightButton;
					break;
				case TCM_InputDatabase.InputID.Jump:
					queriedButton = (TCM_IMButton)JumpButton;
					break;
				case TCM_InputDatabase.InputID.Swim:
					queriedButton = (TCM_IMButton)SwimButton;
					break;
				case TCM_InputDatabase.InputID.Glide:
					queriedButton = (TCM_IMButton)GlideButton;
					break;
				case TCM_InputDatabase.InputID.Interact:
					queriedButton = (TCM_IMButton)InteractButton;
					break;
				case TCM_InputDatabase.InputID.Jetpack:
					queriedButton = (TCM_IMButton)JetpackButton;
					break;
				case TCM_InputDatabase.InputID.Run:
					queriedButton = (TCM_IMButton)RunButton;
					break;
				case TCM_InputDatabase.InputID.Dash:
					queriedButton = (TCM_IMButton)DashButton;
					break;
				case TCM_InputDatabase.InputID.Fly:
					queriedButton = (TCM_IMButton)FlyButton;
					break;
				case TCM_InputDatabase.InputID.Shoot:
					queriedButton = (TCM_IMButton)ShootButton;
					break;
				case TCM_InputDatabase.InputID.Secondary_Shoot:
					queriedButton = (TCM_IMButton)SecondaryShootButton;
					break;
				case TCM_InputDatabase.InputID.Reload:
					queriedButton = (TCM_IMButton)ReloadButton;
					break;
				case TCM_InputDatabase.InputID.Switch_Weapon:
					queriedButton = (TCM_IMButton)SwitchWeaponButton;
					break;
				case TCM_InputDatabase.InputID.Pause:
					queriedButton = (TCM_IMButton)PauseButton;
					break;
				case TCM_InputDatabase.InputID.Push:
					queriedButton = (TCM_IMButton)PushButton;
					break;
				case TCM_InputDatabase.InputID.Switch_Character:
					queriedButton = (TCM_IMButton)SwitchCharacterButton;
					break;
				case TCM_InputDatabase.InputID.Time_Control:
					queriedButton = (TCM_IMButton)TimeControlButton;
					break;
				case TCM_InputDatabase.InputID.Grab:
					queriedButton = (TCM_IMButton)GrabButton;
					break;
				case TCM_InputDatabase.InputID.Throw:
					queriedButton = (TCM_IMButton)ThrowButton;
					break;
				case TCM_InputDatabase.InputID.Melee:
					queriedButton = (TCM_IMButton)MeleeButton;
					break;
			}

			return queriedButton;
		}

		/// <summary>
		/// Inspector button that runs ResetKeyboardInputs from the editor; the bool only serves to
		/// draw it.
		/// </summary>
		[MMInspectorButton("ResetKeyboardInputs")]
		public bool ResetKeyboardInputsBtn;
		/// <summary>
		/// A fresh default database is built each call and only the keyboard key of each action is
		/// copied into the live database; controller, axis and alt bindings are left as they are.
		/// It loops over every InputID value, so the defaults must return data for each of them.
		/// </summary>
		public virtual void ResetKeyboardInputs()
		{
			TCM_InputDatabase database = DefaultInput ? DefaultInput.Inputs.Clone() : TCM_InputDatabase.Default();

			foreach(TCM_InputDatabase.InputID id in System.Enum.GetValues(typeof(TCM_InputDatabase.InputID)))
			{
				KeyCode defaultKey = database.GetInputData(id).KeyboardID;
				_inputDatabase.SetKeyboardInput(id, defaultKey, false);
			}
		}

		[MMInspectorButton("ResetControllerInputs")]
		public bool ResetControllerInputsBtn;
		public virtual void ResetControllerInputs()
		{
			TCM_InputDatabase database = DefaultInput ? DefaultInput.Inputs.Clone() : TCM_InputDatabase.Default();

			foreach (TCM_InputDatabase.InputID id in System.Enum.GetValues(typeof(TCM_InputDatabase.InputID)))
			{
				KeyCode defaultKey = database.GetInputData(id).ControllerID;
				// Same pattern as the keyboard reset, copying only the controller key.
				_inputDatabase.SetControllerInput(id, defaultKey, false);
			}
		}

		[MMInspectorButton("ResetAxisInputs")]
		public bool ResetAxisInputsBtn;
		public virtual void ResetAxisInputs()
		{
			TCM_InputDatabase database = DefaultInput ? DefaultInput.Inputs.Clone() : TCM_InputDatabase.Default();

			foreach (TCM_InputDatabase.InputID id in System.Enum.GetValues(typeof(TCM_InputDatabase.InputID)))
			{
				TCM_InputData defaultInputData = database.GetInputData(id);
				string axis = defaultInputData.AxisName;
				float direction = defaultInputData.AxisDirection;
				// Axis name and direction are reset together so a default axis is never paired
				// with the current direction.
				_inputDatabase.SetAxisInput(id, axis, direction, false);
			}
		}

		[MMInspectorButton("ResetAltInputs")]
		public bool ResetAltInputsBtn;
		public virtual void ResetAltInputs()
		{
			TCM_InputDatabase database = DefaultInput ? DefaultInput.Inputs.Clone() : TCM_InputDatabase.Default();

			foreach (TCM_InputDatabase.InputID id in System.Enum.GetValues(typeof(TCM_InputDatabase.InputID)))
			{
				KeyCode[] defaultAltKeyData = database.GetInputData(id).AltKeys;
				// Copies the default alt key array for each action as returned by the default
				// database.
				_inputDatabase.SetAltKeysInput(id, defaultAltKeyData);
			}
		}

		/// <summary>
		/// Needed to rebuild the buttons with the current InputDatabase entries, for example after
		/// one of the reset methods has changed the bindings.
		/// </summary>
		public virtual void RefreshButtons()
		{
			InitializeButtons();
		}

		//Input Methods
		public virtual void UpButtonDown()
		{
			UpButton.State.ChangeState(MMInput.ButtonStates.ButtonDown);
		}

		public virtual void UpButtonPressed()
		{
			UpButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed);
		}

		public virtual void UpButtonUp()
		{
			UpButton.State.ChangeState(MMInput.ButtonStates.ButtonUp);
		}

		public virtual void DownButtonDown()
		{
			DownButton.State.ChangeState(MMInput.ButtonStates.ButtonDown);
		}

		public virtual void DownButtonPressed()
		{
			DownButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed);
		}

		public virtual void DownButtonUp()
		{
			DownButton.State.ChangeState(MMInput.ButtonStates.ButtonUp);
		}

		public virtual void LeftButtonDown()
		{
			LeftButton.State.ChangeState(MMInput.ButtonStates.ButtonDown);
		}

		public virtual void LeftButtonPressed()
		{
			LeftButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed);
		}

		public virtual void LeftButtonUp()
		{
			LeftButton.State.ChangeState(MMInput.ButtonStates.ButtonUp);
		}

		public virtual void RightButtonDown()
		{
			RightButton.State.ChangeState(MMInput.ButtonStates.ButtonDown);
		}

		public virtual void RightButtonPressed()
		{
			RightButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed);
		}

		public virtual void RightButtonUp()
		{
			RightButton.State.ChangeState(MMInput.ButtonStates.ButtonUp);
		}

		/// <summary>
		/// SwitchWeaponPrev has no case in GetIMButton, so this property is the only way to reach
		/// that button.
		/// </summary>
		public virtual void SwitchWeaponPrevButtonDown()
		{
			SwitchWeaponPrevButton.State.ChangeState(MMInput.ButtonStates.ButtonDown);
		}

		public virtual void SwitchWeaponPrevButtonPressed()
		{
			SwitchWeaponPrevButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed);
		}

		public virtual void SwitchWeaponPrevButtonUp()
		{
			SwitchWeaponPrevButton.State.ChangeState(MMInput.ButtonStates.ButtonUp);
		}
	}
}
