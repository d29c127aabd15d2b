/*
 * Runs a werewolf enemy as a coroutine state machine with three states: idle, transform and
 * attack. It stays dormant until the player is in range or it is activated, then idles. Once
 * IdleDuration has passed and a target is inside DetectRadius, it transforms and then makes up to
 * AttackCount teleport strikes. Each strike vanishes, reappears AttackDistance to one side of the
 * player, waits and melees for AttackDuration. After the last strike it teleports to the resting
 * point closest to the player and idles again. If the player has moved out of range by the time a
 * strike would start, it snaps back to its start position instead.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace SyviNo
{
    /// <summary>
    /// An AI werewolf that is permenantly in star state... except when they are not
    /// triggered when the player gets too close, and TP'ed around player.
    /// </summary>

    public class TCM_036WerewolfAI : TCM_EnemyAI
    {
        public enum AIBehavior
        {
            IDLE,
            TRANSFORM,
            ATTACK
        }
        /// <summary>
        /// Layers passed to DetectTargetRadius, both for waking up and for leaving idle.
        /// </summary>
        public LayerMask TargetLayer;

        [Header("Detection")]
        public float DetectRadius = 5.0f;
        public Vector3 DetectionOriginOffset = new Vector3(0.0f, 0.0f, 0.0f);

        [Header("Idle")]
        public float IdleDuration = 3.0f;

        [Header("Transform")]
        public float TransformDuration = 1.0f;
        public string TransformAnim = "Transform";

        [Header("Teleport")]
        public float TeleportDuration = 1.0f;
        public string TeleportAnim = "Teleport";
        /// <summary>
        /// Candidate end points for an attack cycle; GetClosestPoint picks the one nearest the
        /// player's position at that moment.
        /// </summary>
        public Transform[] RestingArea;
        public MMFeedbacks GroundTeleportFeedback;
        public MMFeedbacks AttackPuffVFX;

        [Header("Attack")]
        public int AttackCount = 3;
        public float AttackDuration = 1.0f;
        /// <summary>
        /// Used twice: as the horizontal gap between the player and the teleport point, and as
        /// extra range allowed for every strike after the first.
        /// </summary>
        public float AttackDistance = 10.0f;

        [Header("Sound Objects")]
        public List<FMODUnity.StudioEventEmitter> SoundObjects;

        protected AIBehavior behavior = AIBehavior.IDLE;
        /// <summary>
        /// Return point used when a strike is cancelled because the player is out of range.
        /// </summary>
        protected Vector3 _startPos = Vector3.zero;

        protected override void Initialization()
        {
            base.Initialization();

            // Set again inside BehaviorRoutine after movement is zeroed, which gives the position
            // the werewolf actually starts from.
            _startPos = transform.position;

            // The outer check skips initializing a feedback reference left unassigned in the
            // inspector.
            if (AttackPuffVFX)
            {
                AttackPuffVFX?.Initialization(gameObject);
            }
            if (GroundTeleportFeedback)
            {
                GroundTeleportFeedback?.Initialization(gameObject);
            }
        }

        protected override IEnumerator BehaviorRoutine()
        {
            yield return new WaitForFixedUpdate();

            int attackNum = 0;
            Vector3 teleportPoint = Vector3.zero;

            behavior = AIBehavior.IDLE;

            // Waits for base initialization so that _controller, _animator and _player are ready
            // before the state machine touches them.
            yield return new WaitUntil(() => _isInit);
            ImmuneToKnockback(false);
            GravityActive(true);
            PlayAnimation(false, TeleportAnim);

            float idleTime = Time.time;
            float meleeTime = Time.time;
            float currentTime = Time.time;

            // Movement is cleared before the start position is recorded again, so the point it
            // returns to is where it stood, not a point it was drifting toward.
            Move(Vector2.zero, true);
            _startPos = transform.position;

            // Stops controller updates while the werewolf is dormant; they resume only after the
            // detection or activation wait below completes.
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
            SoundObjects[2].Play();

            while (true)
            {
                currentTime = Time.time;
                switch (behavior)
                {
                    case AIBehavior.IDLE:
                        ImmuneToKnockback(false);
                        GravityActive(true);
                        // Both conditions must hold. A target in range during the first
                        // IdleDuration seconds after a cycle is ignored, and once the time has
                        // passed the werewolf still waits for a target.
                        if (currentTime - idleTime > IdleDuration && DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer))
                        {
                            behavior = AIBehavior.TRANSFORM;
                            // The strike counter is reset here so each transform begins a fresh
                            // run of AttackCount strikes.
                            attackNum = 0;
                        }
                        break;
                    case AIBehavior.TRANSFORM:
                        ImmuneToKnockback(true);
                        SoundObjects[2].Stop();
                        SoundObjects[3].Play();
                        _animator.SetTrigger(TransformAnim);
                        // TRANSFORM lasts one pass: it fires the animator trigger, waits
                        // TransformDuration and hands over to ATTACK.
                        yield return new WaitForSeconds(TransformDuration);
                        behavior = AIBehavior.ATTACK;
                        break;
                    case AIBehavior.ATTACK:
                        ImmuneToKnockback(true);
                        GravityActive(false);
                        PlayAnimation(true, TeleportAnim);
                        AttackPuffVFX?.PlayFeedbacks(transform.position, transform.localScale, 1.0f);
                        // Vanish first. Knockback immunity and gravity off keep the hidden body
                        // from being pushed or from falling during the TeleportDuration wait.
                        Disappear(transform.position, TeleportDuration);
                        yield return new WaitForSeconds(TeleportDuration);

                        // Range check. With DetectRadius 5 and AttackDistance 10, the first strike
                        // needs the player within 5 units, but later strikes allow 15, because the
                        // werewolf has just been placed 10 units from the player.
                        if (Vector3.Distance(transform.position, _player.transform.position) < DetectRadius + (attackNum > 0 ? AttackDistance : 0f))
                        {
                            teleportPoint = GetLocationNearPlayer();
                            transform.position = teleportPoint;
                            // Faces the player before reappearing, so the melee started below
                            // points at them.
                            FaceTarget(_player.transform.position);
                            AttackPuffVFX?.PlayFeedbacks(teleportPoint, transform.localScale, 1.0f);
                            Appear(teleportPoint, teleportPoint, TeleportDuration);
                            GravityActive(false);
                            currentTime = Time.time;
                            meleeTime = Time.time;
                            SoundObjects[0].Play();
                            // Wind-up lasting TeleportDuration after reappearing. Immunity and
                            // gravity are set again every frame so nothing changes them before the
                            // swing.
                            while (currentTime - meleeTime < TeleportDuration)
                            {
                                currentTime = Time.time;
                                ImmuneToKnockback(true);
                                GravityActive(false);
                                yield return null;
                            }

                            StartMelee();
                            meleeTime = Time.time;

                            // Melee phase: forces and movement are zeroed every frame until
                            // AttackDuration has passed, which keeps the werewolf pinned in the
                            // air while the melee ability runs.
                            while (true)
                            {
                                currentTime = Time.time;
                                if (currentTime - meleeTime > AttackDuration)
                                {
                                    attackNum++;
                                    StopMelee();
                                    // StopMelee is followed by a frame wait before forces are
                                    // reset, so the reset happens after the end of the melee.
                                    yield return new WaitForEndOfFrame();
                                    ResetForces();
                                    Move(Vector2.zero, true);
                                    GravityActive(false);

                                    // With AttackCount 3, attackNum goes 1 and 2 here, looping
                                    // back into ATTACK, and reaches 3 on the third strike, which
                                    // ends the cycle.
                                    if (attackNum < AttackCount)
                                    {
                                        // Teleport near player
                                        behavior = AIBehavior.ATTACK;
                                        teleportPoint = GetLocationNearPlayer();

                                        yield return null;
                                        ResetForces();
                                        Move(Vector2.zero, true);
                                        GravityActive(false);
                                    }
                                    else
                                    {
                                        PlayAnimation(false, TeleportAnim);
                                        behavior = AIBehavior.IDLE;
                                        SoundObjects[2].Play();
                                        // Teleport to resting area
                                        teleportPoint = GetClosestPoint(RestingArea, _player.transform.position).position;

                                        yield return null;
                                        Move(Vector2.zero, true);
                                        GravityActive(false);
                                        AttackPuffVFX?.PlayFeedbacks(transform.position, transform.localScale, 1.0f);
                                        Disappear(transform.position, TeleportDuration);
                                        yield return new WaitForSeconds(TeleportDuration);
                                        // The extra half second keeps the werewolf invisible a
                                        // little longer than the vanish effect before it lands at
                                        // the resting point.
                                        yield return new WaitForSeconds(0.5f);
                                        transform.position = teleportPoint;
                                        FaceTarget(_player.transform.position);
                                        Appear(teleportPoint, teleportPoint, TeleportDuration);
                                        GroundTeleportFeedback?.PlayFeedbacks(teleportPoint, transform.localScale, 1.0f);
                                        yield return new WaitForSeconds(TeleportDuration);
                                        // Restarts the idle timer only after the landing effect
                                        // finishes, so the next IdleDuration is counted from then.
                                        idleTime = Time.time;
                                    }
                                    break;
                                }
                                else
                                {
                                    ResetForces();
                                    Move(Vector2.zero, true);
                                    GravityActive(false);
                                }
                                yield return null;
                            }
                        }
                        else
                        {
                            PlayAnimation(false, TeleportAnim);
                            behavior = AIBehavior.IDLE;
                            SoundObjects[2].Play();
                            // Teleport to resting area
                            transform.position = _startPos;
                            Appear(_startPos, _startPos, TeleportDuration);
                            GroundTeleportFeedback?.PlayFeedbacks(_startPos, transform.localScale, 1.0f);
                            yield return new WaitForSeconds(TeleportDuration);
                            idleTime = Time.time;
                        }
                        break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Returns a point AttackDistance to one side of the player, at the player's height and
        /// depth. It tries the first wall check, then the second. If both report a wall, it returns
        /// the werewolf's current position, so the strike happens where it already is.
        /// </summary>
        protected Vector3 GetLocationNearPlayer()
        {
            Vector3 teleportPoint = transform.position;
            TCM_Player player = _player.GetComponent<TCM_Player>();
            bool leftWall = player.DetectWall(false, true, Vector2.zero, AttackDistance, "");
            bool rightWall = player.DetectWall(true, false, Vector2.zero, AttackDistance, "");

            // The x offset depends on the sign of the player's localScale.x. For example, a player
            // at x 0 with positive scale and AttackDistance 10 gives x -10 in this branch and x 10
            // in the next.
            if (!leftWall)
            {
                // init teleport in front of player
                teleportPoint = player.transform.position;

                // face the aligned on left
                if (player.transform.localScale.x > 0f)
                {
                    teleportPoint.x -= AttackDistance;
                }
                else
                {
                    teleportPoint.x += AttackDistance;
                }
            }
            else if (!rightWall)
            {
                // init teleport in front of player
                teleportPoint = player.transform.position;

                // faced aligned right
                if (player.transform.localScale.x > 0f)
                {
                    teleportPoint.x += AttackDistance;
                }
                else
                {
                    teleportPoint.x -= AttackDistance;
                }
            }
            return teleportPoint;
        }

        protected virtual void OnDrawGizmosSelected()
        {
            DrawDetectionRadiusGizmo(Color.yellow, DetectRadius, DetectionOriginOffset);
        }

        /// <summary>
        /// Plays entry 1 of SoundObjects; it needs at least two emitters in the list.
        /// </summary>
        public void TCM_GetHitSound()
        {
            SoundObjects[1].Play();
        }
    }
}
