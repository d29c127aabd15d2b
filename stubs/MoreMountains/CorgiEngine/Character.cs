// Stand-in for the Corgi Engine character (Character, CharacterStates): not the real Corgi Engine.
// A character has a type, faces left or right (by flipping its scale), keeps its movement and
// condition states and, each frame, runs its abilities.
using System.Linq;
using UnityEngine;
using MoreMountains.Tools;

namespace MoreMountains.CorgiEngine
{
    public class CharacterStates
    {
        public enum CharacterConditions { Normal, ControlledMovement, Frozen, Paused, Dead, Stunned }
        public enum MovementStates { Null, Idle, Walking, Falling, Running, Crouching, Crawling, Dashing, LookingUp, WallClinging, Jetpacking, Diving, Gripping, Dangling, Ladder, Jumping, Pushing, DoubleJumping, WallJumping, LedgeHanging, LedgeClimbing, SwimmingIdle, Gliding, Flying, FollowingPath, LadderClimbing, Rolling }
    }

    public class Character : MonoBehaviour
    {
        public enum CharacterTypes { Player, AI }
        public enum FacingDirections { Left, Right }
        public enum SpawnFacingDirections { Default, Left, Right }

        public CharacterTypes CharacterType = CharacterTypes.AI;
        public string PlayerID = "";
        public FacingDirections InitialFacingDirection = FacingDirections.Right;
        public SpawnFacingDirections DirectionOnSpawn = SpawnFacingDirections.Default;

        public MMStateMachine<CharacterStates.MovementStates> MovementState;
        public MMStateMachine<CharacterStates.CharacterConditions> ConditionState;
        public bool IsFacingRight { get; set; } = true;
        public InputManager LinkedInputManager { get; protected set; }

        protected CharacterAbility[] _abilities = new CharacterAbility[0];
        protected CorgiController _controller;
        protected Health _health;

        protected virtual void Awake() { Initialization(); }

        protected virtual void Initialization()
        {
            MovementState = new MMStateMachine<CharacterStates.MovementStates>(gameObject, false);
            ConditionState = new MMStateMachine<CharacterStates.CharacterConditions>(gameObject, false);
            MovementState.ChangeState(CharacterStates.MovementStates.Idle);
            _controller = GetComponent<CorgiController>();
            _health = GetComponent<Health>();
            IsFacingRight = transform.localScale.x >= 0f;
            if (InitialFacingDirection == FacingDirections.Left && IsFacingRight) Flip();
            if (DirectionOnSpawn != SpawnFacingDirections.Default)
                Face(DirectionOnSpawn == SpawnFacingDirections.Left ? FacingDirections.Left : FacingDirections.Right);
        }

        protected virtual void Start()
        {
            _abilities = GetComponents<CharacterAbility>();
            SetInputManager();
        }

        /// <summary>A player character reads the input manager of its PlayerID.</summary>
        public virtual void SetInputManager()
        {
            if (CharacterType != CharacterTypes.Player) return;
            LinkedInputManager = FindObjectsOfType<InputManager>().FirstOrDefault(m => m.PlayerID == PlayerID);
        }

        protected virtual void Update()
        {
            if (ConditionState.CurrentState == CharacterStates.CharacterConditions.Dead) return;
            foreach (CharacterAbility ability in _abilities) if (ability && ability.enabled) ability.EarlyProcessAbility();
            // This stub runs only the early and main passes. The Corgi Engine also gives each
            // ability a late pass, LateProcessAbility, after these two.
            foreach (CharacterAbility ability in _abilities) if (ability && ability.enabled) ability.ProcessAbility();
            if (_controller != null && MovementState.CurrentState != CharacterStates.MovementStates.Null)
            {
                if (_controller.State.IsGrounded && MovementState.CurrentState == CharacterStates.MovementStates.Falling)
                    MovementState.ChangeState(CharacterStates.MovementStates.Idle);
                else if (_controller.State.IsFalling && MovementState.CurrentState != CharacterStates.MovementStates.Flying
                         && MovementState.CurrentState != CharacterStates.MovementStates.Dashing)
                    MovementState.ChangeState(CharacterStates.MovementStates.Falling);
            }
        }

        public virtual void Flip()
        {
            Vector3 scale = transform.localScale;
            // This stub always negates the whole object's x scale. The Corgi Engine's Flip instead
            // follows the character's model settings, scaling or rotating its CharacterModel when
            // one is set, and also calls Flip on each enabled ability.
            transform.localScale = new Vector3(-scale.x, scale.y, scale.z);
            IsFacingRight = !IsFacingRight;
        }

        public virtual void Face(FacingDirections facingDirection)
        {
            if ((facingDirection == FacingDirections.Right) != IsFacingRight) Flip();
        }

        public virtual void Freeze()
        {
            _controller?.GravityActive(false);
            _controller?.SetForce(Vector2.zero);
            ConditionState.ChangeState(CharacterStates.CharacterConditions.Frozen);
        }

        public virtual void UnFreeze()
        {
            _controller?.GravityActive(true);
            ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
        }

        /// <summary>Brings the character back to life at a point, facing the given way.</summary>
        public virtual void RespawnAt(Transform spawnPoint, FacingDirections facingDirection)
        {
            gameObject.SetActive(true);
            UnFreeze();
            Face(facingDirection);
            transform.position = spawnPoint.position;
            _controller?.SetForce(Vector2.zero);
            _controller?.CollisionsOn();
            if (_health != null)
            {
                _health.ResetHealthToMaxHealth();
                _health.Revive();
            }
        }

        /// <summary>Resets the abilities, as a dead character does.</summary>
        public virtual void Reset()
        {
            foreach (CharacterAbility ability in _abilities) if (ability) ability.ResetAbility();
        }
    }
}
