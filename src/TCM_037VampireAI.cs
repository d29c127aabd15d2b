/*
 * Runs a flying vampire enemy that carries a sword and throws it at the player, as a coroutine
 * state machine. After waking, it idles and then flies with steering. The steering climbs away
 * when it is near the player, heads toward a point above them when far, and rises over ground.
 * When the vampire is roughly above the player with a clear line, it fades into view and shoots.
 * The sword projectile then reports itself through VampireSword, and the vampire flies to it and
 * picks it up. PhaseColor coroutines fade the sprite between visible and phased-out colors and set
 * a visibility parameter on the main sound loop.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace SyviNo
{
    public class TCM_037VampireAI : TCM_EnemyAI
    {
        public enum AIBehavior
        {
            IDLE,
            FLY,
            TURN,
            SHOOT,
            PICK_UP,
        }
        public LayerMask TargetLayer;
        /// <summary>
        /// Layers that the height-keeping and line-of-sight raycasts hit.
        /// </summary>
        public LayerMask GroundLayer;
        /// <summary>
        /// The x value is the half-width of the horizontal window that counts as aligned with the
        /// player, and the y value is the height above the player needed to shoot. Only y and z
        /// offset the aim point, because x is zeroed into _playerOffset.
        /// </summary>
        public Vector3 OffsetAim;
        public Color PhaseOutColor;

        protected TCM_037VampireSword _vampireSword;
        /// <summary>
        /// Set by the sword projectile when it dies so PICK_UP knows where to fly. The sword clears
        /// it again when destroyed.
        /// </summary>
        public TCM_037VampireSword VampireSword
        {
            get { return _vampireSword; }
            set { _vampireSword = value; }
        }

        [Header("Detection")]
        public float DetectRadius = 5.0f;
        public Vector3 DetectionOriginOffset = new Vector3(0.0f, 0.0f, 0.0f);
        /// <summary>
        /// Unused by the code shown in this class.
        /// </summary>
        public float MinDirectionChangeDistance = 3.0f;

        [Header("Idle")]
        public float IdleDuration = 3.0f;

        [Header("Fly")]
        public float FlySpeed = 10f;    
        public float SteerMagnitude = 1.0f;
        public float StayAwayDistance = 20.0f;
        public float FlyHeight = 10.0f;
        public float FlyDuration = 1.0f;
        public string HasSwordAnim = "HasSword";
        /// <summary>
        /// Length in seconds of each color fade in PhaseColor; it divides the per-frame step.
        /// </summary>
        public float PaseDuration = 0.5f;
        /// <summary>
        /// Black stands for "not set". Initialization then replaces it with the sprite's starting
        /// color.
        /// </summary>
        protected Color PhaseInColor = Color.black;

        [Header("Turn")]
        public float TurnDuration = 1.0f;
        public string TurnAnim = "Turn";

        [Header("Shoot")]
        public float ShootDuration = 1.0f;
        public float ShootCooldown = 1.0f;
        public float RotationSpeed = 10f;

        [Header("Pick Up Sword")]
        public float PickupFlySpeed = 15f;
        public string PickUpAnim = "PickUp";

        [Header("Sound Objects")]
        public System.Collections.Generic.List<FMODUnity.StudioEventEmitter> SoundObjects;

        protected AIBehavior behavior = AIBehavior.IDLE;
        protected Vector2 aimDirection = Vector2.right;
        protected Vector2 velocityDirection = Vector2.right;
        protected Vector2 steering;
        protected Vector3 _playerOffset;
        protected RaycastHit2D ray2DGround;
        /// <summary>
        /// Starts as zero, so the first FLY frame moves purely along the steering direction.
        /// </summary>
        protected Vector2 velocity;
        protected bool hasSword = true;
        /// <summary>
        /// Tracks which color the latest PhaseColor run is heading to. The FLY and PICK_UP states
        /// check it so they do not restart a fade already in progress.
        /// </summary>
        protected bool PhaseIn = true;
        protected Coroutine phaseRoutine;

        protected override void Initialization()
        {
            base.Initialization();

            _health.OnDeath += OnDeath;
            // Zeroing x turns OffsetAim into a purely vertical aim offset; x is kept only as the
            // alignment half-width.
            _playerOffset = OffsetAim;
            _playerOffset.x = 0f;
            
            if(PhaseInColor == Color.black)
            {
                PhaseInColor = _spriteRenderer.color;
            }
        }

        protected virtual void OnDeath()
        {
            if (VampireSword)
            {
                // A sword lying on the ground is removed along with the dead vampire.
                VampireSword.Destroy();
                hasSword = true;
            }
        }

        protected override IEnumerator BehaviorRoutine()
        {
            yield return new WaitForFixedUpdate();

            behavior = AIBehavior.IDLE;

            yield return new WaitUntil(() => _isInit);

            float idleTime = Time.time;
            float flyTime = 0f;

            // Start in Phase
            PhaseIn = true;
            // Any running fade is stopped before a new one starts, so two coroutines never write
            // the sprite color at once. The same pattern repeats at each phase change below.
            if(phaseRoutine != null)
            {
                StopCoroutine(phaseRoutine);
            }
            phaseRoutine = StartCoroutine(PhaseColor(false));

            Move(Vector2.zero, true);
            // The controller is paused while dormant and resumed once the detection or activation
            // wait completes.
            _controller.StopUpdate();
            if (StartActivated)
            {
                yield return new WaitUntil(() => DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer));
            }
            else
            {
                yield return new WaitUntil(() => IsActivated());
            }
            _controller.StartUpdate();
            // The vampire always wakes holding its sword, even if the routine is run again.
            hasSword = true;
            SoundObjects[0].Play();

            while (true)
            {
                float currentTime = Time.time;
                switch (behavior)
                {
                    case AIBehavior.IDLE:
                        Move(Vector2.zero, true);

                        // The vampire leaves idle only after IdleDuration has passed and with a
                        // target inside DetectRadius. Losing the target in FLY resets idleTime, so
                        // it then hovers for at least IdleDuration.
                        if (currentTime - idleTime > IdleDuration && DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer))
                        {
                            behavior = AIBehavior.FLY;
                            flyTime = Time.time;
                        }
                        break;
                    case AIBehavior.FLY:
                        _flyAbility.FlySpeed = FlySpeed;
                        PlayAnimation(hasSword, HasSwordAnim);
                        _flyAbility.AlwaysFlying = true;

                        // Aim direction
                        aimDirection = (_playerOffset + _player.transform.position - transform.position).normalized;

                        // Steerer to avoid
                        if (Vector2.Distance(_player.transform.position, transform.position) < StayAwayDistance)
                        {
                            // Steer upwards if close to player
                            steering = (Vector2.up);
                        }
                        else
                        {
                            // Steer towards player
                            steering = (aimDirection - velocityDirection);
                        }

                        // Keep height
                        ray2DGround = Physics2D.Raycast(transform.position, Vector2.down, FlyHeight, GroundLayer);
                        // Any ground within FlyHeight below adds one unit of upward steering,
                        // keeping the vampire at least that high.
                        if (ray2DGround.collider != null)
                        {
                            steering.y++;
                        }

                        steering *= SteerMagnitude;
                        // Steering is added to the previous velocity, whose length is FlySpeed,
                        // before normalizing. With FlySpeed 10 and SteerMagnitude 1, each frame
                        // turns the heading only slightly, giving a curved path.
                        velocityDirection = (velocity + steering).normalized;
                        velocity = velocityDirection * _flyAbility.FlySpeed;
                        Move(velocityDirection, true);

                        // Periodically decide if player is aligned enough to shoot
                        if (currentTime - flyTime > FlyDuration)
                        {
                            if (hasSword)
                            {
                                // Player is aligned enough to shoot
                                if(transform.position.x > _player.transform.position.x - OffsetAim.x
                                    && transform.position.x < _player.transform.position.x + OffsetAim.x)
                                {
                                    // Entering the alignment window starts the fade into view,
                                    // even if the height or weapon checks below then stop the
                                    // shot.
                                    if(PhaseIn == false)
                                    {
                                        if (phaseRoutine != null)
                                        {
                                            StopCoroutine(phaseRoutine);
                                        }
                                        phaseRoutine = StartCoroutine(PhaseColor(true));
                                    }
                                    // and is directly above
                                    if (transform.position.y > OffsetAim.y + _player.transform.position.y)
                                    {
                                        // and can shoot
                                        if (_shootAbility
                                            && _shootAbility.CurrentWeapon
                                            && _shootAbility.CurrentWeapon.WeaponState.CurrentState == Weapon.WeaponStates.WeaponIdle)
                                        {
                                            // A GroundLayer ray of exactly the distance to the
                                            // player checks whether terrain blocks the throw.
                                            ray2DGround = Physics2D.Raycast(transform.position,
                                                (_player.transform.position - transform.position),
                                                Vector3.Distance(transform.position, _player.transform.position),
                                                GroundLayer);

                                            // with nothing between 
                                            if (ray2DGround.collider == null)
                                            {
                                                // its ok to shoot
                                                behavior = AIBehavior.SHOOT;
                                            }

                                            // After any shot test the routine waits one extra
                                            // frame, whether or not it switched to SHOOT.
                                            yield return null;
                                        }
                                    }
                                }
                                else
                                {
                                    if (PhaseIn)
                                    {
                                        if (phaseRoutine != null)
                                        {
                                            StopCoroutine(phaseRoutine);
                                        }
                                        phaseRoutine = StartCoroutine(PhaseColor(false));
                                    }
                                }
                            }
                            else
                            {
                                // no sword, so go pick it up
                                behavior = AIBehavior.PICK_UP;
                            }
                        }

                        // Losing the target overrides any switch made above in the same frame,
                        // sending the vampire back to IDLE.
                        if (!DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer))
                        {
                            // Lost line of sigt
                            behavior = AIBehavior.IDLE;
                            idleTime = Time.time;
                        }
                        break;
                    case AIBehavior.TURN:
                        // Plays the turn trigger, waits TurnDuration, faces the player and returns
                        // to FLY.
                        _animator.SetTrigger(TurnAnim);
                        yield return new WaitForSeconds(TurnDuration);
                        FaceTarget(_player.transform.position);
                        behavior = AIBehavior.FLY;
                        break;
                    case AIBehavior.SHOOT:
                        SoundObjects[0].Stop();
                        SoundObjects[1].Play();
                        if (phaseRoutine != null)
                        {
                            StopCoroutine(phaseRoutine);
                        }
                        phaseRoutine = StartCoroutine(PhaseColor(true));

                        Move(Vector2.zero, true);
                        FaceTarget(_player.transform.position);
                        // The 180° term cancels the flip of a left-facing character. A target
                        // straight ahead gives 0° facing right, from atan2 of (1,0), and 180 + 180
                        // = 360°, the same as 0°, facing left with (-1,0).
                        float angle = _character.IsFacingRight ? 0f : 180f;
                        Vector2 direction = (_player.transform.position - _shootAbility.WeaponAttachment.position);
                        if (_shootAbility)
                        {
                            Quaternion rotation = Quaternion.AngleAxis(Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg + angle, Vector3.forward);
                            _shootAbility.CurrentWeapon.transform.rotation = rotation;
                        }
                        StartShoot();
                        // The sword counts as gone as soon as the shot starts; SHOOT then waits
                        // ShootDuration and ShootCooldown and always ends in PICK_UP.
                        hasSword = false;
                        PlayAnimation(hasSword, HasSwordAnim);
                        yield return new WaitForSeconds(ShootDuration);
                        StopShoot();
                        SoundObjects[0].Play();

                        yield return new WaitForSeconds(ShootCooldown);
                        behavior = AIBehavior.PICK_UP;
                        break;
                    case AIBehavior.PICK_UP:
                        // VampireSword is set only after the thrown sword dies, so while it is
                        // still flying this falls through to the one-second wait below, which
                        // restores the sword without a pickup.
                        if (VampireSword && VampireSword.gameObject.activeSelf)
                        {
                            _flyAbility.FlySpeed = PickupFlySpeed;
                            PlayAnimation(true, PickUpAnim);

                            Vector2 difference = VampireSword.transform.position - transform.position;
                            float distance = difference.magnitude;
                            Vector2 pickupDirection = difference.normalized;

                            Move(pickupDirection, true);

                            // A fixed 4-unit reach counts as touching the sword.
                            if (distance < 4f)
                            {
                                Move(Vector2.zero, true);
                                SoundObjects[2].Play();

                                VampireSword.Destroy();
                                hasSword = true;
                                PlayAnimation(hasSword, HasSwordAnim);
                                
                                PlayAnimation(false, PickUpAnim);
                                behavior = AIBehavior.FLY;
                                flyTime = Time.time;
                                // The heading is reset to an upward diagonal on the facing side,
                                // so flight resumes by climbing away instead of continuing toward
                                // the ground where the sword was.
                                if (_character.IsFacingRight)
                                {
                                    velocityDirection = new Vector2(1f, 1f).normalized;
                                }
                                else
                                {
                                    velocityDirection = new Vector2(-1f, 1f).normalized;
                                }
                                if (phaseRoutine != null)
                                {
                                    StopCoroutine(phaseRoutine);
                                }
                                phaseRoutine = StartCoroutine(PhaseColor(false));
                            }
                        }
                        else
                        {
                            Move(Vector2.zero, true);
                            yield return new WaitForSeconds(1.0f);
                            hasSword = true;
                            behavior = AIBehavior.FLY;
                            flyTime = Time.time;
                            if (phaseRoutine != null)
                            {
                                StopCoroutine(phaseRoutine);
                            }
                            phaseRoutine = StartCoroutine(PhaseColor(false));
                        }
                        break;
                }

                yield return null;
            }
        }

        protected virtual void OnDrawGizmosSelected()
        {
            DrawDetectionRadiusGizmo(Color.yellow, DetectRadius, DetectionOriginOffset);
        }

        /// <summary>
        /// Fades the sprite from its current color to the phase-in or phase-out color over
        /// PaseDuration seconds. PhaseIn and the sound parameter change at once; only the color
        /// fades. Starting from the current color lets an interrupted fade continue smoothly from
        /// where it stopped.
        /// </summary>
        private IEnumerator PhaseColor(bool InPhase)
        {
            Color StartColor = _spriteRenderer.color;
            float ElapsedTime = 0f;

            Color targetColor;
            if (InPhase)
            {
                PhaseIn = true;
                targetColor = PhaseInColor;
                SoundObjects[4].Play();
                SoundObjects[0].SetParameter("Visibility", 1.0f, false);
            }
            else
            {
                PhaseIn = false;
                targetColor = PhaseOutColor;
                SoundObjects[0].SetParameter("Visibility", 0.0f, false);
            }

            while (ElapsedTime < 1f)
            {
                // ElapsedTime is the lerp fraction. With PaseDuration 0.5 at 60 frames per second,
                // each frame adds about 0.033, giving about 30 frames. A zero duration makes the
                // float step infinite, which ends the loop after one frame.
                ElapsedTime += (Time.deltaTime * 1f / PaseDuration);
                _spriteRenderer.color = Color.Lerp(StartColor, targetColor, ElapsedTime);
                yield return new WaitForEndOfFrame();
            }

            // Snaps to the exact target color, since the last lerp step may not land on it.
            _spriteRenderer.color = targetColor;
            yield return null;
        }

        public void TCM_GetHitSound()
        {
            SoundObjects[3].Play();
        }
    }
}
