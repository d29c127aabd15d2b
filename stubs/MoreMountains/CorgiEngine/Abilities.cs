// Stand-in for the Corgi Engine character abilities (CharacterAbility, CharacterHorizontalMovement,
// CharacterJump, CharacterDash, CharacterFly, CharacterHandleWeapon, CharacterPause,
// CharacterInventory, CharacterButtonActivation): not the real Corgi Engine. Each frame the
// Character runs its enabled abilities: a player's ability first reads its input manager's buttons,
// then each ability acts on the CorgiController, and only while it is permitted.
using System.Collections;
using UnityEngine;
using MoreMountains.Tools;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// Runs a character's abilities without sound or animation: Corgi's CharacterAbility can play
    /// start and stop sounds and updates its animator parameters each frame through the Character,
    /// while nothing here plays a sound or sets a parameter on the Animator it fetches.
    /// </summary>
    public class CharacterAbility : MonoBehaviour
    {
        public bool AbilityPermitted = true;

        protected Character _character;
        protected CorgiController _controller;
        protected Health _health;
        protected Animator _animator;
        protected bool _abilityInitialized;

        protected InputManager _inputManager { get { return _character != null ? _character.LinkedInputManager : null; } }
        protected MMStateMachine<CharacterStates.MovementStates> _movement { get { return _character != null ? _character.MovementState : null; } }
        protected MMStateMachine<CharacterStates.CharacterConditions> _condition { get { return _character != null ? _character.ConditionState : null; } }

        protected virtual void Start() { Initialization(); }

        protected virtual void Initialization()
        {
            _character = GetComponent<Character>();
            _controller = GetComponent<CorgiController>();
            _health = GetComponent<Health>();
            _animator = GetComponent<Animator>();
            _abilityInitialized = true;
        }

        /// <summary>Whether the character can act: initialized, permitted and in its normal condition.</summary>
        protected virtual bool CanAct
        {
            get { return _abilityInitialized && AbilityPermitted && _character != null && _condition.CurrentState == CharacterStates.CharacterConditions.Normal; }
        }

        public virtual void EarlyProcessAbility()
        {
            if (_inputManager != null && _inputManager.InputDetectionActive && CanAct) HandleInput();
        }

        protected virtual void HandleInput() { }
        public virtual void ProcessAbility() { }
        public virtual void PermitAbility(bool abilityPermitted) { AbilityPermitted = abilityPermitted; }
        public virtual void ResetAbility() { }
    }

    public class CharacterHorizontalMovement : CharacterAbility
    {
        public float MovementSpeed = 6f;
        public bool ReadInput = true;
        public bool MovementForbidden { get; set; }
        public float MovementSpeedMultiplier { get; set; } = 1f;

        protected float _horizontalMovement;
        protected bool _flipTowardsMovement = true;

        protected override void HandleInput()
        {
            if (ReadInput) SetHorizontalMove(_inputManager.PrimaryMovement.x);
        }

        public virtual void SetHorizontalMove(float value) { SetHorizontalMove(value, true); }

        /// <summary>Sets the movement; with overrideFlip the character turns toward where it goes.</summary>
        public virtual void SetHorizontalMove(float value, bool overrideFlip)
        {
            _horizontalMovement = value;
            _flipTowardsMovement = overrideFlip;
        }

        public virtual void ResetInput() { _horizontalMovement = 0f; }
        public virtual void ResetHorizontalSpeed() { _controller?.SetHorizontalForce(0f); }

        public override void ProcessAbility()
        {
            if (!CanAct || _controller == null) return;
            if (MovementForbidden) { _controller.SetHorizontalForce(0f); return; }
            if (_flipTowardsMovement && Mathf.Abs(_horizontalMovement) > 0.1f)
                _character.Face(_horizontalMovement > 0f ? Character.FacingDirections.Right : Character.FacingDirections.Left);
            float acceleration = _controller.State.IsGrounded ? _controller.Parameters.SpeedAccelerationOnGround : _controller.Parameters.SpeedAccelerationInAir;
            _controller.SetHorizontalForce(Mathf.Lerp(_controller.Speed.x, _horizontalMovement * MovementSpeed * MovementSpeedMultiplier, acceleration * Time.deltaTime));
            if (_controller.State.IsGrounded && (_movement.CurrentState == CharacterStates.MovementStates.Idle || _movement.CurrentState == CharacterStates.MovementStates.Walking))
                _movement.ChangeState(Mathf.Abs(_horizontalMovement) > 0.1f ? CharacterStates.MovementStates.Walking : CharacterStates.MovementStates.Idle);
        }

        public override void ResetAbility() { ResetInput(); }
    }

    public class CharacterJump : CharacterAbility
    {
        public float JumpHeight = 3f;
        public int NumberOfJumps = 1;
        /// releasing the jump after this time in the air halves the rise
        public float JumpMinimumAirTime = 0.1f;

        protected int _jumpsLeft;
        protected float _jumpStartTime;
        protected bool _jumpStopped = true;

        protected override void HandleInput()
        {
            if (_inputManager.JumpButton.State.CurrentState == MMInput.ButtonStates.ButtonDown) JumpStart();
            if (_inputManager.JumpButton.State.CurrentState == MMInput.ButtonStates.ButtonUp) JumpStop();
        }

        public override void ProcessAbility()
        {
            if (_controller != null && _controller.State.IsGrounded && _controller.Speed.y <= 0f) _jumpsLeft = NumberOfJumps;
        }

        /// <summary>Jumps to JumpHeight when grounded or with jumps left.</summary>
        public virtual void JumpStart()
        {
            if (!CanAct || _controller == null) return;
            if (_controller.State.IsGrounded) _jumpsLeft = NumberOfJumps;
            if (_jumpsLeft <= 0) return;
            _jumpsLeft--;
            _jumpStartTime = Time.time;
            _jumpStopped = false;
            _controller.SetVerticalForce(Mathf.Sqrt(2f * JumpHeight * Mathf.Abs(_controller.Parameters.Gravity)));
            _movement.ChangeState(CharacterStates.MovementStates.Jumping);
        }

        /// <summary>Releasing the jump once the minimum air time has passed halves the rise.</summary>
        public virtual void JumpStop()
        {
            if (_jumpStopped) return;
            _jumpStopped = true;
            if (_controller != null && _controller.Speed.y > 0f && Time.time - _jumpStartTime >= JumpMinimumAirTime)
                _controller.SetVerticalForce(_controller.Speed.y / 2f);
        }
    }

    public class CharacterDash : CharacterAbility
    {
        public float DashDistance = 3f;
        public float DashForce = 40f;

        protected Coroutine _dashCoroutine;

        protected override void HandleInput()
        {
            if (_inputManager.DashButton.State.CurrentState == MMInput.ButtonStates.ButtonDown) InitiateDash();
        }

        /// <summary>Dashes DashDistance forward at DashForce, without gravity.</summary>
        public virtual void InitiateDash()
        {
            // Corgi's CharacterDash waits out a cooldown between dashes; here a new dash can start
            // as soon as the state has left Dashing.
            if (!CanAct || _controller == null || _movement.CurrentState == CharacterStates.MovementStates.Dashing) return;
            _movement.ChangeState(CharacterStates.MovementStates.Dashing);
            _dashCoroutine = StartCoroutine(Dash());
        }

        protected virtual IEnumerator Dash()
        {
            _controller.GravityActive(false);
            float direction = _character.IsFacingRight ? 1f : -1f;
            float until = Time.time + DashDistance / DashForce;
            while (Time.time < until)
            {
                _controller.SetForce(new Vector2(direction * DashForce, 0f));
                yield return null;
            }
            StopDash();
        }

        public virtual void StopDash()
        {
            if (_dashCoroutine != null) StopCoroutine(_dashCoroutine);
            _dashCoroutine = null;
            _controller?.GravityActive(true);
            _controller?.SetForce(Vector2.zero);
            if (_movement.CurrentState == CharacterStates.MovementStates.Dashing) _movement.ChangeState(CharacterStates.MovementStates.Idle);
        }
    }

    public class CharacterFly : CharacterAbility
    {
        public float FlySpeed = 5f;
        public bool AlwaysFlying;

        protected bool _flying, _alwaysFlyingBefore;
        protected float _horizontalMove, _verticalMove;
        protected bool _flipTowardsMovement = true;

        protected override void Initialization()
        {
            base.Initialization();
            if (AlwaysFlying) StartFlight();
        }

        public virtual void StartFlight()
        {
            if (!_abilityInitialized) Initialization();
            _flying = true;
            _controller?.GravityActive(false);
            _movement?.ChangeState(CharacterStates.MovementStates.Flying);
        }

        public virtual void StopFlight()
        {
            _flying = false;
            _controller?.GravityActive(true);
            _movement?.ChangeState(CharacterStates.MovementStates.Idle);
        }

        public virtual void SetHorizontalMove(float value, bool overrideFlip = false)
        {
            _horizontalMove = value;
            _flipTowardsMovement = overrideFlip;
        }

        public virtual void SetVerticalMove(float value) { _verticalMove = value; }

        public override void ProcessAbility()
        {
            if (!_flying && AlwaysFlying && _abilityInitialized) StartFlight();
            // turning AlwaysFlying off lands the character: its flight stops and gravity comes back
            if (_flying && _alwaysFlyingBefore && !AlwaysFlying) StopFlight();
            _alwaysFlyingBefore = AlwaysFlying;
            if (!_flying || !CanAct || _controller == null) return;
            if (_flipTowardsMovement && Mathf.Abs(_horizontalMove) > 0.1f)
                _character.Face(_horizontalMove > 0f ? Character.FacingDirections.Right : Character.FacingDirections.Left);
            _controller.SetForce(new Vector2(_horizontalMove, _verticalMove) * FlySpeed);
        }
    }

    /// <summary>The pause button of a player toggles the game's pause.</summary>
    public class CharacterPause : CharacterAbility
    {
        /// <summary>As in Corgi, pause reads its button even while the input manager's detection is off.</summary>
        public override void EarlyProcessAbility()
        {
            if (_inputManager != null && CanAct) HandleInput();
        }

        protected override void HandleInput()
        {
            if (_inputManager.PauseButton.State.CurrentState == MMInput.ButtonStates.ButtonDown)
                CorgiEngineEvent.Trigger(CorgiEngineEventTypes.TogglePause);
        }
    }

    /// <summary>Lets a player activate the ButtonActivated zone it stands in with the interact button.</summary>
    public class CharacterButtonActivation : CharacterAbility
    {
        public ButtonActivated ButtonActivatedZone { get; set; }
        public bool InButtonActivatedZone { get; set; }

        /// <summary>As in Corgi, the button also works while the character is frozen (a dialogue freezes it).</summary>
        protected override bool CanAct
        {
            get { return base.CanAct || (_abilityInitialized && AbilityPermitted && _character != null && _condition.CurrentState == CharacterStates.CharacterConditions.Frozen); }
        }

        protected override void HandleInput()
        {
            if (InButtonActivatedZone && ButtonActivatedZone != null
                && _inputManager.InteractButton.State.CurrentState == MMInput.ButtonStates.ButtonDown)
                ButtonActivatedZone.TriggerButtonAction();
        }
    }
}
