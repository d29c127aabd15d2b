/*
 * Runs a boss as a coroutine state machine that cycles FLY, SMASH, DASH and TOSS after setup and
 * activation. FLY steers back and forth between FlyPoints until the boss is horizontally over the
 * player. SMASH then drops it to the ground and repeats FLY and SMASH a random 0 or 1 extra times.
 * DASH makes one or more invulnerable dashes at the player, and TOSS optionally jumps back before
 * shooting, then the cycle restarts with a new roll. NumberOfAttack and NumberOfAttackPerformed
 * are reused as per-state counters, and SoundObjects is indexed by fixed positions, with index 6
 * used during flight.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using UnityEngine;
using FMODUnity;
namespace SyviNo 
	{
	/// <summary>
	/// Handles Francesca Boss Behaviors (flying, dash, shoot projectile)
	///</summary>
	public class TCM_034BossFrancescaAI : TCM_EnemyAI
	{
		#region Detection
		public LayerMask TargetLayer;
		public LayerMask GroundLayer;
		[Header("Detection")] public float DetectRadius = 5f;
		public Vector3 DetectionOriginOffset = new Vector3(0f, 0f, 0f);
		#endregion

		#region  AI Logic
		public enum AIBehavior { FLY, SMASH, DASH, TOSS }
		protected AIBehavior behavior;
		#endregion

		#region  Fly
		[Header("Fly")]
		public Transform[] FlyPoints = new Transform[2];
		public float SteerMagnitude = 2f;
		/// <summary>
		/// Distance at which the current fly destination counts as reached and the boss switches to
		/// the furthest point.
		/// </summary>
		public float PointRange = 1f;
		public float FlyStartTime = 0.33f;
		public float FlyDuration = 2f;
		public float FlyHeight = 10f;
		public float FlySpeed = 10f;
		public GameObject takeOffSmoke;
		#endregion
		#region  Smash
		[Header("Smash")]
		public float SmashRadius = 0.1f;
		public float PauseBeforeSmash;
		public float PauseAfterSmash = 0.2f;
		public string SmashAnim = "Smash";
		public GameObject SmashVFX;
		#endregion
		#region  Dash
		[Header("Dash")]
		public string DashAnim = "DashAcross";
		/// <summary>
		/// Read as a float by Random.Range and then truncated. With 2 the roll is almost always 0
		/// or 1, and the dash loop runs roll plus one times.
		/// </summary>
		public float DashMax = 2f;
		public float DashDuration = 1f;
		public float PauseBeforeDash = 1f;
		public float PauseAfterDash = 1f;
		#endregion
		#region Toss
		[Header("Toss Boomerang")]
		public float PauseBeforeToss = 0.5f;
		public float TossDuration = 1f;
		public float PauseAfterToss = 0.5f;
		public int MinTossCount = 2;
		public int MaxTossCount = 3;
		public float JumpBackForce = 10f;
		/// <summary>
		/// Caps how far the jump back in TOSS travels from its start position.
		/// </summary>
		public float MaximumDistance = 10f;
		#endregion
		protected Vector2 aimDirection;
		protected Vector2 velocityDirection;
		protected Vector2 steering;
		protected Vector2 velocity;




		#region Sound

		[Header("Sound Objects")]
		public List<StudioEventEmitter> SoundObjects;
		//0. Toss
		//1. StartDash
		//2. Nova
		//3. Hit
		//4. normal Notice
		//5. 1. Smash
		//6. Loop

        #endregion

        #region Initialization

        protected override void Initialization()
		{
			base.Initialization();
		}
        #endregion
        #region Behavior

        /// <summary>
        /// Process the AI attack logic
        /// </summary>
        protected override IEnumerator BehaviorRoutine()
		{
			yield return new WaitForFixedUpdate();
			behavior = AIBehavior.FLY;
			
			float elapsedTime = Time.time;
			int NumberOfAttack = 0;
			int NumberOfAttackPerformed = 0;
			yield return new WaitUntil(() => _isInit);

			// Puts the boss into a neutral state before activation: no shooting or melee, flight
			// loop sound off, dash animation off, vulnerable and frozen.
			StopShoot();
			StopMelee();
			SoundObjects[6].Stop();
			_animator.SetBool(DashAnim, false);
			Invulnerable(false);
			Move(Vector2.zero);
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
			elapsedTime = Time.time;
			// The integer Random.Range excludes its max, so this gives 0 or 1 extra smashes after
			// the first.
			NumberOfAttack = Random.Range(0, 2);
			NumberOfAttackPerformed = 0;
			SoundObjects[6].Play();
			while (true)
			{
				switch (behavior)
				{
					case AIBehavior.FLY:
						yield return null;
						ImmuneToKnockback(true);
						GravityActive(false);
						_flyAbility.FlySpeed = FlySpeed;
						_flyAbility.AlwaysFlying = true;
						// Flight starts toward the nearest point; after that the destination
						// becomes the furthest point each time one is reached, making the boss
						// swing back and forth.
						Transform Flydestination = GetClosestPoint(FlyPoints, transform.position);
						_animator.SetBool("Fly", true);
						yield return new WaitForSeconds(FlyStartTime);
						SoundObjects[6].Play();
						Instantiate(takeOffSmoke, transform.position, Quaternion.identity);

						while (true)
						{
							_animator.SetBool("Fly", true);
							float time = Time.time;

							aimDirection = (Flydestination.position - transform.position);
							aimDirection = aimDirection.normalized;
							//steering towards desired position
							steering = (aimDirection - velocityDirection);

							// The break here leaves the inner while, not the switch, so the lines
							// after the loop stop the flight animation and movement before SMASH
							// runs.
							if (time - elapsedTime > FlyDuration)
							{
								if (Mathf.Abs(transform.position.x - _player.transform.position.x) < SmashRadius)
								{
									behavior = AIBehavior.SMASH;
									break;
								}
							}
							if (Vector2.Distance(Flydestination.position, transform.position) < PointRange)
							{
								Flydestination = GetFurthestPoint(FlyPoints, transform.position);
								// This is applied before the scaling below, so the total added is
								// -3 times SteerMagnitude squared, which is -12 with the default
								// of 2, giving a dip after each turnaround.
								steering.y -= 3f * SteerMagnitude;
							}

							steering *= SteerMagnitude;

							//redirecting movement drampening old
							velocityDirection = (velocity + (steering)).normalized;
							velocity = velocityDirection * _flyAbility.FlySpeed;
							Move(velocityDirection);
							yield return null;
						}
						_animator.SetBool("Fly", false);
						Move(Vector2.zero);
						break;

					case AIBehavior.SMASH:
						SoundObjects[6].Stop();
						SoundObjects[5].Play();
						velocityDirection = Vector2.zero;
						GravityActive(true);
						Move(Vector2.zero);

						PlayAnimation(true, SmashAnim);

						yield return new WaitForSeconds(PauseBeforeSmash);
						StartMelee();
						// Melee stays active for the whole fall, and gravity is re-enabled each
						// frame until IsGrounded reports landing.
						while(!IsGrounded())
						{
							GravityActive(true);
                            yield return null;
						}

						SoundObjects[5].SetParameter("Airborne", 0f);
						Instantiate(SmashVFX, transform.position, Quaternion.identity);
						_flyAbility.AlwaysFlying = false;
						PlayAnimation(false, SmashAnim);
						StopMelee();
						yield return new WaitForSeconds(PauseAfterSmash);
						// Example: with NumberOfAttack 1, the first smash sees 0 < 1 and flies
						// again, and the second sees 1 < 1 and moves on to DASH.
						if (NumberOfAttackPerformed < NumberOfAttack)
						{
							NumberOfAttackPerformed++;
							behavior = AIBehavior.FLY;
							elapsedTime = Time.time;
							SoundObjects[4].Play();
						}
						else
						{
							behavior = AIBehavior.DASH;
						}
						break;

					case AIBehavior.DASH:

						NumberOfAttack = (int)Random.Range(0, DashMax);
						NumberOfAttackPerformed = 0;
						// The loop uses <=, so a roll of 0 still makes one dash.
						while (NumberOfAttackPerformed <= NumberOfAttack)
						{
							FaceTarget(_player.transform.position);
							_animator.SetBool(DashAnim, true);
							SoundObjects[1].Play();
							SoundObjects[1].SetParameter("Airborne", 1f);
							yield return new WaitForSeconds(PauseBeforeDash);
							StartDash();
							Invulnerable(true);
							yield return new WaitForSeconds(DashDuration);
							_animator.SetBool(DashAnim, false);
							StopDash();
							Invulnerable(false);
							SoundObjects[1].SetParameter("Airborne", 0f);
							yield return new WaitForSeconds(PauseAfterDash);
							NumberOfAttackPerformed++;
						}

						// Within 20 units NumberOfAttack is set to 1, which makes TOSS jump back
						// first; farther away it is 0 and TOSS shoots from where the boss stands.
						if (Vector3.Distance(_player.transform.position, transform.position) < 20)
						{
							NumberOfAttack = 1;
							behavior = AIBehavior.TOSS;
						}
						else
						{
							NumberOfAttack = 0;
							behavior = AIBehavior.TOSS;
						}
						break;

					case AIBehavior.TOSS:
						FaceTarget(_player.transform.position);
						yield return null;
						bool KeepJumping = true;
						// The jump goes opposite the facing direction set by FaceTarget. With
						// JumpBackForce 10 and the boss facing right, the force is (-10, 0),
						// reapplied each frame while gravity is off.
						Vector2 directionDash = _character.IsFacingRight ? Vector2.left : Vector2.right;
						Vector2 StartPos = transform.position;
						Vector2 computedDashForce = JumpBackForce * directionDash;

						if (NumberOfAttack == 1)
						{
							_animator.SetTrigger("JumpBack");
							SoundObjects[2].Play();

							while (KeepJumping)
							{
								float distance = Vector3.Distance(StartPos, transform.position);
								// The jump ends on hitting a wall behind the boss or after
								// travelling MaximumDistance from StartPos.
								if ((_controller.State.IsCollidingLeft && _character.IsFacingRight) ||
									(_controller.State.IsCollidingRight && !_character.IsFacingRight) || distance >= MaximumDistance)
								{
									KeepJumping = false;
									_controller.SetForce(Vector2.zero);
								}
								else
								{
									_controller.GravityActive(false);
									_controller.SetHorizontalForce(computedDashForce.x);
									_controller.SetVerticalForce(computedDashForce.y);
								}
								yield return null;
							}
							_controller.GravityActive(true);
						}
						yield return null;
						_animator.ResetTrigger("JumpBack");
						_animator.SetBool("Shoot", true);
						SoundObjects[0].Play();
						SoundObjects[0].SetParameter("Airborne", 1f);
						yield return new WaitForSeconds(PauseBeforeToss);
						StartShoot();
						yield return new WaitForSeconds(TossDuration);
						SoundObjects[0].SetParameter("Airborne", 0f);
						_animator.SetBool("Shoot", false);
						StopShoot();
						_animator.ResetTrigger("Damage");
						yield return new WaitForSeconds(PauseAfterToss);
						// Rolls a new count of extra smashes and resets the counter and fly timer,
						// so the next FLY waits a full FlyDuration.
						NumberOfAttack = Random.Range(0, 2);
						NumberOfAttackPerformed = 0;
						behavior = AIBehavior.FLY;
						elapsedTime = Time.time;
						SoundObjects[4].Play();
						_animator.SetTrigger("Notice");
						break;
				}
				yield return null;
			}
		}
		#endregion

		#region Debug

		protected virtual void OnDrawGizmosSelected()
		{
			DrawDetectionRadiusGizmo(Color.yellow, DetectRadius, DetectionOriginOffset);
		}
		#endregion

		#region SFX

		public void TCM_GetHit()
		{
			SoundObjects[3].Play();
		}
        #endregion
	}
}
