// Stand-in for the Corgi Engine's InputManager: not the real Corgi Engine. Each frame, before the
// other scripts, it reads the movement axes and the buttons from Input; after the frame a button that
// went down is held, and one that went up is off.
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// Start builds one IMButton per action for PlayerID and derives the axis names from PlayerID
    /// plus a suffix: "Player1" gives the axis "Player1_Horizontal" and the button input
    /// "Player1_Jump". Update then fills the primary and secondary movement and ShootAxis, and
    /// triggers each button from its input name. LateUpdate advances the button states after the
    /// other scripts have read them. Each button callback only changes its own button's state, so
    /// the button properties must exist before any callback runs.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public class InputManager : MMSingleton<InputManager>
    {
        public bool InputDetectionActive = true;
        public string PlayerID = "Player1";
        public bool SmoothMovement = true;
        public List<MMInput.IMButton> ButtonList;
        public bool IsMobile { get; protected set; }

        public MMInput.IMButton JumpButton { get; protected set; }
        public MMInput.IMButton SwimButton { get; protected set; }
        public MMInput.IMButton GlideButton { get; protected set; }
        public MMInput.IMButton InteractButton { get; protected set; }
        public MMInput.IMButton JetpackButton { get; protected set; }
        public MMInput.IMButton RunButton { get; protected set; }
        public MMInput.IMButton DashButton { get; protected set; }
        public MMInput.IMButton FlyButton { get; protected set; }
        public MMInput.IMButton ShootButton { get; protected set; }
        public MMInput.IMButton SecondaryShootButton { get; protected set; }
        public MMInput.IMButton ReloadButton { get; protected set; }
        public MMInput.IMButton SwitchWeaponButton { get; protected set; }
        public MMInput.IMButton PauseButton { get; protected set; }
        public MMInput.IMButton PushButton { get; protected set; }
        public MMInput.IMButton SwitchCharacterButton { get; protected set; }
        public MMInput.IMButton TimeControlButton { get; protected set; }
        public MMInput.IMButton GrabButton { get; protected set; }
        public MMInput.IMButton ThrowButton { get; protected set; }
        public MMInput.IMButton MeleeButton { get; protected set; }

        public Vector2 PrimaryMovement { get { return _primaryMovement; } }
        public float ShootAxis { get; protected set; }

        protected Vector2 _primaryMovement = Vector2.zero;
        protected Vector2 _secondaryMovement = Vector2.zero;
        protected string _axisHorizontal, _axisVertical, _axisSecondaryHorizontal, _axisSecondaryVertical, _axisShoot;

        protected virtual void Start()
        {
            InitializeButtons();
            InitializeAxis();
        }

        protected virtual void InitializeButtons()
        {
            ButtonList = new List<MMInput.IMButton>();
            ButtonList.Add(JumpButton = new MMInput.IMButton(PlayerID, "Jump", JumpButtonDown, JumpButtonPressed, JumpButtonUp));
            ButtonList.Add(SwimButton = new MMInput.IMButton(PlayerID, "Swim", SwimButtonDown, SwimButtonPressed, SwimButtonUp));
            ButtonList.Add(GlideButton = new MMInput.IMButton(PlayerID, "Glide", GlideButtonDown, GlideButtonPressed, GlideButtonUp));
            ButtonList.Add(InteractButton = new MMInput.IMButton(PlayerID, "Interact", InteractButtonDown, InteractButtonPressed, InteractButtonUp));
            ButtonList.Add(JetpackButton = new MMInput.IMButton(PlayerID, "Jetpack", JetpackButtonDown, JetpackButtonPressed, JetpackButtonUp));
            ButtonList.Add(RunButton = new MMInput.IMButton(PlayerID, "Run", RunButtonDown, RunButtonPressed, RunButtonUp));
            ButtonList.Add(DashButton = new MMInput.IMButton(PlayerID, "Dash", DashButtonDown, DashButtonPressed, DashButtonUp));
            ButtonList.Add(FlyButton = new MMInput.IMButton(PlayerID, "Fly", FlyButtonDown, FlyButtonPressed, FlyButtonUp));
            ButtonList.Add(ShootButton = new MMInput.IMButton(PlayerID, "Shoot", ShootButtonDown, ShootButtonPressed, ShootButtonUp));
            ButtonList.Add(SecondaryShootButton = new MMInput.IMButton(PlayerID, "SecondaryShoot", SecondaryShootButtonDown, SecondaryShootButtonPressed, SecondaryShootButtonUp));
            ButtonList.Add(ReloadButton = new MMInput.IMButton(PlayerID, "Reload", ReloadButtonDown, ReloadButtonPressed, ReloadButtonUp));
            ButtonList.Add(SwitchWeaponButton = new MMInput.IMButton(PlayerID, "SwitchWeapon", SwitchWeaponButtonDown, SwitchWeaponButtonPressed, SwitchWeaponButtonUp));
            ButtonList.Add(PauseButton = new MMInput.IMButton(PlayerID, "Pause", PauseButtonDown, PauseButtonPressed, PauseButtonUp));
            ButtonList.Add(PushButton = new MMInput.IMButton(PlayerID, "Push", PushButtonDown, PushButtonPressed, PushButtonUp));
            ButtonList.Add(SwitchCharacterButton = new MMInput.IMButton(PlayerID, "SwitchCharacter", SwitchCharacterButtonDown, SwitchCharacterButtonPressed, SwitchCharacterButtonUp));
            ButtonList.Add(TimeControlButton = new MMInput.IMButton(PlayerID, "TimeControl", TimeControlButtonDown, TimeControlButtonPressed, TimeControlButtonUp));
            ButtonList.Add(GrabButton = new MMInput.IMButton(PlayerID, "Grab", GrabButtonDown, GrabButtonPressed, GrabButtonUp));
            ButtonList.Add(ThrowButton = new MMInput.IMButton(PlayerID, "Throw", ThrowButtonDown, ThrowButtonPressed, ThrowButtonUp));
            ButtonList.Add(MeleeButton = new MMInput.IMButton(PlayerID, "Melee", MeleeButtonDown, MeleeButtonPressed, MeleeButtonUp));
        }

        protected virtual void InitializeAxis()
        {
            _axisHorizontal = PlayerID + "_Horizontal";
            _axisVertical = PlayerID + "_Vertical";
            _axisSecondaryHorizontal = PlayerID + "_SecondaryHorizontal";
            _axisSecondaryVertical = PlayerID + "_SecondaryVertical";
            _axisShoot = PlayerID + "_ShootAxis";
        }

        protected virtual void Update()
        {
            // IsMobile is never assigned in this stub, so it stays false and only
            // InputDetectionActive stops the reading; Corgi's InputManager sets IsMobile from its
            // mobile and platform detection.
            if (IsMobile || !InputDetectionActive) return;
            SetMovement();
            SetSecondaryMovement();
            SetShootAxis();
            GetInputButtons();
        }

        protected virtual void LateUpdate() { ProcessButtonStates(); }

        protected virtual void GetInputButtons()
        {
            foreach (MMInput.IMButton button in ButtonList)
            {
                string name = PlayerID + "_" + button.ButtonID;
                if (Input.GetButton(name)) button.TriggerButtonPressed();
                if (Input.GetButtonDown(name)) button.TriggerButtonDown();
                if (Input.GetButtonUp(name)) button.TriggerButtonUp();
            }
        }

        /// <summary>A button that went down this frame is held from the next; one that went up is off.</summary>
        public virtual void ProcessButtonStates()
        {
            if (ButtonList == null) return;
            foreach (MMInput.IMButton button in ButtonList)
            {
                if (button.State.CurrentState == MMInput.ButtonStates.ButtonDown) button.State.ChangeState(MMInput.ButtonStates.ButtonPressed);
                else if (button.State.CurrentState == MMInput.ButtonStates.ButtonUp) button.State.ChangeState(MMInput.ButtonStates.Off);
            }
        }

        public virtual void SetMovement()
        {
            // SmoothMovement is ignored here: the smoothed Input.GetAxis is always used, whereas
            // Corgi's InputManager reads Input.GetAxisRaw when SmoothMovement is off.
            _primaryMovement = new Vector2(Input.GetAxis(_axisHorizontal), Input.GetAxis(_axisVertical));
        }

        public virtual void SetSecondaryMovement()
        {
            _secondaryMovement = new Vector2(Input.GetAxis(_axisSecondaryHorizontal), Input.GetAxis(_axisSecondaryVertical));
        }

        public virtual void SetShootAxis() { ShootAxis = Input.GetAxis(_axisShoot); }

        public virtual void JumpButtonDown() { JumpButton.State.ChangeState(MMInput.ButtonStates.ButtonDown); }
        public virtual void JumpButtonPressed() { JumpButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed); }
        public virtual void JumpButtonUp() { JumpButton.State.ChangeState(MMInput.ButtonStates.ButtonUp); }
        public virtual void SwimButtonDown() { SwimButton.State.ChangeState(MMInput.ButtonStates.ButtonDown); }
        public virtual void SwimButtonPressed() { SwimButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed); }
        public virtual void SwimButtonUp() { SwimButton.State.ChangeState(MMInput.ButtonStates.ButtonUp); }
        public virtual void GlideButtonDown() { GlideButton.State.ChangeState(MMInput.ButtonStates.ButtonDown); }
        public virtual void GlideButtonPressed() { GlideButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed); }
        public virtual void GlideButtonUp() { GlideButton.State.ChangeState(MMInput.ButtonStates.ButtonUp); }
        public virtual void InteractButtonDown() { InteractButton.State.ChangeState(MMInput.ButtonStates.ButtonDown); }
        public virtual void InteractButtonPressed() { InteractButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed); }
        public virtual void InteractButtonUp() { InteractButton.State.ChangeState(MMInput.ButtonStates.ButtonUp); }
        public virtual void JetpackButtonDown() { JetpackButton.State.ChangeState(MMInput.ButtonStates.ButtonDown); }
        public virtual void JetpackButtonPressed() { JetpackButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed); }
        public virtual void JetpackButtonUp() { JetpackButton.State.ChangeState(MMInput.ButtonStates.ButtonUp); }
        public virtual void RunButtonDown() { RunButton.State.ChangeState(MMInput.ButtonStates.ButtonDown); }
        public virtual void RunButtonPressed() { RunButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed); }
        public virtual void RunButtonUp() { RunButton.State.ChangeState(MMInput.ButtonStates.ButtonUp); }
        public virtual void DashButtonDown() { DashButton.State.ChangeState(MMInput.ButtonStates.ButtonDown); }
        public virtual void DashButtonPressed() { DashButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed); }
        public virtual void DashButtonUp() { DashButton.State.ChangeState(MMInput.ButtonStates.ButtonUp); }
        public virtual void FlyButtonDown() { FlyButton.State.ChangeState(MMInput.ButtonStates.ButtonDown); }
        public virtual void FlyButtonPressed() { FlyButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed); }
        public virtual void FlyButtonUp() { FlyButton.State.ChangeState(MMInput.ButtonStates.ButtonUp); }
        public virtual void ShootButtonDown() { ShootButton.State.ChangeState(MMInput.ButtonStates.ButtonDown); }
        public virtual void ShootButtonPressed() { ShootButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed); }
        public virtual void ShootButtonUp() { ShootButton.State.ChangeState(MMInput.ButtonStates.ButtonUp); }
        public virtual void SecondaryShootButtonDown() { SecondaryShootButton.State.ChangeState(MMInput.ButtonStates.ButtonDown); }
        public virtual void SecondaryShootButtonPressed() { SecondaryShootButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed); }
        public virtual void SecondaryShootButtonUp() { SecondaryShootButton.State.ChangeState(MMInput.ButtonStates.ButtonUp); }
        public virtual void ReloadButtonDown() { ReloadButton.State.ChangeState(MMInput.ButtonStates.ButtonDown); }
        public virtual void ReloadButtonPressed() { ReloadButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed); }
        public virtual void ReloadButtonUp() { ReloadButton.State.ChangeState(MMInput.ButtonStates.ButtonUp); }
        public virtual void SwitchWeaponButtonDown() { SwitchWeaponButton.State.ChangeState(MMInput.ButtonStates.ButtonDown); }
        public virtual void SwitchWeaponButtonPressed() { SwitchWeaponButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed); }
        public virtual void SwitchWeaponButtonUp() { SwitchWeaponButton.State.ChangeState(MMInput.ButtonStates.ButtonUp); }
        public virtual void PauseButtonDown() { PauseButton.State.ChangeState(MMInput.ButtonStates.ButtonDown); }
        public virtual void PauseButtonPressed() { PauseButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed); }
        public virtual void PauseButtonUp() { PauseButton.State.ChangeState(MMInput.ButtonStates.ButtonUp); }
        public virtual void PushButtonDown() { PushButton.State.ChangeState(MMInput.ButtonStates.ButtonDown); }
        public virtual void PushButtonPressed() { PushButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed); }
        public virtual void PushButtonUp() { PushButton.State.ChangeState(MMInput.ButtonStates.ButtonUp); }
        public virtual void SwitchCharacterButtonDown() { SwitchCharacterButton.State.ChangeState(MMInput.ButtonStates.ButtonDown); }
        public virtual void SwitchCharacterButtonPressed() { SwitchCharacterButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed); }
        public virtual void SwitchCharacterButtonUp() { SwitchCharacterButton.State.ChangeState(MMInput.ButtonStates.ButtonUp); }
        public virtual void TimeControlButtonDown() { TimeControlButton.State.ChangeState(MMInput.ButtonStates.ButtonDown); }
        public virtual void TimeControlButtonPressed() { TimeControlButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed); }
        public virtual void TimeControlButtonUp() { TimeControlButton.State.ChangeState(MMInput.ButtonStates.ButtonUp); }
        public virtual void GrabButtonDown() { GrabButton.State.ChangeState(MMInput.ButtonStates.ButtonDown); }
        public virtual void GrabButtonPressed() { GrabButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed); }
        public virtual void GrabButtonUp() { GrabButton.State.ChangeState(MMInput.ButtonStates.ButtonUp); }
        public virtual void ThrowButtonDown() { ThrowButton.State.ChangeState(MMInput.ButtonStates.ButtonDown); }
        public virtual void ThrowButtonPressed() { ThrowButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed); }
        public virtual void ThrowButtonUp() { ThrowButton.State.ChangeState(MMInput.ButtonStates.ButtonUp); }
        public virtual void MeleeButtonDown() { MeleeButton.State.ChangeState(MMInput.ButtonStates.ButtonDown); }
        public virtual void MeleeButtonPressed() { MeleeButton.State.ChangeState(MMInput.ButtonStates.ButtonPressed); }
        public virtual void MeleeButtonUp() { MeleeButton.State.ChangeState(MMInput.ButtonStates.ButtonUp); }
    }
}
