/*
 * Drives a walking enemy that waits for a target in its detection radius, heads toward the
 * player's side, lights two fire effects as its walk time runs out, and then explodes before going
 * back to idle. All behaviour runs in the BehaviorRoutine coroutine. The behavior field picks a
 * switch case on each pass, and a case may yield for seconds before the next pass. The explosion
 * is a DamageOnTouch child that is switched on for a timed window.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;

namespace SyviNo
{
	public class TCM_006ExplosiveCoworkerAI : TCM_EnemyAI
	{
		public LayerMask TargetLayer;
        public ParticleSystem TopFireFx;
        public ParticleSystem BottomFireFx;
        
        /// <summary>
        /// In EXPLODE its object is activated with the component off, and the component is then
        /// enabled for DamageDuration seconds. Contact damage can only happen inside that window.
        /// </summary>
        public DamageOnTouch Explosion;

        [Header("SoundObjects")]
        public List<StudioEventEmitter> soundObjects;

        [Header("Idle")] 
        public float DetectRadius = 5;
        public Vector3 DetectionOriginOffset = new(0, 0, 0);
        /// <summary>
        /// The player must be at least this far away horizontally, on the other side, before the
        /// walk turns around. With 3, a player 2 units behind causes no turn, while one 4 units
        /// behind does.
        /// </summary>
        public float MinDirectionChangeDistance = 3;
        public float IdleDuration = 3;
        
        [Header("Walk")] 
        public float WalkDuration = 3;
        
        [Header("Turn")]
        public string TurnAnim = "Turn";
        public float TurnDelay = 1;
        public float TurnDuration = 0.5f;
        
        [Header("Explode")]
        public string ExplodeAnim = "Explode";
        /// <summary>
        /// Total explosion length. After ExplosionDelay and DamageDuration the routine waits out
        /// the rest, clamped at zero: the defaults give 3 - 0.5 - 0.5 = 2 more seconds, plus the
        /// fixed 0.1 s before damage starts.
        /// </summary>
        public float ExplodeDuration = 3;
        public float ExplosionDelay = 0.5f;
        public float DamageDuration = 0.5f;

        protected bool HitSound = false;

        public enum AIBehavior
        {
	        IDLE,
	        WALK,
	        EXPLODE,
        }
	    
        protected AIBehavior behavior = AIBehavior.IDLE;

		protected override void Initialization()
		{
			base.Initialization();
		}

		protected override IEnumerator BehaviorRoutine()
		{
			yield return new WaitForFixedUpdate();
			behavior = AIBehavior.IDLE;
			var moveDirection = Vector2.right;
			var previousPlayerDirection = Vector2.right;
			var idleTime = Time.time;
			var walkTime = 0f;
			// EmissionModule is a struct that forwards to its particle system, so setting enabled
			// on these locals switches the real effects.
			var topFire = TopFireFx.emission;
			var btmFire = BottomFireFx.emission;
			topFire.enabled = false;
	        btmFire.enabled = false;
			
			// Wait until the AI is initialized
			yield return new WaitUntil(() => _isInit);

			_controller.StopUpdate();
			soundObjects[1].Stop();

			if (!HitSound)
			{
				HitSound = true;
				_health.OnHit += TCM_GetHitSFX;
			}

			if (StartActivated)
			{
				yield return new WaitUntil(() => DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer));
			}
			else
			{
				// Wait until the AI is activated
				yield return new WaitUntil(IsActivated);
			}

			_controller.StartUpdate();
			while (true)
			{
				// If the AI is not init or not activated, go to IDLE state
				if (!_isInit || !IsActivated())
				{
					behavior = AIBehavior.IDLE;
					Move(Vector2.zero);
					yield return null;
					continue;
				}

				var time = Time.time;
				switch (behavior)
				{
					// Stop and wait until the player is detected
					case AIBehavior.IDLE:
						Move(Vector2.zero);
						// The IDLE case waits inside the case until detection and only then takes
						// walkTime, so WALK's timing counts from the moment a target was found.
						yield return new WaitUntil(() => DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer));
						behavior = AIBehavior.WALK;
						walkTime = Time.time;
						soundObjects[1].Play();
						break;
					// Chase the player
					case AIBehavior.WALK:
						// Constantly move toward to the saved player position
						Move(moveDirection);

						// Flip character and update moving direction when detect the reverse player direction
						var playerDirection = _player.transform.position.x < transform.position.x ? Vector2.left : Vector2.right;
						// previousPlayerDirection changes only when a turn is made, so a player
						// who crosses over but stays within MinDirectionChangeDistance is still
						// treated as on the old side.
						if (playerDirection != previousPlayerDirection &&
						    Mathf.Abs(_player.transform.position.x - transform.position.x) >= MinDirectionChangeDistance)
						{
							previousPlayerDirection = playerDirection;
							if (_player.transform.position.x < transform.position.x)
							{
								moveDirection = Vector2.left;
								Move(Vector2.zero);
								yield return new WaitForSeconds(TurnDelay);
								FaceDirection(-1);
								PlayAnimation(true, TurnAnim);

								yield return new WaitForSeconds(TurnDuration);
								PlayAnimation(false, TurnAnim);
							}
							else
							{
								moveDirection = Vector2.right;
								Move(Vector2.zero);
								yield return new WaitForSeconds(TurnDelay);
								FaceDirection(1);
								PlayAnimation(true, TurnAnim);
								yield return new WaitForSeconds(TurnDuration);
								PlayAnimation(false, TurnAnim);
							}
						}

						if (_controller.State.IsCollidingLeft && !_character.IsFacingRight)
						{
							moveDirection = Vector2.right;
							Move(Vector2.zero);
							yield return new WaitForSeconds(TurnDelay);
							FaceTarget(_player.transform.position);
							PlayAnimation(true, TurnAnim);
							yield return new WaitForSeconds(TurnDuration);

							PlayAnimation(false, TurnAnim);
						}
                        else if (_controller.State.IsCollidingRight && _character.IsFacingRight)
						{
							moveDirection = Vector2.left;
							Move(Vector2.zero);
							yield return new WaitForSeconds(TurnDelay);
							FaceTarget(_player.transform.position);
							PlayAnimation(true, TurnAnim);
							yield return new WaitForSeconds(TurnDuration);

							PlayAnimation(false, TurnAnim);
						}

						// Fire ramps up over the walk: with WalkDuration 3, the bottom effect
						// turns on after 1 s, the top after 2 s, and EXPLODE is chosen after 3 s.
						// time was read before any turn pause on this pass, so that pause only
						// counts on the next pass.
						if (time - walkTime > WalkDuration)
						{
							behavior = AIBehavior.EXPLODE;
						}

						if (time - walkTime > (WalkDuration/3)*2)
						{
                            topFire.enabled = true;
						}
						if (time - walkTime > WalkDuration / 3)
						{
                            btmFire.enabled = true;
						}
						break;
					case AIBehavior.EXPLODE:
                        topFire.enabled = false;
                        btmFire.enabled = false;
						soundObjects[1].Stop();
						soundObjects[0].Play();
						Move(Vector2.zero);
						PlayAnimation(true, ExplodeAnim);

						yield return new WaitForSeconds(ExplosionDelay);
						Explosion.gameObject.SetActive(true);
						Explosion.enabled = false;
						yield return new WaitForSeconds(0.1f);
						Explosion.enabled = true;

						yield return new WaitForSeconds(DamageDuration);
						Explosion.enabled = false;

						yield return new WaitForSeconds(Mathf.Max(ExplodeDuration - ExplosionDelay - DamageDuration, 0));

						PlayAnimation(false, ExplodeAnim);
						Explosion.gameObject.SetActive(false);
						// Clears any Damage trigger set during the explosion so the hit reaction
						// does not play once the enemy is back in IDLE.
						_animator.ResetTrigger("Damage");
						behavior = AIBehavior.IDLE;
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

		public void TCM_GetHitSFX()
		{
			soundObjects[2].Play();
		}
	}
}
