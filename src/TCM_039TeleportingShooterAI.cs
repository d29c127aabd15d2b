/*
 * Drives a hovering enemy through two states. In IDLE it waits out IdleDuration; in SHOOT it plays
 * the suitcase animation, turns toward the player and fires several times. It then instantiates a
 * BreifCase object, moves sideways in its facing direction and rises back up, all in one pass
 * before returning to IDLE. Scale is doubled while shooting and halved afterwards, based on the
 * first scale seen in Initialization. SoundObjects is read by indexes 0 to 4, so the list needs
 * five entries.
 */
using FMODUnity;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SyviNo
{
    public class TCM_039TeleportingShooterAI : TCM_EnemyAI
    {
        [Header("Detection")]
        public float DetectRadius = 5f;
        public Vector3 DetectionOriginOffset = new Vector3(0, 0, 0);
        public LayerMask TargetLayer;
        public LayerMask GroundLayer;

        [Header("Idle")]
        public float IdleHeight = 10f;
        public float WaitExplosionBeforeMove = 1f;
        public float IdleDuration = 3f;

        [Header("Enter Suitcase")]
        public string SuitcaseAnim = "Suitcase";
        public float SuitcaseDuration = 1f;

        [Header("Shoot")]
        public int ShootCount = 3;
        public float ShootDuration = 1f;
        public float ShootSelfDuration = 2f;
        public float RotationSpeed = 360;
        /// <summary>
        /// Random extra angle in degrees, picked per shot between x and y and added to the aim.
        /// </summary>
        public Vector2 ShootAngleRange;

        [Header("Sound Objects")]
        public List<StudioEventEmitter> SoundObjects;

        public GameObject BreifCase;

        /// <summary>
        /// Zero means the scale has not been captured yet.
        /// </summary>
        private Vector3 StartLocalScale = Vector3.zero;
        private Vector3 shootSize = Vector3.zero;
        public enum AIBehavior { IDLE, SHOOT }

        protected AIBehavior behavior;

        /// <summary>
        /// Capturing only once keeps a later Initialization, possibly run while enlarged, from
        /// taking the doubled scale as its base. A start scale of (1, 1, 1) gives a shooting scale
        /// of (2, 2, 2).
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();
            if (StartLocalScale == Vector3.zero)
            {
                StartLocalScale = transform.localScale;
                shootSize = StartLocalScale * 2;
            }
        }

        protected override IEnumerator BehaviorRoutine()
        {
            yield return new WaitForFixedUpdate();
            behavior = AIBehavior.IDLE;
            float idleTime = Time.time;
            int shootNum = 0;

            yield return new WaitUntil(() => _isInit);
            _controller.StopUpdate();

            Move(Vector2.zero);
            // Hover setup: no gravity, immune to knockback, original scale.
            GravityActive(false);
            ImmuneToKnockback(true);
            transform.localScale = StartLocalScale;

            if (StartActivated)
                yield return new WaitUntil(() => DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer));
            else
                yield return new WaitUntil(() => IsActivated());

            _controller.StartUpdate();
            // Should be active at this point
            while (true)
            {
                float currentTime = Time.time;

                switch (behavior)
                {
                    // Idle for certain amount of time then go into attack mode ==========================
                    case AIBehavior.IDLE:
                        // Shooting starts only after IdleDuration seconds and with a target in the
                        // radius; the cooldown counts from the end of the previous rise.
                        if (currentTime - idleTime > IdleDuration)
                        {
                            if (DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer))
                            {
                                behavior = AIBehavior.SHOOT;
                            }
                        }
                        break;

                    // Shoot bullets at the player for a few times then teleport ================
                    case AIBehavior.SHOOT:
                        FaceTarget(_player.transform.position);
                        idleTime = Time.time;

                        PlayAnimation(true, SuitcaseAnim);
                        SoundObjects[0].Play();

                        // Hold the suitcase animation for SuitcaseDuration seconds, sampling
                        // Time.time each frame.
                        while (currentTime - idleTime < SuitcaseDuration)
                        {
                            currentTime = Time.time;
                            yield return null;
                        }
                        shootNum = 0;
                        Move(Vector2.zero);

                        float lookOffset = _character.IsFacingRight ? 0 : 180;
                        Vector2 toPlayer = _player.transform.position - transform.position;
                        float lookAngle = Mathf.Atan2(toPlayer.y, toPlayer.x) * Mathf.Rad2Deg;
                        Quaternion targetRotation;

                        // As a do-while, this fires at least once even when ShootCount is zero or
                        // less.
                        do
                        {
                            FaceTarget(_player.transform.position);
                            yield return null;

                            // Aim angle in degrees from atan2. Facing left adds 180 because the x
                            // scale is negated below, so a player directly to the left gives 180 +
                            // 180 = 360, which equals no rotation on the mirrored sprite.
                            lookOffset = _character.IsFacingRight ? 0 : 180;
                            toPlayer = _player.transform.position - transform.position;
                            lookAngle = Mathf.Atan2(toPlayer.y, toPlayer.x) * Mathf.Rad2Deg;

                            shootSize.x = _character.IsFacingRight ? Mathf.Abs(shootSize.x) : - Mathf.Abs(shootSize.x);
                            transform.localScale = shootSize;

                            // Random.Range with floats returns a value between both bounds,
                            // inclusive.
                            float AngleOffset = Random.Range(ShootAngleRange.x, ShootAngleRange.y);
                            targetRotation = Quaternion.AngleAxis(lookAngle + lookOffset + AngleOffset, Vector3.forward);
                            // Rotate at RotationSpeed degrees per second until within 1 degree of
                            // the target; at 360, a 90-degree turn takes about a quarter second.
                            do
                            {
                                transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, RotationSpeed * Time.deltaTime);
                                yield return null;
                            } while (Quaternion.Angle(transform.rotation, targetRotation) > 1);


                            // Trigger the shot animation, wait 0.33 seconds, then shoot for
                            // ShootDuration seconds.
                            _animator.SetTrigger("Shoot");
                            yield return new WaitForSeconds(0.33f);

                            StartShoot();
                            yield return new WaitForSeconds(ShootDuration);
                            StopShoot();

                            shootNum++;
                        } while (shootNum < ShootCount);

                        // One last shot animation before moving. The final rotation has no random
                        // offset and reuses lookOffset from the last aim.
                        _animator.SetTrigger("Shoot");
                        yield return new WaitForSeconds(0.33f);

                        toPlayer = _player.transform.position - transform.position;
                        lookAngle = Mathf.Atan2(toPlayer.y, toPlayer.x) * Mathf.Rad2Deg;
                        targetRotation = Quaternion.AngleAxis(lookAngle + lookOffset, Vector3.forward);
                        
                        yield return null;

                        // Halving undoes the doubled shootSize while keeping the mirrored x sign.
                        transform.localScale *= .5f;
                        Instantiate(BreifCase, transform.position, targetRotation);

                        PlayAnimation(false, SuitcaseAnim);

                        transform.rotation = targetRotation;
                        yield return null;

                        idleTime = Time.time;

                        // Move in the facing direction for up to ShootSelfDuration seconds,
                        // stopping early on contact on any side.
                        if (_character.IsFacingRight)
                        {
                            Move(Vector2.right);
                            while (currentTime - idleTime < ShootSelfDuration)
                            {
                                if (_controller.State.IsCollidingAbove || _controller.State.IsCollidingBelow || _controller.State.IsCollidingLeft || _controller.State.IsCollidingRight)
                                    break;
                                currentTime = Time.time;
                                yield return null;
                            }
                        }
                        else
                        {
                            Move(Vector2.left);

                            while (currentTime - idleTime < ShootSelfDuration)
                            {
                                if (_controller.State.IsCollidingAbove || _controller.State.IsCollidingBelow || _controller.State.IsCollidingLeft || _controller.State.IsCollidingRight)
                                    break;
                                currentTime = Time.time;
                                yield return null;
                            }
                        }

                        _animator.SetTrigger("EndVFX");
                        // Clear the tilt and movement left over from the shots.
                        transform.localEulerAngles = Vector3.zero;

                        Move(Vector2.zero);
                        yield return null;

                        // Go to idle mode and wait for cooldown
                        behavior = AIBehavior.IDLE;

                        // Discard any Damage trigger queued during the sequence so it does not
                        // fire afterwards.
                        _animator.ResetTrigger("Damage");

                        // Rise by IdleHeight over one second of game time, after a wait measured
                        // in real time, which ignores Time.timeScale.
                        float ElapsedTime = 0f;
                        Vector3 startLocal = transform.position;
                        Vector3 EndLocal = startLocal;
                        EndLocal.y += IdleHeight;

                        SoundObjects[4].Play();

                        yield return new WaitForSecondsRealtime(WaitExplosionBeforeMove);

                        var hit = Physics2D.Raycast(transform.position, Vector2.up, 5f, GroundLayer);
                        // Each step lerps upward and casts 5 units up on GroundLayer; anything
                        // found above stops the rise where it is.
                        while (ElapsedTime < 1)
                        {
                            ElapsedTime += Time.deltaTime;
                            transform.position = Vector3.Lerp(startLocal, EndLocal, ElapsedTime);

                            // Check if there is floor
                            hit = Physics2D.Raycast(transform.position, Vector2.up, 5f, GroundLayer);
                            Debug.DrawRay(transform.position, Vector2.up * 5f, Color.magenta);
                            if (hit.collider != null)
                            {
                                Debug.Log("FLOOR");
                                break;
                            }

                            yield return new WaitForEndOfFrame();
                        }

                        // A rise that ran past 0.9 seconds is snapped to full height; an earlier
                        // stop keeps the reached position.
                        if (ElapsedTime > .9f)
                        {
                            transform.position = EndLocal;
                        }

                        // The next idle cooldown counts from here.
                        idleTime = Time.time;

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
        /// Plays the hit emitter at index 1; the next two helpers use indexes 2 and 3.
        /// </summary>
        public void TCM_GetHit()
        {
            SoundObjects[1].Play();
        }

        public void TCM_ShootSound()
        {
            SoundObjects[2].Play();

        }

        public void TCM_TeleportEndSound()
        {
            SoundObjects[3].Play();
        }
    }
}
