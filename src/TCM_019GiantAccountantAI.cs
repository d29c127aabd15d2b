/*
 * Drives a giant melee enemy as a coroutine state machine. It idles, walks forward at the player,
 * keeps a set distance, walks back to its start point, and after a melee swing stays stuck until
 * the player is on its facing side. Each loop pass runs one state's branch and changes state on
 * timers taken from Time.time and on radius, hole and raycast checks against the player. While
 * walking it casts a short ray ahead and kills any ice block it hits, and setup adds a second
 * damage component to its melee box so swings also damage ice blocks. Sound emitters are addressed
 * by list index, so SoundObjects needs at least four entries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.CorgiEngine;
using Cinemachine;
using FMODUnity;
using FMOD.Studio;

namespace SyviNo
{
    public class TCM_019GiantAccountantAI : TCM_EnemyAI
    {
        /// <summary>
        /// Loop states: IDLE waits for the player, CHASE walks forward toward them, ATTACK swings,
        /// STUCK holds after a swing, and SOCIALDISTANCING either keeps range or walks back to the
        /// start position.
        /// </summary>
        public enum AIBehavior
        {
            IDLE,
            SOCIALDISTANCING,
            CHASE,
            ATTACK,
            STUCK
        }
        public enum Direction
        {
            LEFT,
            RIGHT
        }

        public LayerMask playerLayer;
        [Header("Idle")]
        public float DetectRadius = 5f;
        public Vector3 DetectionOriginOffset = new(0f, 0f, 0f);
        public float IdleDuration = 1f;
        [Header("Social Distancing")]
        public float SocialDistanceDeadZone;
        /// <summary>
        /// Target distance kept during social distancing, with SocialDistanceDeadZone as the
        /// half-width of the hold band: with range 10 and dead zone 1 the giant backs off below 9,
        /// closes in above 11 and stands still between.
        /// </summary>
        public float SocialDistanceRange = 10f;
        public float WalkFrontSpeed = 10f;
        public float WalkBackSpeed = 5f;
        /// <summary>
        /// Distance given to DetectHole, with HoleRange as the horizontal offset of the check; a
        /// hole ahead ends a chase and, in social distancing, sends the giant back toward its
        /// start.
        /// </summary>
        public float HoleDetectDistance;
        /// <summary>
        /// Camera impulse fired together with each footstep sound.
        /// </summary>
        public CinemachineImpulseSource Walk;

        [Header("Chase")]
        public float DetectLineDistance = 5f;
        public float MinDirectionChangeDistance = 5f;
        public float HoleRange = 8f;
        public LayerMask IceBlockLayer;

        [Header("Attack")]
        public float MeleeDuration = 1f;
        /// <summary>
        /// Distance to the player below which CHASE switches to ATTACK and clears the chase gate.
        /// </summary>
        public float MeleeRadius = 1f;

        [Header("Stuck")]
        public float StuckDuration = 1f;
        public float StuckRecoveryDuration = 0.2f;
        public string StuckAnim = "Stuck";

        [Header("Sound Objects")]
        public List<StudioEventEmitter> SoundObjects;
        /// <summary>
        /// Set once the hit handler is added to OnHit, so a restarted routine doesn't subscribe it
        /// again and play the hit sound twice.
        /// </summary>
        protected bool HitSound;

        //  Private References
        protected GameObject _meleeBoxObj = null;

        protected AIBehavior behavior;
        /// <summary>
        /// Captured on every Initialization; the walk home targets its x and snaps onto it within
        /// 0.5 units.
        /// </summary>
        protected Vector3 _startLocation;

        /// <summary>
        /// Lets the melee box setup below run only on the first Initialization, so repeat calls
        /// don't stack more damage components; the start location above is still refreshed every
        /// time.
        /// </summary>
        bool StopInitialilzeTwice = false;
        protected override void Initialization()
        {
            base.Initialization();
            _startLocation = transform.position;

            if (StopInitialilzeTwice)
                return;
            StopInitialilzeTwice = true;

            // The melee box must exist here, because AddDamageBoxToMelee reads and extends its
            // components.
            _meleeBoxObj = _meleeAbility.ReturnDamageBox();
            AddDamageBoxToMelee();
        }

        protected override IEnumerator BehaviorRoutine()
        {
            yield return new WaitForFixedUpdate();

            behavior = AIBehavior.IDLE;

            Vector2 moveDirection = Vector2.right;
            Vector2 detectPoint = Vector2.right;

            float idleTime = Time.time;
            float meleeTime = Time.time;
            float stuckTime = Time.time;

            yield return new WaitUntil(() => _isInit);

            // Until activation the giant ignores knockback, its controller is paused and its melee
            // box is off; nothing in this class turns knockback immunity back off.
            ImmuneToKnockback(true);
            _controller.StopUpdate();
            StopMelee();

            SoundObjects[0].Stop();
            SoundObjects[1].Stop();
            SoundObjects[2].Stop();

            // The three looping emitters are silenced on every start so a restarted routine
            // doesn't carry over old sounds.
            if (!HitSound)
            {
                HitSound = true;
                _health.OnHit += TCM_GetHitSFX;
            }

            //  Detect player within radius to activate
            if (StartActivated)
                yield return new WaitUntil(() => DetectTargetRadius(DetectRadius, DetectionOriginOffset, playerLayer));
            else
                yield return new WaitUntil(() => IsActivated());
            // Reached once activation is met: the player inside DetectRadius when StartActivated
            // is set, otherwise IsActivated().
            _controller.StartUpdate();
            StopMelee();

            // A giant that starts facing left gets a left move direction and a forced negative x
            // scale so the sprite matches.
            if (!_character.IsFacingRight)
            {
                moveDirection = Vector2.left;
                Vector3 localScale = transform.localScale;
                localScale.x = -Mathf.Abs(localScale.x);
                transform.localScale = localScale;
            }

            // Gate for starting a chase from IDLE or SOCIALDISTANCING. It is cleared after a
            // melee-range swing or a dropped chase, and set again only when a ray from 5 units
            // below the giant, along its facing direction and DetectRadius long, hits the player
            // layer, so the player must come back in front of it.
            bool b_PlayerReturn = true;

            while (true)
            {
                // While deactivated the state is forced to IDLE and the giant held still, so
                // reactivation always starts from IDLE.
                if (!_isInit || !IsActivated())
                {
                    behavior = AIBehavior.IDLE;
                    Move(Vector2.zero);
                    yield return null;
                    continue;
                }

                float currentTime = Time.time;

                switch (behavior)
                {
                    case AIBehavior.IDLE:
                        Move(Vector2.zero);
                        // Needs both IdleDuration since idleTime and the gate; the idle timer is
                        // restarted when the walk home ends.
                        if (currentTime - idleTime > IdleDuration && b_PlayerReturn)
                        {
                            if (DetectTargetRadius(DetectRadius, DetectionOriginOffset, playerLayer))
                            {
                                _animator.SetFloat("FrontBack", 1);
                                behavior = AIBehavior.CHASE;
                                _horizontalMovement.MovementSpeed = WalkFrontSpeed;
                            }
                        }

                        // Re-arms the chase gate while idle; see b_PlayerReturn for how this ray
                        // is placed.
                        detectPoint = transform.position;
                        detectPoint.y -= 5;

                        if (_character.IsFacingRight)
                        {
                            if (Physics2D.Raycast(detectPoint, Vector2.right, DetectRadius, playerLayer))
                                b_PlayerReturn = true;
                        }
                        else
                        {
                            if (Physics2D.Raycast(detectPoint, Vector2.left, DetectRadius, playerLayer))
                                b_PlayerReturn = true;
                        }
                        break;

                    case AIBehavior.SOCIALDISTANCING:
                        // Keeping distance needs the player in the radius, no hole ahead and the
                        // gate set; otherwise the else branch walks home.
                        if ((DetectTargetRadius(DetectRadius, DetectionOriginOffset, playerLayer) && !DetectHole(true, false, new Vector2(HoleRange, 0f), HoleDetectDistance)) && b_PlayerReturn)
                        {
                            // idleTime is restarted when STUCK ends, so for IdleDuration afterward
                            // the giant keeps its distance before it may chase again.
                            if (currentTime - idleTime > IdleDuration)
                            {
                                if (DetectTargetRadius(DetectRadius, DetectionOriginOffset, playerLayer))
                                {
                                    behavior = AIBehavior.CHASE;
                                    _horizontalMovement.MovementSpeed = WalkFrontSpeed;
                                    _animator.SetFloat("FrontBack", 1);
                                    moveDirection = Vector2.zero;
                                } else
                                {
                                    if(transform.position.x > _startLocation.x)
                                    {
                                        moveDirection = Vector2.left;
                                    }
                                    else
                                    {
                                        moveDirection = Vector2.right;
                                    }
                                }
                            }
                            else
                            {
                                // Uses the full distance including height, while the branches
                                // below choose a side by x alone.
                                float distance = Vector3.Distance(transform.position, _player.transform.position);
                                float deadZone = SocialDistanceDeadZone;
                                // Distance is kept only while the player is on the facing side;
                                // backing off walks backward without turning, at WalkBackSpeed
                                // with FrontBack at 0.
                                if (_player.transform.position.x > transform.position.x && _character.IsFacingRight)
                                {
                                    if (distance < SocialDistanceRange - deadZone)
                                    {
                                        _animator.SetFloat("FrontBack", 0);
                                        _horizontalMovement.MovementSpeed = WalkBackSpeed;
                                        moveDirection = Vector2.left;
                                        Move(moveDirection);

                                        Vector2 origin = transform.position + DetectionOriginOffset;
                                        Debug.DrawRay(origin, Vector2.left * 5, Color.magenta);
                                        // An ice block within 5 units ahead is killed outright so
                                        // it can't block the walk; the hit object must carry
                                        // TCM_Health. The same check follows every walking move in
                                        // this routine.
                                        if (Physics2D.Raycast(origin, Vector2.left, 5, IceBlockLayer))
                                            Physics2D.Raycast(origin, Vector2.left, 5, IceBlockLayer).collider.gameObject.GetComponent<TCM_Health>().Kill();
                                    }
                                    else if (distance > SocialDistanceRange + deadZone)
                                    {
                                        _animator.SetFloat("FrontBack", 1);
                                        _horizontalMovement.MovementSpeed = WalkFrontSpeed;
                                        moveDirection = Vector2.right;
                                        Move(moveDirection);

                                        Vector2 origin = transform.position + DetectionOriginOffset;
                                        Debug.DrawRay(origin, Vector2.right * 5, Color.magenta);
                                        if (Physics2D.Raycast(origin, Vector2.right, 5, IceBlockLayer))
                                            Physics2D.Raycast(origin, Vector2.right, 5, IceBlockLayer).collider.gameObject.GetComponent<TCM_Health>().Kill();
                                    }
                                    else
                                    {
                                        // Inside the dead zone the giant stands in place.
                                        Move(Vector2.zero, true);
                                    }
                                }
                                else if (_player.transform.position.x < transform.position.x && !_character.IsFacingRight)
                                {
                                    if (distance < SocialDistanceRange - deadZone)
                                    {
                                        _animator.SetFloat("FrontBack", 0);
                                        _horizontalMovement.MovementSpeed = WalkBackSpeed;
                                        moveDirection = Vector2.right;
                                        Move(moveDirection);

                                        Vector2 origin = transform.position + DetectionOriginOffset;
                                        Debug.DrawRay(origin, Vector2.right * 5, Color.magenta);
                                        if (Physics2D.Raycast(origin, Vector2.right, 5, IceBlockLayer))
                                            Physics2D.Raycast(origin, Vector2.right, 5, IceBlockLayer).collider.gameObject.GetComponent<TCM_Health>().Kill();
                                    }
                                    else if (distance > SocialDistanceRange + deadZone)
                                    {
                                        _animator.SetFloat("FrontBack", 1);
                                        _horizontalMovement.MovementSpeed = WalkFrontSpeed;

                                        moveDirection = Vector2.left;
                                        Move(moveDirection);

                                        Vector2 origin = transform.position + DetectionOriginOffset;
                                        Debug.DrawRay(origin, Vector2.left * 5, Color.magenta);
                                        if (Physics2D.Raycast(origin, Vector2.left, 5, IceBlockLayer))
                                            Physics2D.Raycast(origin, Vector2.left, 5, IceBlockLayer).collider.gameObject.GetComponent<TCM_Health>().Kill();
                                    }
                                    else
                                    {
                                        _animator.SetFloat("FrontBack", 0.5f);
                                        Move(Vector2.zero, true);
                                    }
                                }
                                else
                                {
                                    // With the player behind or level on x, control returns to
                                    // CHASE, which turns that into an attack.
                                    behavior = AIBehavior.CHASE;
                                    _horizontalMovement.MovementSpeed = WalkFrontSpeed;
                                    _animator.SetFloat("FrontBack", 1);
                                }
                            }
                        }
                        else
                        {
                            // Walk home: the direction points from the current x toward the start
                            // x.
                            if (transform.position.x > _startLocation.x)
                            {
                                moveDirection = Vector2.left;
                            }
                            else
                            {
                                moveDirection = Vector2.right;
                            }

                            // Facing is not changed here, so the walk home is a forward walk at
                            // WalkFrontSpeed when already facing that way and a slower backward
                            // walk otherwise.
                            if ((_character.IsFacingRight && moveDirection == Vector2.right) || (!_character.IsFacingRight && moveDirection == Vector2.left))
                            {
                                _animator.SetFloat("FrontBack", 1);
                                _horizontalMovement.MovementSpeed = WalkFrontSpeed;

                                Vector2 origin = transform.position + DetectionOriginOffset;
                                Debug.DrawRay(origin, moveDirection * 5, Color.magenta);
                                if (Physics2D.Raycast(origin, moveDirection, 5, IceBlockLayer))
                                    Physics2D.Raycast(origin, moveDirection, 5, IceBlockLayer).collider.gameObject.GetComponent<TCM_Health>().Kill();
                            }
                            else
                            {
                                _animator.SetFloat("FrontBack", 0);
                                _horizontalMovement.MovementSpeed = WalkBackSpeed;

                                Vector2 origin = transform.position + DetectionOriginOffset;
                                Debug.DrawRay(origin, moveDirection * 5, Color.magenta);
                                if (Physics2D.Raycast(origin, moveDirection, 5, IceBlockLayer))
                                    Physics2D.Raycast(origin, moveDirection, 5, IceBlockLayer).collider.gameObject.GetComponent<TCM_Health>().Kill();
                            }
                            // Within 0.5 units of home, x snaps onto the start position, the state
                            // goes IDLE and the idle timer restarts; the zeroed direction makes
                            // the Move below stop it.
                            if (Mathf.Abs(transform.position.x - _startLocation.x) < 0.5f)
                            {
                                behavior = AIBehavior.IDLE;
                                Vector3 position = transform.position;
                                position.x = _startLocation.x;
                                transform.position = position;
                                moveDirection = Vector2.zero;
                                idleTime = Time.time;
                            }
                            

                            Move(moveDirection);

                            // The same forward ray as in IDLE lets the player re-arm the gate
                            // during the walk home.
                            detectPoint = transform.position;
                            detectPoint.y -= 5;

                            if (_character.IsFacingRight)
                            {
                                if (Physics2D.Raycast(detectPoint, Vector2.right, DetectRadius, playerLayer))
                                    b_PlayerReturn = true;
                            }
                            else
                            {
                                if (Physics2D.Raycast(detectPoint, Vector2.left, DetectRadius, playerLayer))
                                    b_PlayerReturn = true;
                            }
                        }
                        
                        break;

                    case AIBehavior.CHASE:
                        // CHASE only advances toward a player in front; it never turns the giant
                        // around.
                        detectPoint = _player.transform.position;

                        if (detectPoint.x > transform.position.x && _character.IsFacingRight)
                        {
                            moveDirection = Vector2.right;
                            Move(moveDirection);

                            Vector2 origin = transform.position + DetectionOriginOffset;
                            Debug.DrawRay(origin, Vector2.right * 5, Color.magenta);
                            if (Physics2D.Raycast(origin, Vector2.right, 5, IceBlockLayer))
                                Physics2D.Raycast(origin, Vector2.right, 5, IceBlockLayer).collider.gameObject.GetComponent<TCM_Health>().Kill();
                        }
                        else if (detectPoint.x < transform.position.x && !_character.IsFacingRight)
                        {
                            moveDirection = Vector2.left;
                            Move(moveDirection);

                            Vector2 origin = transform.position + DetectionOriginOffset;
                            Debug.DrawRay(origin, Vector2.left * 5, Color.magenta);
                            if (Physics2D.Raycast(origin, Vector2.left, 5, IceBlockLayer))
                                Physics2D.Raycast(origin, Vector2.left, 5, IceBlockLayer).collider.gameObject.GetComponent<TCM_Health>().Kill();
                        }
                        else
                        {
                            // A player behind or level on x starts an attack at once, without
                            // clearing the gate, and raises FaceBack.
                            SoundObjects[0].Play();
                            behavior = AIBehavior.ATTACK;
                            meleeTime = Time.time;
                            _animator.SetBool("FaceBack", true);
                        }


                        // Checked after the branch above, so inside MeleeRadius the attack also
                        // clears the gate, and the giant won't chase again until the player
                        // re-enters its forward ray.
                        if (Vector2.Distance(transform.position, _player.transform.position) < MeleeRadius)
                        {
                            SoundObjects[0].Play();
                            behavior = AIBehavior.ATTACK;
                            b_PlayerReturn = false;
                            meleeTime = Time.time;
                        }
                        else if (behavior == AIBehavior.CHASE && (Vector2.Distance(transform.position, _player.transform.position) > DetectRadius || DetectHole(true, false, new Vector2(HoleRange, 0f), HoleDetectDistance)))
                        {
                            b_PlayerReturn = false;
                            behavior = AIBehavior.SOCIALDISTANCING;
                        }
                            
                        break;

                    case AIBehavior.ATTACK:
                        // Each frame of the swing re-sends the stuck animation flag and StartMelee
                        // while holding still. After MeleeDuration the melee box is turned off,
                        // the Damage trigger is cleared and STUCK begins with the stuck sound's
                        // parameter at 2.
                        PlayAnimation(true, StuckAnim);
                        StartMelee();
                        Move(Vector2.zero, true);
                        if (currentTime - meleeTime > MeleeDuration)
                        {
                            _animator.ResetTrigger("Damage");
                            StopMelee();
                            behavior = AIBehavior.STUCK;
                            SoundObjects[1].Play();
                            SoundObjects[1].SetParameter("019_Stuck", 2);
                            stuckTime = Time.time;
                        }

                        break;

                    case AIBehavior.STUCK:
                        Move(Vector2.zero, true);
                        // The player's side is found by x alone; FaceBack is raised while they are
                        // behind the giant.
                        Vector2 faceDirection = _player.transform.position.x < transform.position.x ? Vector2.left : Vector2.right;
                        PlayAnimation(true, StuckAnim);
                        if (faceDirection == Vector2.right && !_character.IsFacingRight || faceDirection == Vector2.left && _character.IsFacingRight)
                        {
                            _animator.SetBool("FaceBack", true);
                        }
                        // Leaving needs both StuckDuration elapsed and the player on the facing
                        // side, so a player who stays behind keeps the giant stuck. The recovery
                        // wait pauses the whole routine, including the activation check at the top
                        // of the loop.
                        if (currentTime - stuckTime >= StuckDuration)
                        {
                            if (faceDirection == Vector2.right && _character.IsFacingRight || faceDirection == Vector2.left && !_character.IsFacingRight)
                            {
                                _animator.SetBool("FaceBack", false);
                                PlayAnimation(false, StuckAnim);
                                SoundObjects[1].SetParameter("019_Stuck", 0);
                                yield return new WaitForSeconds(StuckRecoveryDuration);
                                behavior = AIBehavior.SOCIALDISTANCING;
                                SoundObjects[1].Stop();
                                idleTime = Time.time;

                            }
                        }

                        break;

                    default:
                        break;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Added to the health component's OnHit once at startup; plays emitter 3.
        /// </summary>
        public void TCM_GetHitSFX()
        {
            SoundObjects[3].Play();
        }

        /// <summary>
        /// Plays the footstep emitter and fires the Walk camera impulse together.
        /// </summary>
        public void FootStepsSound()
        {
            SoundObjects[2].Play();
            Walk.GenerateImpulse();
        }

        protected virtual void OnDrawGizmosSelected()
        {
            // Draws the activation radius around the offset origin when the object is selected in
            // the editor.
            DrawDetectionRadiusGizmo(Color.yellow, DetectRadius, DetectionOriginOffset);

        }

        /// <summary>
        /// Needs the melee box to already carry a TCM_DamageOnTouch. Its knockback, invincibility
        /// and freeze-frame settings are copied onto a second one that targets IceBlockLayer with a
        /// fixed 100 damage, so each swing also damages ice blocks while the original component
        /// keeps its own targets.
        /// </summary>
        void AddDamageBoxToMelee()
        {
            //  find damage on touch in melee box
            TCM_DamageOnTouch touch = _meleeBoxObj.GetComponent<TCM_DamageOnTouch>();

            //  add damage on touch 
            TCM_DamageOnTouch addTouch = _meleeBoxObj.AddComponent<TCM_DamageOnTouch>();

            //  copy variables
            addTouch.TargetLayerMask = IceBlockLayer;
            addTouch.DamageCaused = 100;
            addTouch.DamageCausedKnockbackType = touch.DamageCausedKnockbackType;
            addTouch.DamageCausedKnockbackForce = touch.DamageCausedKnockbackForce;
            addTouch.InvincibilityDuration = touch.InvincibilityDuration;
            addTouch.FreezeFramesOnHitDuration = touch.FreezeFramesOnHitDuration;
        }
    }
}
