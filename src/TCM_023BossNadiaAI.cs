/*
 * Runs a boss enemy as one long coroutine. The boss waits to be activated, glides down from 50
 * units above the center point over three seconds, opens with a dive smash, and then loops forever
 * through a state switch. In the idle state it keeps its distance from the player until
 * IdleDuration passes, and NextMove then takes the next attack from a fixed eight-step cycle. Each
 * attack runs to its end inside the coroutine, sets the state back to IDLE (or to STUCK after a
 * dive) and resets the shared idleTime clock. Public methods stop the spawners, run a fly-away
 * exit and play sounds picked from SoundObjects by index.
 */
using System.Collections;
using FMODUnity;
using UnityEngine;
using Random = UnityEngine.Random;

using System.Linq;
using System.Collections.Generic;

namespace SyviNo
{
    public class TCM_023BossNadiaAI : TCM_EnemyAI
    {
        /// <summary>
        /// STUCK is reached only from DIVE_SMASH. IDLE is never in the attack cycle; every other
        /// attack case ends by returning to it.
        /// </summary>
        public enum AIBehavior { IDLE, ICE_BLOCK, ICE_SHARD, ICE_WAVE, DIVE_SMASH, STUCK };
        [Header("Idle")]
        public float IdleDuration = 3f;
        /// <summary>
        /// CenterPoint is the arrival point, the dive spot, the height floor for approaching, and
        /// the height the boss climbs back to after being stuck.
        /// </summary>
        public Transform CenterPoint;
        /// <summary>
        /// LeftPoint and RightPoint are the two ends ICE_WAVE travels to before it sweeps.
        /// </summary>
        public Transform LeftPoint;
        public Transform RightPoint;
        public Vector3 DetectionOriginOffset = new Vector3(0f,0f,0f);
        public LayerMask TargetLayer;

        public float MoveSpeed = 10f;
        [Header("SocialDistancing")]
        public float SocialDistanceRange;
        public float BackawaySpeed;
        public float ForwardSpeed;
        public float SideDetectionRange;
        public LayerMask PlatformLayer;
        /// <summary>
        /// While backing away above this height, the boss only moves sideways, so it cannot retreat
        /// any higher.
        /// </summary>
        public Transform MaximumHeightPoint;

        public float VerticalOscilation = 5f;
        public float VerticalRange = 1f;
        [Header("Ice Block")]
        public TCM_ProjectileSpawner IceBlockSpawner;
        /// <summary>
        /// ICE_BLOCK reads the weight count on each side of these scales to decide where to drop a
        /// block, or whether to drop one at all.
        /// </summary>
        public TCM_WeighingScalesPlatform WeighingScales;
        public Transform LeftIceBlockSpawnPoint;
        public Transform RightIceBlockSpawnPoint;
        /// <summary>
        /// Wait after an ice block spawns, before the state returns to IDLE.
        /// </summary>
        public float ShootIceBlockCooldown = 1f;

        [Header("Ice Shard")]
        public TCM_ProjectileSpawner IceShardSpawner;
        public TCM_ProjectileSpawner IceWaveSpawner;
        public GameObject IceShards;
        public GameObject EffectDive;

        public float ShootIceShardDuration = 2f;
        /// <summary>
        /// Upper limit on turning, in degrees per second, passed to Quaternion.RotateTowards for
        /// both the shard aim and the wave sweep. A low value makes the gun hand lag behind its
        /// target angle.
        /// </summary>
        public float ShootRotationSpeed = 5f;
        /// <summary>
        /// The wave sweep runs from 0 to plus or minus this angle at ShootRotationWaveSpeed degrees
        /// per second. At 60 and 60, that is about one second of sweeping.
        /// </summary>
        public float ShootWaveAngle = 60f;
        public float ShootRotationWaveSpeed = 60f;
        /// <summary>
        /// Local euler angles of the gun hand, saved before aiming so they can be restored later. A
        /// zero vector is treated as nothing saved.
        /// </summary>
        private Vector3 ResetGunHandRotation = Vector3.zero;

        [Header("Dive Smash")]
        public string DiveSmashAnim = "Dive";
        /// <summary>
        /// Pause between the dive animation starting and gravity plus melee turning on. The repeat
        /// jumps use the same pause.
        /// </summary>
        public float JumpToDiveSmashDelay = 0.5f;
        public float DiveSmashCooldown = 1f;
        [Header("Shockwave")]
        public TCM_ProjectileSpawner LeftShockwaveSpawner;
        public TCM_ProjectileSpawner RightShockwaveSpawner;
        public float ShockwaveDuration = 5f;

        [Header("Stuck")]
        public string StuckAnim = "Stuck";
        public float StuckDuration = 2f;

        [Header("Climb")]
        public string ClimbAnim = "Climb";
        public float ClimbSpeed = 20f;

        [Header("SoundObjects")]
        public List<StudioEventEmitter> SoundObjects;
        /// <summary>
        /// The first two entries are disabled on the first dive landing, and the list is then
        /// cleared so this happens only once.
        /// </summary>
        public List<GameObject> DestroyStoryIce;

        protected AIBehavior behavior;
        /// <summary>
        /// The cycle NextMove walks through in order, wrapping after the eighth entry. The opening
        /// DIVE_SMASH is set directly and is not taken from here.
        /// </summary>
        protected AIBehavior[] _attackSequence = new AIBehavior[] { AIBehavior.ICE_BLOCK, AIBehavior.ICE_SHARD, AIBehavior.ICE_WAVE, AIBehavior.DIVE_SMASH, AIBehavior.ICE_BLOCK, AIBehavior.ICE_WAVE, AIBehavior.ICE_SHARD, AIBehavior.DIVE_SMASH };
        /// <summary>
        /// Index of the next entry in _attackSequence. It is reset to zero each time the routine
        /// starts.
        /// </summary>
        private int i_AttackCounts;
        /// <summary>
        /// Distance to the chosen wave endpoint. ICE_WAVE uses it to turn ForwardSpeed into a
        /// per-second fraction of the lerp.
        /// </summary>
        private float distanceRemaining;

        private Vector2 moveDirection;

        protected override void Initialization()
        {
            base.Initialization();
        }

        protected override IEnumerator BehaviorRoutine()
        {
            // Waits one physics step before doing any setup.
            yield return new WaitForFixedUpdate();

            // The state is set before the wait, so the first pass of the loop runs a dive smash
            // straight after the descent.
            behavior = AIBehavior.DIVE_SMASH;
            EffectDive.SetActive(true);
            yield return new WaitUntil(() => _isInit);
            // The boss is placed high above the center point. The controller's update is stopped
            // here and only restarted after the scripted descent further down.
            transform.position = CenterPoint.transform.position + new Vector3(0f, 50f, 0f);
            _controller.StopUpdate();
            IceWaveSpawner.DeactivateSpawner();
            IceShardSpawner.DeactivateSpawner();
            // If an earlier ICE_SHARD or ICE_WAVE saved a rotation, the gun hand is put back to it
            // so a restarted routine does not start aimed wherever it was left.
            if (ResetGunHandRotation != Vector3.zero)
            {
                IceShardSpawner.transform.parent.transform.localEulerAngles = ResetGunHandRotation;
            }

            IceBlockSpawner.DestroyAllProjectiles();

            Move(Vector2.zero);
            _controller.SetForce(Vector2.zero); //freeze enemy movement
            SoundObjects[(int)AISFX.Move].Stop();

            i_AttackCounts = 0;

            // Either waits for a target on TargetLayer within radius 30 of the offset origin, or
            // for IsActivated to report true.
            if (StartActivated)
            {
                yield return new WaitUntil(() => DetectTargetRadius(30f, DetectionOriginOffset, TargetLayer));
            }
            else
            {
                yield return new WaitUntil(() => IsActivated());
            }

            SoundObjects[(int)AISFX.Move].Play();

            Vector3 StartPoint = this.transform.position;
            float startelapsedTime = 0;
            _animator.SetBool("LegRight", true);
            // Linear descent over three seconds. The last step can push t a little past 1, but
            // Vector3.Lerp clamps t, so the boss ends exactly on CenterPoint.
            while (startelapsedTime < 3)
            {
                startelapsedTime += Time.deltaTime;
                this.transform.position = Vector3.Lerp(StartPoint, CenterPoint.position, startelapsedTime / 3);
                yield return new WaitForEndOfFrame();
            }
            _animator.SetBool("LegRight", false);
            yield return null;
            _controller.StartUpdate();

            // Shared clock for the idle state. Every attack that hands control back to IDLE resets
            // it to the current time.
            float idleTime = Time.time;

            while (true) {

                float time = Time.time;
                switch (behavior)
                {
                    case AIBehavior.IDLE:

                        ImmuneToKnockback(true);
                        GravityActive(false);

                        // With IdleDuration 3 and idleTime set at 10 seconds, the first loop pass
                        // after 13 seconds picks the next attack and stops movement.
                        if (time - idleTime > IdleDuration) //Idle Duration Until Next Move
                        {
                            NextMove();
                            Move(Vector2.zero, true);
                        }
                        else
                        {
                            //Check target in range
                            var playerDistance = Vector3.Distance(this.transform.position, _player.transform.position);
                            // Too close: the boss moves away from the player at BackawaySpeed.
                            if (playerDistance < SocialDistanceRange - 1)
                            {
                                _flyAbility.FlySpeed = BackawaySpeed;
                                moveDirection = (this.transform.position - _player.transform.position).normalized; 

                                //Check face the wall on left and right
                                if (DetectTargetLine(_boxCollider.size.y, SideDetectionRange, (_boxCollider.size * Vector2.left) / 2 , DetectRayMethod.RAYCAST, false, false, false, true, PlatformLayer))
                                {
                                    moveDirection.x = 0;
                                }
                                else if (DetectTargetLine(_boxCollider.size.y, SideDetectionRange,(_boxCollider.size * Vector2.right) / 2, DetectRayMethod.RAYCAST, false, false, false, true, PlatformLayer))
                                {
                                    moveDirection.x = 0;
                                }

                                // Below the height cap the boss takes the full retreat direction.
                                // Above it, the boss moves one unit sideways by the sign of x, or
                                // stays still when x is zero.
                                if (this.transform.position.y <= MaximumHeightPoint.position.y)
                                {
                                    Move(moveDirection);
                                }
                                else if (moveDirection.x > 0) { // Has reached ceiling, move only horizontally
                                    Move(Vector2.right);
                                }
                                else if (moveDirection.x < 0)
                                {
                                    Move(Vector2.left);
                                }
                                else
                                {
                                    Move(Vector2.zero);
                                }
                                
                                
                            }
                            else if (playerDistance > SocialDistanceRange + 1)
                            {
                                _flyAbility.FlySpeed = ForwardSpeed;
                                moveDirection = (_player.transform.position - this.transform.position).normalized;

                                // The check runs 100 units down from the bottom of the collider
                                // against TargetLayer. When it hits, the horizontal part is zeroed
                                // so the approach is only vertical.
                                if (DetectTargetLine(_boxCollider.size.x, 100f, (_boxCollider.size * Vector2.down) / 2, DetectRayMethod.RAYCAST, false, false, false, true, TargetLayer))
                                {
                                    moveDirection.x = 0;
                                }

                                // At or above the center height the approach is free. Below it,
                                // only sideways moves are allowed, so the boss does not chase the
                                // player any lower than CenterPoint.
                                if (this.transform.position.y >= CenterPoint.position.y)
                                {
                                    Move(moveDirection);
                                }
                                else if (moveDirection.x > 0) {
                                    Move(Vector2.right);
                                }
                                else if (moveDirection.x < 0)
                                {
                                    Move(Vector2.left);
                                }
                                else
                                {
                                    Move(Vector2.zero);
                                }
                            }
                            else
                            {
                                // Inside the band the boss stops and pauses for half a second.
                                // This is why the idle timer can run up to 0.5 seconds past
                                // IdleDuration.
                                Move(Vector2.zero, true);
                                yield return new WaitForSeconds(0.5f);
                            }
                        }
                        
                        break;
                    case AIBehavior.ICE_BLOCK:

                        ImmuneToKnockback(true);
                        _flyAbility.FlySpeed = ForwardSpeed;
                        GravityActive(false);
                        bool DropedBlock = false;

                        // The right pan is checked first. A block is dropped on the first pan that
                        // has no weights; if both pans have weights, no block is dropped.
                        if(WeighingScales.GetWeights(TCM_WeighingScalesPlatform.PlatformType.Right).Count < 1)
                        {
                            DropedBlock = true;
                            moveDirection = (Vector2)(RightIceBlockSpawnPoint.transform.position - this.transform.position);
                            moveDirection.Normalize();
                            // The boss flies along the normalized direction until its x passes the
                            // spawn point's x on the side it was heading to. Only x is checked, so
                            // the snap that follows also corrects y.
                            while (true)
                            {
                                Move(moveDirection);
                                if(moveDirection.x > 0)
                                {
                                    if (transform.position.x >= RightIceBlockSpawnPoint.transform.position.x)
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    if (transform.position.x <= RightIceBlockSpawnPoint.transform.position.x)
                                    {
                                        break;
                                    }
                                }
                                yield return null;
                            }
                            transform.position = RightIceBlockSpawnPoint.transform.position;
                            Move(Vector2.zero);
                            TCM_SFXIceBlockSFX();
                            _animator.SetTrigger("IceBlock");
                            // One second separates the animation trigger from the actual spawn.
                            yield return new WaitForSeconds(1f);
                            IceBlockSpawner.SpawnProjectile();
                            yield return new WaitForSeconds(ShootIceBlockCooldown);
                        }
                        else if (WeighingScales.GetWeights(TCM_WeighingScalesPlatform.PlatformType.Left).Count < 1)
                        {
                            DropedBlock = true;
                            moveDirection = (Vector2)(LeftIceBlockSpawnPoint.transform.position - this.transform.position);
                            moveDirection.Normalize();
                            while (true)
                            {
                                Move(moveDirection);
                                if (moveDirection.x > 0)
                                {
                                    if (transform.position.x >= LeftIceBlockSpawnPoint.transform.position.x)
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    if (transform.position.x <= LeftIceBlockSpawnPoint.transform.position.x)
                                    {
                                        break;
                                    }
                                }
                                yield return null;
                            }
                            transform.position = LeftIceBlockSpawnPoint.transform.position;
                            Move(Vector2.zero);
                            TCM_SFXIceBlockSFX();
                            _animator.SetTrigger("IceBlock");
                            yield return new WaitForSeconds(1f);
                            IceBlockSpawner.SpawnProjectile();
                            yield return new WaitForSeconds(ShootIceBlockCooldown);
                        }
                        // If no block was dropped, NextMove picks another attack at once and the
                        // next loop pass runs it without any idle time.
                        if (DropedBlock)
                        {
                            behavior = AIBehavior.IDLE;
                            idleTime = Time.time;
                        }
                        else
                        {
                            NextMove();
                        }
                        break;
                    case AIBehavior.ICE_SHARD:
                        // The gun hand's rotation is saved before aiming so it can be restored
                        // once shooting ends.
                        ResetGunHandRotation = IceShardSpawner.transform.parent.transform.localEulerAngles;

                        ImmuneToKnockback(true);
                        GravityActive(false);
                        _animator.SetBool("Shoot", true);
                        IceShardSpawner.ActivateSpawner();
                        float shootIceShardTimer = 0;

                        // do-while makes sure at least one frame of aiming runs even if
                        // ShootIceShardDuration is zero.
                        do {
                            Vector2 direction = (Vector2)_player.transform.position - (Vector2)this.transform.position;

                            // Atan2 gives the angle toward the player in degrees, and a fixed
                            // 102.5 degrees is added around the z axis. A player straight to the
                            // right gives a target of 102.5 degrees.
                            Quaternion rotation = Quaternion.AngleAxis(Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg + 102.5f, Vector3.forward);          
                            // The turn is capped per frame, so the aim follows the player at no
                            // more than ShootRotationSpeed degrees per second.
                            IceShardSpawner.transform.parent.transform.rotation = Quaternion.RotateTowards(IceShardSpawner.transform.parent.transform.rotation, rotation, ShootRotationSpeed * Time.deltaTime);

                            shootIceShardTimer += Time.deltaTime;
                            yield return null;
                        } while (shootIceShardTimer < ShootIceShardDuration);

                        IceShardSpawner.DeactivateSpawner();
                        _animator.SetBool("Shoot", false);
                        // The hand is put back to the rotation saved at the start of this attack.
                        IceShardSpawner.transform.parent.transform.localEulerAngles = ResetGunHandRotation;

                        behavior = AIBehavior.IDLE;
                        idleTime = Time.time;

                        break;
                    case AIBehavior.ICE_WAVE:

                        ImmuneToKnockback(true);
                        _flyAbility.FlySpeed = ForwardSpeed;
                        ResetGunHandRotation = IceWaveSpawner.transform.parent.transform.localEulerAngles;
                        GravityActive(false);

                        float elapsedTime = 0;
                        Vector3 StartLocale = this.transform.position;

                        // A player to the right sends the boss to LeftPoint, and a player to the
                        // left sends it to RightPoint. The value elapsedTime is left at 0 or 1
                        // afterwards, and that value decides the sweep direction below.
                        if (_player.transform.position.x > this.transform.position.x)
                        {
                            _animator.SetBool("LegLeft", true);
                            distanceRemaining = Vector3.Distance(StartLocale, LeftPoint.transform.position);

                            while (elapsedTime < 1)
                            {
                                // The fraction grows by ForwardSpeed divided by distance each
                                // second. At speed 10 over 20 units, the move takes two seconds. A
                                // zero distance gives an infinite step, which Lerp clamps, so the
                                // loop ends after one frame. ForwardSpeed has to be positive for
                                // the loop to finish.
                                elapsedTime +=  (ForwardSpeed / distanceRemaining) * Time.deltaTime;
                                this.transform.position = Vector3.Lerp(StartLocale, LeftPoint.transform.position, elapsedTime);
                                yield return new WaitForEndOfFrame();
                            }
                            _animator.SetBool("LegLeft", false);
                            this.transform.position = LeftPoint.transform.position;
                            elapsedTime = 0f;
                        }
                        else
                        {
                            _animator.SetBool("LegRight", true);
                            distanceRemaining = Vector3.Distance(StartLocale, RightPoint.transform.position);

                            while (elapsedTime < 1)
                            {
                                elapsedTime += (ForwardSpeed / distanceRemaining) * Time.deltaTime;
                                this.transform.position = Vector3.Lerp(StartLocale, RightPoint.transform.position, elapsedTime);
                                yield return new WaitForEndOfFrame();
                            }
                            _animator.SetBool("LegRight", false);
                            this.transform.position = RightPoint.transform.position;
                            elapsedTime = 1f;
                        }

                        _animator.SetBool("Shoot", true);
                        IceWaveSpawner.ActivateSpawner();

                        float _angle = 0;

                        // Coming from LeftPoint, the target angle climbs from 0 to plus
                        // ShootWaveAngle. Coming from RightPoint, it falls to minus
                        // ShootWaveAngle. The 12.5 degree offset is added in both directions.
                        if(elapsedTime == 0)
                        {
                            do
                            {
                                // The target angle moves at ShootRotationWaveSpeed, while the
                                // hand's actual turn is still capped by ShootRotationSpeed, so the
                                // hand may not reach the full sweep.
                                _angle += ShootRotationWaveSpeed * Time.deltaTime;
                                Quaternion waveRotation = Quaternion.AngleAxis(_angle + 12.5f, Vector3.forward);
                                IceWaveSpawner.transform.parent.transform.rotation = Quaternion.RotateTowards(IceWaveSpawner.transform.parent.transform.rotation, waveRotation, ShootRotationSpeed * Time.deltaTime);
                                yield return new WaitForEndOfFrame();
                            } while (_angle < ShootWaveAngle);
                        }
                        else
                        {
                            do
                            {
                                _angle -= ShootRotationWaveSpeed * Time.deltaTime;
                                Quaternion waveRotation = Quaternion.AngleAxis(_angle + 12.5f, Vector3.forward);
                                IceWaveSpawner.transform.parent.transform.rotation = Quaternion.RotateTowards(IceWaveSpawner.transform.parent.transform.rotation, waveRotation, ShootRotationSpeed * Time.deltaTime);
                                yield return new WaitForEndOfFrame();
                            } while (_angle > -ShootWaveAngle);
                        }


                        _animator.SetBool("Shoot", false);
                        IceWaveSpawner.DeactivateSpawner();
                        // Half a second of pause before the rotation is restored and control
                        // returns to IDLE.
                        yield return new WaitForSeconds(0.5f);
                        IceShardSpawner.transform.parent.transform.localEulerAngles = ResetGunHandRotation;
                        behavior = AIBehavior.IDLE;
                        idleTime = Time.time;
                        
                        break;
                    case AIBehavior.DIVE_SMASH:

                        _flyAbility.FlySpeed = ForwardSpeed;

                        ImmuneToKnockback(true);
                        // The boss flies to CenterPoint's x, ending the move on the same passing
                        // test used for the ice blocks, then snaps onto the point and has its
                        // force cleared.
                        moveDirection = (Vector2)(CenterPoint.transform.position - this.transform.position);
                        moveDirection.Normalize();
                        while (true)
                        {
                            Move(moveDirection);
                            if (moveDirection.x > 0)
                            {
                                if (transform.position.x >= CenterPoint.transform.position.x)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                if (transform.position.x <= CenterPoint.transform.position.x)
                                {
                                    break;
                                }
                            }
                            yield return null;
                        }
                        transform.position = CenterPoint.transform.position;
                        Move(Vector2.zero);
                        _controller.SetForce(Vector2.zero); //freeze enemy movement
                        TCM_SFXSmashSFX();
                        SoundObjects[(int)AISFX.Move].Stop();

                        yield return new WaitForEndOfFrame();
                        // Flying is turned off for the smash and only turned back on in STUCK.
                        _flyAbility.enabled = false;
                        PlayAnimation(true, DiveSmashAnim);
                        yield return new WaitForSeconds(JumpToDiveSmashDelay);
                        GravityActive(true);
                        StartMelee();
                        // The dive lasts until the boss is grounded. Gravity is switched on just
                        // before this wait, so the boss falls.
                        while (!IsGrounded())
                        {
                            yield return null;
                        }                      
                        IceBlockSpawner.DestroyAllProjectiles();
                        if(DestroyStoryIce.Count != 0)
                        {
                            if (DestroyStoryIce[0] != null)
                                DestroyStoryIce[0].SetActive(false);
                            if (DestroyStoryIce[1] != null)
                                DestroyStoryIce[1].SetActive(false);
                            DestroyStoryIce.Clear();
                        }

                        // Each landing fires shockwaves to both sides and leaves an IceShards
                        // instance at the landing spot.
                        LeftShockwaveSpawner.SpawnProjectile();
                        RightShockwaveSpawner.SpawnProjectile();
                        Instantiate<GameObject>(IceShards, this.transform.position, Quaternion.identity);
                        StopMelee();//Just to be sure it's safe

                        PlayAnimation(true, StuckAnim);

                        yield return new WaitForSeconds(DiveSmashCooldown);

                        // Random.Range with int arguments excludes the upper bound, so this picks
                        // 1 or 2 extra jump-and-slam rounds with equal chance.
                        int repeat = Random.Range(1, 3);
                        int count = 0;
                        while(count < repeat) //repeat double attack 50%
                        {
                            count++;
                            // Each repeat round jumps, waits the same delay, turns melee on, waits
                            // to land, then repeats the shockwave and shard spawns followed by the
                            // cooldown.
                            Jump();
                            PlayAnimation(false, StuckAnim);
                            yield return new WaitForSeconds(JumpToDiveSmashDelay);
                            StartMelee();
                            yield return new WaitUntil(() => IsGrounded());
                            LeftShockwaveSpawner.SpawnProjectile();
                            RightShockwaveSpawner.SpawnProjectile();
                            Instantiate<GameObject>(IceShards, this.transform.position, Quaternion.identity);
                            StopMelee();//Just to be sure it's safe
                            PlayAnimation(true, StuckAnim);

                            yield return new WaitForSeconds(DiveSmashCooldown);
                        }
                        yield return null;
                        Move(Vector2.zero, true);


                        // After the slams the boss always goes to STUCK instead of straight to
                        // IDLE.
                        behavior = AIBehavior.STUCK;
                        idleTime = Time.time;
                        break;
                    case AIBehavior.STUCK:
                        // Flying is turned back on here after being turned off during the dive,
                        // and gravity stays on while the boss is stuck.
                        _flyAbility.enabled = true;
                        _flyAbility.FlySpeed = ForwardSpeed;
                        ImmuneToKnockback(true);
                        GravityActive(true);
                        yield return new WaitForSeconds(StuckDuration);

                        PlayAnimation(false, DiveSmashAnim);
                        Instantiate<GameObject>(IceShards, this.transform.position, Quaternion.identity);

                        // The boss climbs one step per frame until it reaches CenterPoint's
                        // height. The do-while means it moves at least once even if it is already
                        // that high.
                        do
                        {
                            Move(Vector2.up);
                            yield return new WaitForEndOfFrame();
                        } while (this.transform.position.y < CenterPoint.transform.position.y);
                        PlayAnimation(false, StuckAnim);

                        behavior = AIBehavior.IDLE;
                        idleTime = Time.time;
                        // The move sound stopped at the start of the dive is started again once
                        // the boss is back in the air.
                        SoundObjects[(int)AISFX.Move].Play();
                        break;
                    default:
                        break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Wraps the index before reading the cycle. After the eighth entry, DIVE_SMASH, the count
        /// is 8, so it resets to 0 and ICE_BLOCK comes next.
        /// </summary>
        private void NextMove()
        {
            if (i_AttackCounts >= _attackSequence.Count()) {
                i_AttackCounts = 0;
            }
            behavior = _attackSequence[i_AttackCounts];
            i_AttackCounts++;
        }

        /// <summary>
        /// Stops both gun spawners and the behavior routine, deactivates the enemy, and then starts
        /// the fly-away exit.
        /// </summary>
        public void TCM_RunDisappear()
        {
            IceWaveSpawner.DeactivateSpawner();
            IceShardSpawner.DeactivateSpawner();
            StopBehaviour();
            Deactivate();
            StartCoroutine(DisappearRoutine());
        }
        private IEnumerator DisappearRoutine()
        {
            EffectDive.SetActive(false);
            SoundObjects[(int)AISFX.Move].Play();
            // The exit mirrors the entry descent: a three-second linear rise of 100 units, after
            // which the move sound is stopped and the whole object is deactivated.
            Vector3 StartPoint = this.transform.position;
            Vector3 EndPoint = StartPoint + new Vector3(0f, 100f, 0f);
            float startelapsedTime = 0;
            _animator.SetBool("LegRight", true);
            while (startelapsedTime < 3)
            {
                startelapsedTime += Time.deltaTime;
                this.transform.position = Vector3.Lerp(StartPoint, EndPoint, startelapsedTime / 3);
                yield return new WaitForEndOfFrame();
            }
            _animator.SetBool("LegRight", false);
            SoundObjects[(int)AISFX.Move].Stop();
            this.gameObject.SetActive(false);
            yield return null;
        }

        /// <summary>
        /// Stops only the ice wave and ice shard spawners; the behavior routine keeps running.
        /// </summary>
        public void TCM_STOPALL()
        {
            IceWaveSpawner.DeactivateSpawner();
            IceShardSpawner.DeactivateSpawner();
        }
        /// <summary>
        /// The sound helpers pick from SoundObjects by casting an AISFX value to an index, so the
        /// list order in the inspector has to match that enum.
        /// </summary>
        public void TCM_SFXShootSFX()
        {
            SoundObjects[(int)AISFX.Bullet].Play();
        }
        public void TCM_SFXSmashSFX()
        {
            SoundObjects[(int)AISFX.Smash].Play();
        }
        public void TCM_SFXIceBlockSFX()
        {
            SoundObjects[(int)AISFX.Block].Play();
        }
        public void TCM_SFXGetHitSFX()
        {
            SoundObjects[(int)AISFX.Hit].Play();
        }
    }
}
