/*
 * Runs a flying enemy as a coroutine state machine: after setup it stays frozen until activated or
 * a target is in range, then loops through IDLE, FLY, SHOOT and TURN, falling back to IDLE
 * whenever the target leaves DetectRadius. FLY moves by blending the previous velocity with a
 * steering vector each frame, so turns are gradual. Hits reported through _health.OnHit go to
 * HitOutOfAir, which drops the enemy out of flight, forces IDLE and starts a second coroutine that
 * restores flight after RestoreFlightDelay. Both coroutines share behavior and _hitOutOfAir, so
 * the main routine re-checks behavior after each timed wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using FMODUnity;
namespace SyviNo
{
	/// <summary>
	/// Yoga enemy Shooter
	/// </summary>
	public class TCM_033YogaShooterAI : TCM_EnemyAI
	{
		#region Detection

		public LayerMask TargetLayer;
		public LayerMask GroundLayer;

		[Header("Detection")] public float DetectRadius = 5f;
		public Vector3 DetectionOriginOffset = new Vector3(0f, 0f, 0f);
		#endregion
		#region  AI Logic
		public enum AIBehavior { IDLE, FLY, SHOOT, TURN }
		/// <summary>
		/// Written by both BehaviorRoutine and HitOutOfAir; a hit can change it while the routine
		/// is suspended in a wait.
		/// </summary>
		protected AIBehavior behavior;
		#endregion

		#region Idle

		[Header("Idle")]
		public float IdleDuration = 3f;
		#endregion

		#region Fly
		[Header("Fly")]
		public float SteerMagnitude = 1f;
		public float StayAwayDistance = 20f;
		public float FlyHeight = 10f;
		public float FlyDuration = 1f;
		#endregion
		#region  Shoot
		[Header("Shoot")]
		public float ShootDelay = 0.33f;
		public float ShootDuration = 1f;
		public float ShootCooldown = 1f;
		public float ShootDistance = 5f;
		public int NumberOfProjectile = 3;
		public Vector3 FlyTargetOffset;
		public GameObject ProjectileSpawnPoint;

		public string ShootAnim = "Shoot";
		#endregion

		#region  Turn
		[Header("Turn")]
		public float TurnDuration = 1f;
		public string TurnAnim = "Turn";
		#endregion

		#region Hit Out Of Flight

		[Header("Hit Out Of Flight")]
		public float RestoreFlightDelay = 0.2f;

		#endregion


	
		protected Vector2 aimDirection;
		protected Vector2 velocityDirection;
		protected Vector2 steering;
		protected RaycastHit2D ray2DGround;
		protected Vector2 velocity;

		#region Sound

		[Header("Sound Objects")]
		public List<StudioEventEmitter> SoundObjects;
		//0. Drink
		//1. Get Hit
		//2. Shoot

		#endregion

		#region Initialization

		protected override void Initialization()
		{
			base.Initialization();
			// Subscribes HitOutOfAir so every reported hit can interrupt flight and shooting.
			_health.OnHit += this.HitOutOfAir;
		}
		#endregion
		#region Behavior

		/// <summary>
		/// Process the AI attack logic
		/// </summary>
		protected override IEnumerator BehaviorRoutine()
		{

			yield return new WaitForFixedUpdate();
			behavior = AIBehavior.IDLE;

			// Starts as right, so if the player is on the left on the first FLY frame the enemy
			// switches to TURN at once.
			Vector2 previousPlayerDirection = Vector2.right;


			yield return new WaitUntil(() => _isInit);

			_controller.SetForce(Vector2.zero);
			StopShoot();

			// Both timers start before the activation wait, so if that wait lasts longer than
			// IdleDuration (for example 5 s against 3 s), the first IDLE to FLY switch happens as
			// soon as a target is detected.
			float idleTime = Time.time;
			float flyTime = Time.time;
			// Controller updates stay stopped while waiting for activation so the enemy stays
			// frozen; StartUpdate below resumes them.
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
			_hitOutOfAir = false;


			while (true)
			{
				if (!_isInit || !IsActivated())
				{
					behavior = AIBehavior.IDLE;
					yield return null;
				}
				float time = Time.time;
				switch (behavior)
				{
					case AIBehavior.IDLE:
						Move(Vector2.zero);
						velocity = Vector2.zero;
						// Leaving IDLE needs both conditions: IdleDuration elapsed since idleTime
						// and a target inside DetectRadius.
						if (time - idleTime > IdleDuration && DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer))
						{
							behavior = AIBehavior.FLY;
							flyTime = Time.time;
						}
						break;
					case AIBehavior.FLY:
						StopShoot();
						// Flight is forced on every FLY frame except during the window opened by
						// HitOutOfAir.
						_flyAbility.AlwaysFlying = !_hitOutOfAir;
						aimDirection = ((FlyTargetOffset + _player.transform.position) - transform.position).normalized;
						// Inside StayAwayDistance the steering is the current direction plus up,
						// which pushes the enemy up and onward. Otherwise it is aim minus current
						// direction: with a current direction of (1,0) and an aim of (0,1) the
						// steering is (-1,1).
						if (Vector2.Distance(_player.transform.position, transform.position) < StayAwayDistance)
						{
							//steering away from player, ignore forward direction
							steering = velocityDirection + (Vector2.up);
						}
						else
						{
							//steering towards desired position
							steering = (aimDirection - velocityDirection);
						}

						// Ground within FlyHeight below adds one unit of upward steering so the
						// enemy keeps its altitude.
						ray2DGround = Physics2D.Raycast(transform.position, Vector2.down, FlyHeight, GroundLayer);
						if (ray2DGround.collider != null)
						{
							steering.y += 1f;
						}

						steering *= SteerMagnitude;

						//redirecting movement drampening old
						velocityDirection = (velocity + (steering)).normalized;
						velocity = velocityDirection * _flyAbility.FlySpeed;
						Move(velocityDirection);
						// A shot is considered only after FlyDuration has passed since flyTime,
						// and only while the offset target point is within ShootDistance and the
						// weapon is idle.
						if (time - flyTime > FlyDuration)
						{
							if (Vector3.Distance(transform.position, FlyTargetOffset + _player.transform.position) < ShootDistance &&
								_shootAbility && _shootAbility.CurrentWeapon && _shootAbility.CurrentWeapon.WeaponState.CurrentState == Weapon.WeaponStates.WeaponIdle)
							{
								behavior = AIBehavior.SHOOT;
							}
						}
						// The later checks on this frame override earlier ones: a side change sets
						// TURN even if SHOOT was just chosen, and losing the target sets IDLE over
						// both.
						Vector2 playerDirection = _player.transform.position.x < transform.position.x ? Vector2.left : Vector2.right;

						if (playerDirection != previousPlayerDirection)
						{
							previousPlayerDirection = playerDirection;
							behavior = AIBehavior.TURN;
						}

						FaceDirection(playerDirection.x);


						if (!DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer))
						{
							behavior = AIBehavior.IDLE;
							idleTime = Time.time;
						}
						break;
					case AIBehavior.SHOOT:
						SoundObjects[2].Play();
						Move(Vector2.zero);
						FaceTarget(_player.transform.position);
						_animator.SetTrigger(ShootAnim);
						float lookOffset = _character.IsFacingRight ? 0f : 180f;
						// Captured before ShootDelay, so the weapon aims at where the player was
						// when the shot was triggered.
						Vector3 lookDirection = _player.transform.position - transform.position;
						yield return new WaitForSeconds(ShootDelay);
						// A hit during the wait may have switched behavior to IDLE; this stops the
						// shot from starting in that case.
						if (behavior != AIBehavior.SHOOT) break;
						StartShoot();
						if (_shootAbility)
						{
							// Adds 180 degrees when facing left. With the player straight left,
							// (-1,0) gives 180, plus 180 makes 360, which is the same rotation as
							// 0.
							float angle = Mathf.Atan2(lookDirection.y, lookDirection.x) * Mathf.Rad2Deg + lookOffset;
							Quaternion rotation = Quaternion.AngleAxis(angle, Vector3.forward);
							_shootAbility.CurrentWeapon.transform.rotation = rotation;
						}
						yield return new WaitForSeconds(ShootDuration);
						StopShoot();
						yield return new WaitForSeconds(ShootCooldown);
						if (behavior != AIBehavior.SHOOT) break;
						// Resetting flyTime makes the enemy fly for another full FlyDuration
						// before the next shot.
						behavior = AIBehavior.FLY;
						flyTime = Time.time;
						break;

					case AIBehavior.TURN:
						Move(Vector2.zero);
						FaceTarget(_player.transform.position);
						_animator.SetTrigger(TurnAnim);
						yield return new WaitForSeconds(TurnDuration);
						// If a hit reset behavior during the turn, the reset is kept and the state
						// does not go back to FLY.
						if (behavior != AIBehavior.TURN) break;
						behavior = AIBehavior.FLY;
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
		#region Out Of Flight


		protected bool _hitOutOfAir;
		/// <summary>
		/// called when getting hit.  stops the yoga owl from flying
		/// </summary>
		public void HitOutOfAir()
		{
			// The guard ignores further hits during the window, so only one restore coroutine runs
			// at a time.
			if (!_hitOutOfAir)
			{
				_hitOutOfAir = true;
				_flyAbility.AlwaysFlying = false;
				_flyAbility.StopFlight();
				StopShoot();
				behavior = AIBehavior.IDLE;
				StartCoroutine(WaitAndRestoreFlight());
			}

		}

		/// <summary>
		/// After the delay it clears the flag and restarts flight; the FLY case then keeps
		/// AlwaysFlying true again.
		/// </summary>
		protected IEnumerator WaitAndRestoreFlight()
		{
			yield return new WaitForSeconds(RestoreFlightDelay);
			_hitOutOfAir = false;
			_flyAbility.AlwaysFlying = true;
			_flyAbility.StartFlight();
		}
		#endregion

		public void TCM_GetHitSound()
		{
			SoundObjects[1].Play();
		}

		public void TCM_Drink()
		{
			SoundObjects[0].Play();
		}
	}
}
