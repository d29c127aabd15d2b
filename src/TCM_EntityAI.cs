/*
 * Gives an AI-driven Corgi Engine character a layer of reusable actions and sensing queries. Awake
 * and OnEnable queue Initialization one frame later, which caches the sibling components, reads
 * the first player from LevelManager and sets _isInit; most helpers dereference those cached
 * fields, so they must not run before that frame. Appear and Disappear slide the object along a
 * straight line in coroutines, with physics, controller and abilities switched off during travel,
 * and flip _isAppeared only when the trip ends. The remaining members wrap movement, facing,
 * attacks, dash, weapons, health and energy, and use raycasts, box casts and overlap circles to
 * find ground, walls, holes and targets.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SyviNo
{
    /// <summary>
    /// Base component for enemy or NPC logic. The helpers are virtual, and BehaviorRoutine is the
    /// per-frame loop that subclasses replace with their own decisions.
    /// </summary>
    public class TCM_EntityAI : MonoBehaviour
    {
        /// <summary>
        /// RAYCAST is an alias of RAY with the same underlying value, so comparisons against RAY
        /// also match RAYCAST. WIDE_RAY makes DetectTargetLine use a box cast instead of a thin
        /// ray.
        /// </summary>
        public enum DetectRayMethod
        {
            RAY,
            RAYCAST = RAY,
            WIDE_RAY
        }
        public enum DetectRayDirection
        {
            FRONT,
            BACK,
            BOTH
        }

        // Initial Settings
        protected bool _isActivated = true;
        /// <summary>
        /// Copied into _isActivated on every OnEnable and again in Initialization, so a Deactivate
        /// call does not survive a disable and re-enable.
        /// </summary>
        public bool StartActivated = true;
        /// <summary>
        /// When false, Initialization disables character logic, hides the sprite and leaves
        /// _isAppeared false, so the first Appear call is accepted.
        /// </summary>
        public bool StartAppeared = true;

        // LOGIC
        protected bool _isInit = false;
        /// <summary>
        /// Kept so OnEnable and StopBehaviour can stop the running loop, and so at most one
        /// BehaviorRoutine is started per enable.
        /// </summary>
        protected Coroutine _behaviorRoutine;
        /// <summary>
        /// Non-null only while an appear slide is running. A second Appear call stops the old one
        /// before starting again, so slides never stack.
        /// </summary>
        protected Coroutine _appearRoutine;
        /// <summary>
        /// Same role as _appearRoutine for the disappear slide, reset to null when the slide
        /// finishes.
        /// </summary>
        protected Coroutine _disappearRoutine;
        /// <summary>
        /// Gates Appear (needs false) and Disappear (needs true). It is only set when a slide ends,
        /// so repeated calls during a slide restart it.
        /// </summary>
        protected bool _isAppeared = true;

        // Components
        protected Animator _animator;
        protected BoxCollider2D _boxCollider;
        protected Rigidbody2D _rigidbody;
        protected SpriteRenderer _spriteRenderer;

        // Corgi components
        protected Character _player;
        /// <summary>
        /// These component fields stay null until Initialization runs, and stay null if the
        /// component is not on this GameObject. Most wrappers check for null first, but CheckMelee,
        /// Invulnerable, ImmuneToKnockback, the facing helpers and the ground, wall and hole
        /// queries assume their component is present.
        /// </summary>
        protected CorgiController _controller;
        protected Character _character;
        protected Health _health;
        protected TCM_Energy _energy;
        protected CharacterAbility[] _abilities;
        protected CharacterHorizontalMovement _horizontalMovement;
        protected CharacterFly _flyAbility;
        protected CharacterJump _jumpAbility;
        protected TCM_CharacterMeleeAttack _meleeAbility;
        protected CharacterHandleWeapon _shootAbility;
        protected CharacterDash _dashAbility;

        // Optional Components
        protected DamageOnTouch _damageOnTouch;


        protected virtual void Awake()
        {
            // InitRoutine waits one frame before calling Initialization. Until then the cached
            // components are null and _isInit is false.
            StartCoroutine(InitRoutine());

            _damageOnTouch = GetComponent<DamageOnTouch>();
        }

        protected virtual void OnEnable()
        {
            // Resets activation to the inspector default each time the component is enabled.
            _isActivated = StartActivated;

            // Stops a loop left from an earlier enable before a new one starts, keeping a single
            // BehaviorRoutine alive.
            if (_behaviorRoutine != null)
            {
                StopCoroutine(_behaviorRoutine);
            }

            _behaviorRoutine = StartCoroutine(BehaviorRoutine());

            // On the first enable Awake has already queued InitRoutine but _isInit is still false,
            // so Initialization is queued a second time. It only assigns fields and applies the
            // start state, so both runs end in the same state.
            if (!_isInit)
            {
                StartCoroutine(InitRoutine());
            }
        }

        /// <summary>
        /// Empty virtual hook. Per-frame logic in this class lives in BehaviorRoutine.
        /// </summary>
        protected virtual void Update()
        {

        }

        protected virtual IEnumerator InitRoutine()
        {
            // A single frame of delay, so Initialization runs after the rest of the scene has
            // finished its own Awake and OnEnable calls.
            yield return null;
            Initialization();
        }

        /// <summary>
        /// Loops for as long as the coroutine is alive and yields every frame. It ends only through
        /// StopCoroutine in OnEnable or StopBehaviour, or when Unity stops this object's
        /// coroutines. The _isInit and IsActivated check marks the frames where the entity is not
        /// ready or is switched off.
        /// </summary>
        protected virtual IEnumerator BehaviorRoutine()
        {
            while (true)
            {
                if (!_isInit || !IsActivated())
                {
                    yield return null;
                }

        
                yield return null;
            }
        }

        /// <summary>
        /// Caches every collaborating component from this GameObject and applies the start state.
        /// It sets _isInit to true, which the behavior loop checks.
        /// </summary>
        protected virtual void Initialization()
        {
            _animator         = GetComponent<Animator>();
            _boxCollider      = GetComponent<BoxCollider2D>();
            _rigidbody        = GetComponent<Rigidbody2D>();
            _spriteRenderer   = GetComponent<SpriteRenderer>();
            _controller       = GetComponent<CorgiController>();
            _character        = GetComponent<Character>();
            _health           = GetComponent<Health>();
            _energy           = GetComponent<TCM_Energy>();
            // GetComponents returns an empty array when no ability is attached, so the foreach
            // loops in Enable/DisableCharacterLogic are safe once this has run.
            _abilities        = GetComponents<CharacterAbility>();
 
            _horizontalMovement = GetComponent<CharacterHorizontalMovement>();
            _flyAbility         = GetComponent<CharacterFly>();
            _jumpAbility        = GetComponent<CharacterJump>();
            _meleeAbility       = GetComponent<TCM_CharacterMeleeAttack>();
            _shootAbility       = GetComponent<CharacterHandleWeapon>();
            _dashAbility        = GetComponent<CharacterDash>();

            // Needs a LevelManager instance with at least one registered player, or this line
            // throws and _isInit stays false.
            _player = LevelManager.Instance.Players[0];

            _isInit = true;
            _isActivated = StartActivated;
            _isAppeared = StartAppeared;

            // A hidden start freezes physics, controller, character and abilities and hides the
            // sprite, so the entity is inert until Appear is called.
            if (!StartAppeared)
            {
                DisableCharacterLogic();
                if (_spriteRenderer)
                {
                    _spriteRenderer.enabled = false;
                }
            }

        }

        /// <summary>
        /// Does nothing if the entity is already appeared. The arguments are boxed into an object
        /// array whose order must match the casts in AppearRoutine: from, to, speed.
        /// </summary>
        public virtual void Appear(Vector2 appearFrom, Vector2 appearTo, float appearSpeed = 10f)
        {
            if (!IsAppeared())
            {
                if (_appearRoutine != null)
                {
                    StopCoroutine(_appearRoutine);
                }
                object[] Params = { appearFrom, appearTo, appearSpeed };
                _appearRoutine = StartCoroutine(AppearRoutine(Params));
            }
        }

        /// <summary>
        /// Teleports to appearFrom, moves linearly to appearTo with logic disabled, then re-enables
        /// logic. The trip takes distance divided by speed seconds: from (0,0) to (5,0) at speed
        /// 10, progress grows by 2 times deltaTime per frame, so about 30 frames or 0.5 s at 60
        /// fps. A speed of zero or less never completes. If both points are equal, the step becomes
        /// infinite and Lerp clamps it to the end point after one frame.
        /// </summary>
        protected virtual IEnumerator AppearRoutine(object[] Params)
        {
            DisableCharacterLogic();
            if (_spriteRenderer)
            {
                // The sprite is shown before the slide starts, so the entity is seen travelling
                // in.
                _spriteRenderer.enabled = true;
            }

            Vector2 appearFrom = (Vector2)Params[0];
            Vector2 appearTo = (Vector2)Params[1];
            float appearSpeed = (float)Params[2];

            // The distance below is measured from this teleported start, so the duration depends
            // only on appearFrom and appearTo.
            transform.position = appearFrom;

            var distanceToLocation = Vector2.Distance(transform.position, appearTo);
            float progress = 0;

            while (progress < 1f)
            {
                progress += (appearSpeed / distanceToLocation) * Time.deltaTime;
                // Vector2.Lerp clamps progress to 1, so the last frame never overshoots appearTo.
                transform.position = Vector2.Lerp(appearFrom, appearTo, progress);
                yield return null;
            }

            // Sets the exact end point, then waits one more frame before collisions, physics and
            // abilities return.
            transform.position = appearTo;
            yield return null;
            
            EnableCharacterLogic();
            // Only set here, so during the slide IsAppeared stays false and another Appear call
            // restarts from appearFrom.
            _isAppeared = true;

            _appearRoutine = null;
        }

        /// <summary>
        /// Does nothing unless the entity is appeared. The arguments are packed as target, then
        /// speed, matching the casts in DisappearRoutine.
        /// </summary>
        public virtual void Disappear(Vector2 disappearTo, float disappearSpeed = 10f)
        {
            if (IsAppeared())
            {
                if (_disappearRoutine != null)
                {
                    StopCoroutine(_disappearRoutine);
                }
                object[] Params = { disappearTo, disappearSpeed };
                _disappearRoutine = StartCoroutine(DisappearRoutine(Params));
            }
        }

        /// <summary>
        /// Slides from the current position to disappearTo at disappearSpeed units per second, with
        /// logic disabled and the sprite still visible. It then hides the sprite and leaves logic
        /// disabled, so only Appear brings the entity back.
        /// </summary>
        protected virtual IEnumerator DisappearRoutine(object[] Params)
        {
            DisableCharacterLogic();

            Vector2 disappearTo     = (Vector2)Params[0];
            // The start is the live position, so a restarted disappear continues from wherever the
            // previous slide left the entity.
            Vector2 disappearFrom   = transform.position;
            float disappearSpeed    = (float)Params[1];

            var distanceToLocation = Vector2.Distance(transform.position, disappearTo);
            float progress = 0;

            while (progress < 1f)
            {
                progress += (disappearSpeed / distanceToLocation) * Time.deltaTime;
                transform.position = Vector2.Lerp(disappearFrom, disappearTo, progress);
                yield return null;
            }

            if (_spriteRenderer)
            {
                _spriteRenderer.enabled = false;
            }

            // Set only after the slide ends, so Disappear calls during the slide restart it from
            // the current position.
            _isAppeared = false;

            _disappearRoutine = null;
        }

        public virtual bool IsAppeared()
        {
            return _isAppeared;
        }

        /// <summary>
        /// Stops the loop but keeps the handle. The next OnEnable stops that finished handle and
        /// starts a fresh loop.
        /// </summary>
        public virtual void StopBehaviour()
        {
            if (_behaviorRoutine != null)
            {
                StopCoroutine(_behaviorRoutine);
            }
        }

        /// <summary>
        /// Only flips the flag checked by BehaviorRoutine. Physics and abilities are not touched.
        /// </summary>
        public virtual void Activate()
        {
            _isActivated = true;
        }

        public virtual void Deactivate()
        {
            _isActivated = false;
        }

        public virtual bool IsActivated()
        {
            return _isActivated;
        }

        /// <summary>
        /// Turns input back on for the linked input manager, if one exists, and for horizontal
        /// movement.
        /// </summary>
        public virtual void EnableInput()
        {
            if (_character)
            {
                var inputManager = _character.LinkedInputManager;
                if (inputManager)
                {
                    inputManager.InputDetectionActive = true;
                }
            }
            if (_horizontalMovement)
            {
                _horizontalMovement.ReadInput = true;
            }
        }

        /// <summary>
        /// Besides stopping input reading, this clears button states on a TCM_InputManager and
        /// zeroes the stored horizontal input and speed, so a held direction or momentum from
        /// before the call does not carry over.
        /// </summary>
        public virtual void DisableInput()
        {
            if (_character)
            {
                var inputManager = _character.LinkedInputManager;
                if (inputManager)
                {
                    inputManager.InputDetectionActive = false;

                    var tcmInputManager = inputManager as TCM_InputManager;
                    if (tcmInputManager)
                    {
                        tcmInputManager.ResetAllButtonStates();
                    }
                }
            }
            if (_horizontalMovement)
            {
                _horizontalMovement.ReadInput = false;
                _horizontalMovement.ResetInput();
                _horizontalMovement.ResetHorizontalSpeed();
            }
        }

        /// <summary>
        /// Needs a Health component on the object. No null check is done here.
        /// </summary>
        public virtual void Invulnerable(bool yes)
        {
            _health.Invulnerable = yes;
        }

        public virtual void ImmuneToKnockback(bool yes = true)
        {
            _health.ImmuneToKnockback = yes;
        }

        /// <summary>
        /// Exact mirror of DisableCharacterLogic, in the same order: collider, physics simulation,
        /// controller, character unfreeze, then every ability. It needs Initialization to have run,
        /// because _abilities is null before that.
        /// </summary>
        public virtual void EnableCharacterLogic()
        {
            if (_boxCollider)
            {
                _boxCollider.enabled = true;
            }

            if (_rigidbody)
            {
                _rigidbody.simulated = true;
            }

            if (_controller)
            {
                _controller.enabled = true;
            }

            if (_character)
            {
                _character.UnFreeze();
                _character.enabled = true;
            }

            foreach (CharacterAbility ability in _abilities)
            {
                ability.enabled = true;
            }
        }

        /// <summary>
        /// Turns off collision, rigidbody simulation, the controller, the character (frozen first)
        /// and every ability, leaving the object as a movable shape that transforms can place
        /// freely. Called at the start of both slides and when the entity starts hidden.
        /// </summary>
        public virtual void DisableCharacterLogic()
        {
            if (_boxCollider)
            {
                _boxCollider.enabled = false;
            }

            if (_rigidbody)
            {
                _rigidbody.simulated = false;
            }

            if (_controller)
            {
                _controller.enabled = false;
            }

            if (_character)
            {
                _character.Freeze();
                _character.enabled = false;
            }

            foreach (CharacterAbility ability in _abilities)
            {
                ability.enabled = false;
            }
        }

        public virtual void GravityActive(bool state)
        {
            if (_controller)
            {
                _controller.GravityActive(state);
            }
        }

        /// <summary>
        /// Starting switches the movement state to Null, and stopping switches it to Idle. The
        /// animator bool named by animationParameter is then set to play. The parameter is only
        /// registered in a local list, and the value is set by name.
        /// </summary>
        public virtual void PlayAnimation(bool play, string animationParameter)
        {
            if (play)
            {
                _character.MovementState.ChangeState(CharacterStates.MovementStates.Null);
            }
            else
            {
                _character.MovementState.ChangeState(CharacterStates.MovementStates.Idle);
            }

            List<int> animatorParameters = new List<int>();
            int animationParameterHash = 0;

            _animator.AddAnimatorParameterIfExists(animationParameter, out animationParameterHash, AnimatorControllerParameterType.Bool, animatorParameters);

            _animator.UpdateAnimatorBool(animationParameter, play);
        }

        /// <summary>
        /// Returns false when no CorgiController is attached, instead of throwing.
        /// </summary>
        public virtual bool IsGrounded()
        {
            if (_controller == null)
            {
                return false;
            }

            return _controller.State.IsGrounded;
        }

        /// <summary>
        /// True only when the target lies strictly on the side the character faces. At x = 2 facing
        /// right, a target at x = 5 gives true, one at x = -1 gives false, and one at x = 2 gives
        /// false in either facing.
        /// </summary>
        public virtual bool IsFacingTarget(Vector2 targetLocation)
        {
            if ((transform.position.x < targetLocation.x) && _character.IsFacingRight)
            {
                return true;
            }
            else if ((transform.position.x > targetLocation.x) && !_character.IsFacingRight)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing before Initialization or when no player was found.
        /// </summary>
        public virtual void FacePlayer()
        {
            if (_player)
            {
                FaceTarget(_player.transform.position);
            }
        }

        public virtual void FaceTarget(GameObject target)
        {
            FaceTarget(target.transform.position);
        }

        /// <summary>
        /// An equal x position falls to the else branch and faces right.
        /// </summary>
        public virtual void FaceTarget(Vector2 targetPosition)
        {
            if (transform.position.x > targetPosition.x)
            {
                _character.Face(Character.FacingDirections.Left);
            }
            else
            {
                _character.Face(Character.FacingDirections.Right);
            }
        }

        /// <summary>
        /// A direction of exactly 0 faces right.
        /// </summary>
        public virtual void FaceDirection(float direction)
        {
            if (direction < 0)
            {
                _character.Face(Character.FacingDirections.Left);
            }
            else
            {
                _character.Face(Character.FacingDirections.Right);
            }
        }

        /// <summary>
        /// Ground movement only receives the sign of direction.x as -1, 0 or 1, while flying
        /// receives the raw components. A direction of (0.3, 0.8) gives ground input 1, fly
        /// horizontal 0.3 and fly vertical 0.8. Both are applied when both abilities exist.
        /// </summary>
        public virtual void Move(Vector2 direction, bool overrideFlip = true)
        {
            if (_horizontalMovement)
            {
                if (direction.x < 0)
                {
                    _horizontalMovement.SetHorizontalMove(-1, overrideFlip);
                }
                else if (direction.x > 0)
                {
                    _horizontalMovement.SetHorizontalMove(1, overrideFlip);
                }
                else
                {
                    _horizontalMovement.SetHorizontalMove(0, overrideFlip);
                }
            }

            if (_flyAbility)
            {
                _flyAbility.SetHorizontalMove(direction.x, overrideFlip);
                _flyAbility.SetVerticalMove(direction.y);
            }
        }

        /// <summary>
        /// Ground movement stops once the x gap is under MinimumDistance. At x = 3 with a target at
        /// x = 3.005, the gap 0.005 is below 0.01, so input becomes 0.
        /// </summary>
        public virtual void MoveTowardsTarget(Vector2 targetLocation, float MinimumDistance = 0.01f)
        {
            if (_horizontalMovement)
            {
                if (Mathf.Abs(transform.position.x - targetLocation.x) < MinimumDistance)
                {
                    _horizontalMovement.SetHorizontalMove(0);
                    // This return also skips the fly step, so an entity with both abilities stops
                    // entirely once the x gap is small, even if the target is above or below.
                    return;
                }
                else if (transform.position.x < targetLocation.x)
                {
                    _horizontalMovement.SetHorizontalMove(1);
                }
                else
                {
                    _horizontalMovement.SetHorizontalMove(-1);
                }

            }

            if (_flyAbility)
            {
                Vector2 currentLocation = new Vector2(transform.position.x,transform.position.y);

                // When the entity is exactly on the target, normalized gives a zero vector, so the
                // flying input becomes zero.
                Vector2 direction = (targetLocation-currentLocation).normalized;

                _flyAbility.SetHorizontalMove(direction.x, true);
                _flyAbility.SetVerticalMove(direction.y);

            }
        }

        public virtual void ResetForces()
        {
            if (_controller)
            {
                // Clears the controller's current force vector, removing any leftover velocity
                // such as knockback or a jump.
                _controller.SetForce(Vector2.zero);
            }
        }

        public virtual void Jump()
        {
            if (_jumpAbility)
            {
                // Press and release are sent in the same call, so the jump is started and its
                // button is released at once.
                _jumpAbility.JumpStart();
                _jumpAbility.JumpStop();
            }
        }

        public virtual void StartMelee()
        {
            if (_meleeAbility)
            {
                _meleeAbility.StartMeleeAttack();
            }
        }

        public virtual void StopMelee()
        {
            if (_meleeAbility)
            {
                _meleeAbility.StopMeleeAttack();
            }
        }

        public virtual bool CheckMelee()
        {
            // Needs a melee ability. Unlike the other melee wrappers, there is no null check.
            return _meleeAbility.MeleeRunning();
        }

        public virtual void ResetCombo()
        {
            if (_meleeAbility)
            {
                _meleeAbility.ResetCombo();
            }
        }

        public virtual void StartShoot()
        {
            if (_shootAbility)
            {
                _shootAbility.ShootStart();
            }
        }

        public virtual void StopShoot()
        {
            if (_shootAbility)
            {
                _shootAbility.ShootStop();
            }
        }

        public virtual void StartDash()
        {
            if (_dashAbility)
            {
                _dashAbility.InitiateDash();
            }
        }

        public virtual void StopDash()
        {
            if (_dashAbility)
            {
                _dashAbility.StopDash();
            }
        }

        public virtual void ChangeWeapon(Weapon weapon, Transform attachment)
        {
            if (_shootAbility)
            {
                // The attachment is assigned before ChangeWeapon, so the new weapon uses this
                // transform. It is passed an empty weapon ID and false as the last argument.
                _shootAbility.WeaponAttachment = attachment;
                _shootAbility.ChangeWeapon(weapon, "", false);
            }
        }

        public virtual void ResetHealthToMaxHealth()
        {
            if (_health)
            {
                _health.ResetHealthToMaxHealth();
            }
        }

        public virtual void ResetEnergyToMaxEnergy()
        {
            if (_energy)
            {
                _energy.ResetEnergyToMaxEnergy();
            }
        }

        /// <summary>
        /// Casts down along -transform.up from half of raycastLength above location, so the search
        /// covers location plus or minus half the length. Example: at y = 0 with length 4, the ray
        /// runs from y = 2 to y = -2. It checks the controller's four platform masks and returns
        /// location unchanged when nothing is hit.
        /// </summary>
        public virtual Vector3 GetPointOnGround(Vector3 location, float raycastLength)
        {
            RaycastHit2D hit = MMDebug.RayCast(
                new Vector2(location.x, location.y + (raycastLength / 2)), 
                -transform.up, 
                raycastLength, 
                _controller.PlatformMask | _controller.MovingPlatformMask | _controller.OneWayPlatformMask | _controller.MovingOneWayPlatformMask, 
                Color.gray, 
                true);

            Vector3 pointOnGround = location;

            if (hit)
            {
                pointOnGround = hit.point;
            }

            return pointOnGround;
        }

        /// <summary>
        /// Uses the same centred ray as GetPointOnGround. It returns -1 when nothing is hit,
        /// otherwise the absolute vertical gap. At y = 0 with length 4, ground at -1.5 gives 1.5,
        /// and a surface at y = 1 gives 1.
        /// </summary>
        public virtual float GetDistanceToGround(Vector3 location, float raycastLength)
        {
            RaycastHit2D hit = MMDebug.RayCast(
                new Vector2(location.x, location.y + (raycastLength / 2)), 
                -transform.up, 
                raycastLength, 
                _controller.PlatformMask | _controller.MovingPlatformMask | _controller.OneWayPlatformMask | _controller.MovingOneWayPlatformMask, 
                Color.gray, 
                true);

            float distanceY = -1;

            if (hit)
            {
                distanceY = Mathf.Abs(hit.point.y - location.y);
            }
            return distanceY; 
        }

        /// <summary>
        /// Reads the controller's collision flags from the last move, relative to facing. Forward
        /// means the side the character faces, backward means the other side. Returns true on the
        /// first match.
        /// </summary>
        public virtual bool DetectCollision(bool detectForward, bool detectBackward)
        {
            if (detectForward)
            {
                if ((_controller.State.IsCollidingLeft && !_character.IsFacingRight)
                    || (_controller.State.IsCollidingRight && _character.IsFacingRight))
                {
                    return true;
                }
            }
            if (detectBackward)
            {
                if ((_controller.State.IsCollidingLeft && _character.IsFacingRight)
                    || (_controller.State.IsCollidingRight && !_character.IsFacingRight))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Casts horizontally from the collider's side edge, pushed out by detectionOffset.x, at
        /// the transform's height; detectionOffset.y is not used. Example: facing left at x = 10
        /// with collider width 1 and offset 0.2, the ray starts at x = 9.3 and runs left for
        /// raycastLength. With wallTag set, only hits with that tag count, and a mismatched forward
        /// hit falls through to the backward check.
        /// </summary>
        public virtual bool DetectWall(bool detectForward, bool detectBackward = false, Vector2 detectionOffset = default, float raycastLength = 1f, string wallTag = "")
        {
            if (detectForward)
            {
                float orientation = (_character.IsFacingRight) ? 1f : -1f;
                RaycastHit2D hit = MMDebug.RayCast(
                    new Vector2(transform.position.x + orientation * (detectionOffset.x + Mathf.Abs(_boxCollider.bounds.size.x) / 2), 
                    transform.position.y), 
                    transform.right * orientation, 
                    raycastLength, 
                    _controller.PlatformMask | _controller.MovingPlatformMask | _controller.OneWayPlatformMask | _controller.MovingOneWayPlatformMask, 
                    Color.red, 
                    true);

                if (hit && hit.collider)
                {
                    if (!string.IsNullOrEmpty(wallTag))
                    {
                        if (hit.collider.CompareTag(wallTag))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            if (detectBackward)
            {
                float orientation = (_character.IsFacingRight) ? -1f : 1f;
                RaycastHit2D hit = MMDebug.RayCast(
                    new Vector2(transform.position.x + orientation * (detectionOffset.x + Mathf.Abs(_boxCollider.bounds.size.x) / 2), 
                    transform.position.y), 
                    transform.right * orientation, 
                    raycastLength, 
                    _controller.PlatformMask | _controller.MovingPlatformMask | _controller.OneWayPlatformMask | _controller.MovingOneWayPlatformMask, 
                    Color.red, 
                    true);

                if (hit && hit.collider)
                {
                    if (!string.IsNullOrEmpty(wallTag))
                    {
                        if (hit.collider.CompareTag(wallTag))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }         
            }

            return false;
        }

        /// <summary>
        /// Reports a hole when a downward ray from just beyond the collider edge hits no platform
        /// layer. The start height is the transform y plus detectionOffset.y, minus half of
        /// localScale.y, so it comes from scale rather than the collider. Facing right at (0,0)
        /// with width 1, scale y 1 and offset (0.5, 0), the ray starts at (1, -0.5).
        /// </summary>
        public virtual bool DetectHole(bool detectForward, bool detectBackward, Vector2 detectionOffset, float raycastLength)
        {
            if (detectForward)
            {
                float orientation = (_character.IsFacingRight) ? 1f : -1f;
                RaycastHit2D hit = MMDebug.RayCast(
                    new Vector2(
                        transform.position.x + orientation * (detectionOffset.x + Mathf.Abs(_boxCollider.bounds.size.x) / 2),
                        transform.position.y + (detectionOffset.y - transform.localScale.y / 2)),
                    -transform.up,
                    raycastLength,
                    _controller.PlatformMask | _controller.MovingPlatformMask | _controller.OneWayPlatformMask | _controller.MovingOneWayPlatformMask,
                    Color.cyan,
                    true);

                if (!hit)
                {
                    // No ground within raycastLength means a hole, so a longer ray accepts deeper
                    // drops as ground.
                    return true;
                }
            }
            if (detectBackward)
            {
                float orientation = (_character.IsFacingRight) ? -1f : 1f;
                RaycastHit2D hit = MMDebug.RayCast(
                    new Vector2(
                        transform.position.x + orientation * (detectionOffset.x + Mathf.Abs(_boxCollider.bounds.size.x) / 2),
                        transform.position.y + (detectionOffset.y - transform.localScale.y / 2)),
                    -transform.up,
                    raycastLength,
                    _controller.PlatformMask | _controller.MovingPlatformMask | _controller.OneWayPlatformMask | _controller.MovingOneWayPlatformMask,
                    Color.cyan,
                    true);

                if (!hit)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The circle centre moves in the facing direction by half of originOffset.x, while
        /// originOffset.y is applied in full and z is ignored. Any collider on TargetLayer inside
        /// the radius counts.
        /// </summary>
        public virtual bool DetectTargetRadius(float radius, Vector3 originOffset, LayerMask TargetLayer)
        {
            Vector2 direction = (_character.IsFacingRight) ? Vector2.right : Vector2.left;
            Vector2 origin = new Vector2(transform.position.x + direction.x * (originOffset.x / 2),
                                        transform.position.y + originOffset.y);

            if (Physics2D.OverlapCircle(origin, radius, TargetLayer) == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Must use the same origin formula as DetectTargetRadius to show the real detection area.
        /// It falls back to facing right when _character is not cached yet, for example in edit
        /// mode.
        /// </summary>
        protected virtual void DrawDetectionRadiusGizmo(Color color, float radius, Vector3 originOffset)
        {
            Vector2 direction;
            if (_character)
            {
                direction = (_character.IsFacingRight) ? Vector2.right : Vector2.left;
            }
            else
            {
                direction = Vector2.right;
            }

            Vector2 origin = new Vector2(transform.position.x + direction.x * (originOffset.x / 2),
                                        transform.position.y + originOffset.y);

            Gizmos.color = color;
            Gizmos.DrawWireSphere(origin, radius);
        }

        /// <summary>
        /// Casts in each enabled direction from the origin, where front and back follow facing.
        /// When several directions hit, later ones overwrite earlier ones in the order left, right,
        /// up, down. A hit only counts if no obstacle lies between the origin and the hit.
        /// </summary>
        public virtual bool DetectTargetLine(
            float rayWidth,
            float detectionDistance, 
            Vector2 detectionOriginOffset,
            DetectRayMethod detectionMethod,
            bool DetectFront, 
            bool DetectBack ,
            bool DetectUp, 
            bool DetectDown,
            LayerMask targetLayer,
            LayerMask obstacleLayer = default)
        {
            bool isTargetDetected = false;
            float targetDistance = 0f;
            Transform TargetTransform = null;
            // Size of the wide cast box: a fifth of the distance long and rayWidth across. With
            // distance 10 and width 2, the box is 2 by 2.
            Vector2 originOffset = new Vector2(detectionDistance / 5, rayWidth);

            Vector2 direction = (_character.IsFacingRight) ? Vector2.right : Vector2.left;

            Vector2 origin = new Vector2(transform.position.x + direction.x * detectionOriginOffset.x / 2,
                                        transform.position.y + detectionOriginOffset.y);

            RaycastHit2D hit;

            // Front and back resolve to the left ray when facing left and front is wanted, or
            // facing right and back is wanted.
            if ((DetectFront && !_character.IsFacingRight) || (DetectBack && _character.IsFacingRight)) // Left
            {
                if (detectionMethod == DetectRayMethod.RAY)
                {
                    hit = MMDebug.RayCast(origin, Vector2.left, detectionDistance, targetLayer, Color.yellow, true);
                }
                else
                {
                    // The box centre starts half a box length behind the origin, so its leading
                    // edge begins at the origin. The three debug rays after it only draw the
                    // outline, and their results are discarded.
                    hit = Physics2D.BoxCast(origin + (Vector2.right * originOffset.x / 2), originOffset, 0f, Vector2.left, detectionDistance, targetLayer);
                    MMDebug.RayCast(origin + (Vector2.up * rayWidth / 2), Vector2.left, detectionDistance, targetLayer, Color.yellow, true);
                    MMDebug.RayCast(origin - (Vector2.up * rayWidth / 2), Vector2.left, detectionDistance, targetLayer, Color.yellow, true);
                    MMDebug.RayCast(origin - (Vector2.up * rayWidth / 2) + (Vector2.left * detectionDistance), Vector2.up, rayWidth, targetLayer, Color.yellow, true);
                }
            
                if (hit)
                {
                    isTargetDetected = true;
                    targetDistance = Vector2.Distance(origin, hit.point);
                    TargetTransform = hit.collider.gameObject.transform;
                }
            }
            if ((DetectFront && _character.IsFacingRight) || (DetectBack && !_character.IsFacingRight)) // Right
            {
                if (detectionMethod == DetectRayMethod.RAY)
                {
                    hit = MMDebug.RayCast(origin, Vector2.right, detectionDistance, targetLayer, Color.red, true);
                }
                else
                {
                    hit = Physics2D.BoxCast(origin - (Vector2.right * originOffset.x / 2), originOffset, 0f, Vector2.right, detectionDistance, targetLayer);
                    MMDebug.RayCast(origin + (Vector2.up * rayWidth / 2), Vector2.right, detectionDistance, targetLayer, Color.red, true);
                    MMDebug.RayCast(origin - (Vector2.up * rayWidth / 2), Vector2.right, detectionDistance, targetLayer, Color.red, true);
                    MMDebug.RayCast(origin - (Vector2.up * rayWidth / 2) + (Vector2.right * detectionDistance), Vector2.up, rayWidth, targetLayer, Color.red, true);
                }

                if (hit)
                {
                    isTargetDetected = true;
                    targetDistance = Vector2.Distance(origin, hit.point);
                    TargetTransform = hit.collider.gameObject.transform;
                }
            }
            if (DetectUp) // Up
            {
                if (detectionMethod == DetectRayMethod.RAY)
                {
                    hit = MMDebug.RayCast(origin, Vector2.up, detectionDistance, targetLayer, Color.red, true);
                }
                else
                {
                    // For vertical casts the box is turned to rayWidth wide by a fifth of the
                    // distance tall, with its centre moved back along the cast direction in the
                    // same way.
                    hit = Physics2D.BoxCast(origin - (Vector2.up * originOffset.x / 2), new Vector2(rayWidth, originOffset.x), 0f, Vector2.up, detectionDistance, targetLayer);
                    MMDebug.RayCast(origin + (Vector2.right * rayWidth / 2), Vector2.up, detectionDistance, targetLayer, Color.red, true);
                    MMDebug.RayCast(origin - (Vector2.right * rayWidth / 2), Vector2.up, detectionDistance, targetLayer, Color.red, true);
                    MMDebug.RayCast(origin - (Vector2.right * rayWidth / 2) + (Vector2.up * detectionDistance), Vector2.right, rayWidth, targetLayer, Color.red, true);
                }

                if (hit)
                {
                    isTargetDetected = true;
                    targetDistance = Vector2.Distance(origin, hit.point);
                    TargetTransform = hit.collider.gameObject.transform;
                }
            }
            if (DetectDown) // Down
            {
                if (detectionMethod == DetectRayMethod.RAY)
                {
                    hit = MMDebug.RayCast(origin, Vector2.down, detectionDistance, targetLayer, Color.red, true);
                }
                else
                {
                    hit = Physics2D.BoxCast(origin - (Vector2.down * originOffset.x / 2), new Vector2(rayWidth, originOffset.x), 0f, Vector2.down, detectionDistance, targetLayer);
                    MMDebug.RayCast(origin + (Vector2.right * rayWidth / 2), Vector2.down, detectionDistance, targetLayer, Color.red, true);
                    MMDebug.RayCast(origin - (Vector2.right * rayWidth / 2), Vector2.down, detectionDistance, targetLayer, Color.red, true);
                    MMDebug.RayCast(origin - (Vector2.right * rayWidth / 2) + (Vector2.down * detectionDistance), Vector2.right, rayWidth, targetLayer, Color.red, true);
                }

                if (hit)
                {
                    isTargetDetected = true;
                    targetDistance = Vector2.Distance(origin, hit.point);
                    TargetTransform = hit.collider.gameObject.transform;
                }
            }

            // The target is in line of sight when no obstacle lies between the entity and the target.
            if (isTargetDetected)
            {
                // Check whether an obstacle is closer than the target
                float distanceWithTarget = Vector2.Distance(TargetTransform.position, origin);
                // The ray aims at the target's transform position, not the hit point. With the
                // default obstacleLayer of 0 it checks no layers, so any detection counts as
                // visible.
                RaycastHit2D obstacleHit = MMDebug.RayCast(origin, ((Vector2)TargetTransform.position - origin).normalized, distanceWithTarget, obstacleLayer, Color.gray, true);       
                // Compares against the distance to the target's hit point. An obstacle exactly as
                // far away as the target does not block.
                if (obstacleHit && targetDistance > obstacleHit.distance)
                {
                    return false;
                }
                return true;
            }
  
            return false;
        }

        /// <summary>
        /// Draws only in WIDE_RAY mode. Each box is centred half the distance from the origin, so
        /// it shows the swept area rather than the shifted start box used by the cast. Needs
        /// _character to be cached.
        /// </summary>
        protected virtual void DrawDetectionLineGizmo(
            Color color, 
            float rayWidth,
            float detectionDistance,
            Vector2 detectionOriginOffset,
            DetectRayMethod detectionMethod,
            bool DetectFront, 
            bool DetectBack, 
            bool DetectUp, 
            bool DetectDown)
        {
            if (detectionMethod != DetectRayMethod.WIDE_RAY)
            {
                return;
            }

            Gizmos.color = color;

            Vector2 direction = (_character.IsFacingRight) ? Vector2.right : Vector2.left;

            Vector2 origin = new Vector2(transform.position.x + direction.x * detectionOriginOffset.x / 2,
                                        transform.position.y + detectionOriginOffset.y);

            if ((DetectFront && !_character.IsFacingRight) || (DetectBack && _character.IsFacingRight)) // Left
            {
                Gizmos.DrawCube((Vector3)origin + Vector3.left * detectionDistance / 2, new Vector3(detectionDistance, rayWidth, 1f));
            }
            if ((DetectFront && _character.IsFacingRight) || (DetectBack && !_character.IsFacingRight)) // Right
            {
                Gizmos.DrawCube((Vector3)origin + Vector3.right * detectionDistance / 2, new Vector3(detectionDistance, rayWidth, 1f));
            }
            if (DetectUp) // Up
            {
                Gizmos.DrawCube((Vector3)origin + Vector3.up * detectionDistance / 2, new Vector3(rayWidth, detectionDistance, 1f));
            }
            if (DetectDown) // Down
            {
                Gizmos.DrawCube((Vector3)origin + Vector3.down * detectionDistance / 2, new Vector3(rayWidth, detectionDistance, 1f));
            }
        }

        /// <summary>
        /// Fire-and-forget. The arguments are packed as prefab, spawn transform, lifespan for
        /// InstantiateVfxRoutine.
        /// </summary>
        public virtual void PlayVfx(ParticleSystem vfxPrefab, Transform spawnTransform, float lifespan)
        {
            object[] Params = { vfxPrefab, spawnTransform, lifespan };
            StartCoroutine(InstantiateVfxRoutine(Params));
        }

        /// <summary>
        /// Spawns the particle system at the spawn transform's position and rotation and destroys
        /// it after vfxLifeSpan seconds. A null prefab does nothing. The destroy runs in this
        /// component's coroutine, so it only happens if this object stays active for the whole
        /// lifespan.
        /// </summary>
        protected virtual IEnumerator InstantiateVfxRoutine(object[] Params)
        {
            ParticleSystem particleSystemPrefab = (ParticleSystem)Params[0];
            Transform spawnLocation = (Transform)Params[1];
            float vfxLifeSpan = (float)Params[2];

            if (particleSystemPrefab)
            {
                ParticleSystem particleSystem = Instantiate(particleSystemPrefab, spawnLocation.position, spawnLocation.rotation);

                yield return new WaitForSeconds(vfxLifeSpan);

                Destroy(particleSystem.gameObject);
            }
        }

        /// <summary>
        /// Returns the point nearest to location, measured in 2D so z is ignored. With an empty
        /// array it returns this entity's own transform. With ties, the strict comparison keeps the
        /// first one found.
        /// </summary>
        protected virtual Transform GetClosestPoint(Transform[] points, Vector3 location)
        {
            Transform pivot = transform;
            float closestDistance = Mathf.Infinity;

            foreach (Transform point in points)
            {
                float distance = Vector2.Distance(point.position, location);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    pivot = point;
                }
            }

            return pivot;
        }

        /// <summary>
        /// Returns the point farthest from location, measured in 2D. It starts from 0 with a strict
        /// comparison, so an empty array, or points all exactly at location, return this entity's
        /// own transform.
        /// </summary>
        protected virtual Transform GetFurthestPoint(Transform[] points, Vector3 location)
        {
            Transform pivot = transform;
            float furthestDistance = 0;

            foreach (Transform point in points)
            {
                float distance = Vector2.Distance(point.position, location);
                if (distance > furthestDistance)
                {
                    furthestDistance = distance;
                    pivot = point;
                }
            }

            return pivot;
        }
    }


}
