/*
 * Runs a hidden enemy that appears at one of the LeapPoints, hops across in time with an outside
 * beat, then vanishes. In IDLE its sprite and collider are off. When the player is within
 * DetectRadius, it moves to the point GetFurthestPoint returns for the player position, shows
 * itself, and hops once per beat toward the point GetFurthestPoint returns for its new position.
 * Beats arrive only through JumpOnBeat, which sets bJump; without it the dancer waits at its first
 * hop. SoundObjects needs emitter 0 for waiting and emitter 1 for jumping, with the Airborne
 * parameter.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using MoreMountains.Feedbacks;
using FMODUnity;

namespace SyviNo
{
    public class TCM_031LionDancerAI : TCM_EnemyAI
    {
        public enum AIBehavior
        {
            IDLE, LEAP
        };

        /// <summary>
        /// BehaviorRoutine overwrites this with IDLE at its start, so the dancer begins hidden.
        /// </summary>
        protected AIBehavior behavior = AIBehavior.LEAP;

        [Header("Detection")]
        public float DetectRadius = 70f;
        public Vector3 DetectionOriginOffset = new Vector3(0f, 0f, 0f);
        public LayerMask TargetLayer;

        [Header("Leap")]
        public Transform[] LeapPoints;
        public float leapDelay = 0.3f;
        public string LeapAnim = "Leap";

        
        [Header("Appear Disappear Feedback")]
        public MMFeedbacks AppearDisappearFeedback;

        
        /// <summary>
        /// Set in IDLE just before switching to LEAP, which first teleports here.
        /// </summary>
        private Transform startingPoint;
        /// <summary>
        /// Beat flag raised by JumpOnBeat and consumed by the hop loops.
        /// </summary>
        protected bool bJump;

        [Header("Sound Objects")]
        public List<StudioEventEmitter> SoundObjects;

        protected override void Initialization()
        {
            base.Initialization();
            // The feedback is optional and is initialized only when assigned.
            if (AppearDisappearFeedback)
                AppearDisappearFeedback.Initialization(gameObject);
        }

        protected override IEnumerator BehaviorRoutine()
        {
            yield return new WaitForFixedUpdate();
            behavior = AIBehavior.IDLE;

            yield return new WaitUntil(delegate {
                return _isInit;
            });

            Vector2 moveDirection = Vector2.right;
            Vector2 currentPlayerDirection = Vector2.right;
            _controller.StopUpdate();

            // Turns LeapAnim off before the activation wait.
            PlayAnimation(false, LeapAnim);

            if (StartActivated)
                yield return new WaitUntil(delegate { return DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer); });
            else
                yield return new WaitUntil(delegate { return IsActivated(); });
            _controller.StartUpdate();

            while (true)
            {
                float idleTime = Time.time;
                switch (behavior)
                {
                    case AIBehavior.IDLE:
                        // The collider is disabled along with the sprite, so an idle dancer is
                        // neither shown nor collides.
                        Move(Vector2.zero);
                        if(_spriteRenderer)
                            _spriteRenderer.enabled = false ;
                        if (_boxCollider)
                            _boxCollider.enabled = false;
                        if (DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer))
                        {
                            // The start point is fixed once per appearance, from the player
                            // position at detection time.
                            startingPoint = GetFurthestPoint(LeapPoints, _player.transform.position);
                            behavior = AIBehavior.LEAP;
                        }
                        break;

                    case AIBehavior.LEAP:
                        // Teleports first; one frame passes before the direction is read, and
                        // another before the dancer is shown and the feedback plays at the new
                        // spot.
                        transform.position = startingPoint.position;
                        
                        yield return null;
                        // Direction toward the player: with the player at x=12 and the dancer at
                        // x=2, normalized x is positive, giving Vector2.right.
                        moveDirection = (_player.transform.position - transform.position).normalized.x > 0 ? Vector2.right : Vector2.left;
                        FaceTarget(_player.transform.position);
                        yield return null;
                        AppearDisappearFeedback?.PlayFeedbacks(transform.position, transform.localScale);
                        // The end point is resolved from the post-teleport position.
                        Transform EndingLocale = GetFurthestPoint(LeapPoints, transform.position);
                        if (_spriteRenderer)
                            _spriteRenderer.enabled = true;
                        if (_boxCollider)
                            _boxCollider.enabled = true;
                        // Drops any beat that arrived while hidden, so the first hop waits for a
                        // fresh one.
                        bJump = false;

                        // Hops until the dancer's x passes the end point in the move direction; if
                        // the end lies on the other side, no hop runs and the dancer goes straight
                        // back to IDLE.
                        if(moveDirection == Vector2.right)
                            while (transform.position.x < EndingLocale.position.x)
                            {                    
                                SoundObjects[0].Play();
                                Move(Vector2.zero);
                                // Blocks until JumpOnBeat sets bJump; emitter 0 plays during the
                                // wait and stops on the beat.
                                yield return new WaitUntil(delegate { return bJump; });
                                SoundObjects[0].Stop();
                                SoundObjects[1].Play();
                                SoundObjects[1].SetParameter("Airborne", 1.0f, false);
                                PlayAnimation(true, LeapAnim);
                                // Jump() fires leapDelay seconds after the beat, with LeapAnim
                                // already on.
                                yield return new WaitForSeconds(leapDelay);
                                Jump();
                                yield return null;
                                // bJump is cleared on every airborne frame, so beats during a hop
                                // are discarded and the next hop needs a beat after landing.
                                do
                                {
                                    bJump = false;
                                    Move(moveDirection);
                                    yield return new WaitForEndOfFrame();
                                } while (!IsGrounded() );
                                Move(Vector2.zero);
                                // On landing, movement and forces are reset, then Airborne and the
                                // leap animation are cleared.
                                ResetForces();
                                SoundObjects[1].SetParameter("Airborne", 0f, false);
                                PlayAnimation(false, LeapAnim);
                                yield return null;
                            }
                        else
                            while (transform.position.x > EndingLocale.position.x)
                            {
                                SoundObjects[0].Play();
                                Move(Vector2.zero);
                                yield return new WaitUntil(delegate { return bJump; });
                                SoundObjects[0].Stop();
                                SoundObjects[1].Play();
                                SoundObjects[1].SetParameter("Airborne", 1.0f, false);
                                PlayAnimation(true, LeapAnim);
                                yield return new WaitForSeconds(leapDelay);
                                Jump();
                                yield return null;
                                do
                                {
                                    bJump = false;
                                    Move(moveDirection);
                                    yield return new WaitForEndOfFrame();
                                } while (!IsGrounded() );
                                Move(Vector2.zero);
                                ResetForces();
                                SoundObjects[1].SetParameter("Airborne", 0f, false);
                                PlayAnimation(false, LeapAnim);
                                yield return null;
                            }
                        // Back in IDLE the dancer is hidden on the next pass; the feedback plays
                        // at the end position just before that.
                        behavior = AIBehavior.IDLE;
                        AppearDisappearFeedback?.PlayFeedbacks(transform.position, transform.localScale);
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
        /// Only sets the flag, so several calls before a hop count as one beat.
        /// </summary>
        public void JumpOnBeat()
        {
            bJump = true;
        }
    }
}
