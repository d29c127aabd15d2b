/*
 * Drives an enemy through a coroutine state machine that cycles idle, rush, drift and tired. It
 * stays frozen until a target enters the detection circle (or until activation), then rushes in
 * one direction. A target overhead, a side collision or ground within DriftFromWallDistance ahead
 * flips the direction and starts a timed drift at DriftSpeed. After RushDuration it becomes tired,
 * then idle again. SoundObjects is used by index: 0 while waiting or tired, 1 while rushing, 2 on
 * drift and 3 on hit, so it needs at least four entries.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;

namespace SyviNo
{
	public class TCM_002FlamingTrolleyPusherAI : TCM_EnemyAI
	{
		public enum AIBehavior {IDLE, RUSH, DRIFT, TIRED }

		[Header("Idle")] 
		public float DetectRadius = 5f;
		public Vector3 DetectionOriginOffset = new Vector3(0f, 0f, 0f);
		public LayerMask TargetLayer;
		
		[Header("Rush")] 
		public string StartRushAnim = "StartRun";
		public float RushDuration = 3f;
		public float RushDelay = 0.5f;
		
		[Header("Drift")] 
		public float DriftFromWallDistance = 5f;
		public string DriftAnim = "Drift";
		public float DriftDelay = 0.5f;
		public float DriftSpeed = 10f;
		
		[Header("Tired")] 
		public float TiredDuration = 3f;
		public string TiredAnimation;
		public ParticleSystem FireTrail;
		public LayerMask GroundLayer;
		[Header("SoundObject")] 
		public List<FMODUnity.StudioEventEmitter> SoundObjects;
		protected AIBehavior behavior;
		
		/// <summary>
		/// Holds the horizontal movement speed from before a drift so it can be put back when the
		/// drift ends; it is overwritten at the start of each drift.
		/// </summary>
		private float OriMovementSpeed;

		protected override IEnumerator BehaviorRoutine()
		{
			StopMelee();
			yield return new WaitForFixedUpdate();
			_damageOnTouch.enabled = true;
			
			yield return new WaitUntil(() => _isInit);
			
			// Controller updates stay paused while the start condition below is awaited and resume
			// once it holds, so the enemy does not move before then.
			_controller.StopUpdate();
			SoundObjects[0].Play();
			
			// With StartActivated the enemy wakes when a target enters the detection circle;
			// otherwise it waits for IsActivated.
			if (StartActivated)
			{
				yield return new WaitUntil(() => DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer));
			}
			else
			{
				yield return new WaitUntil(() => IsActivated());
			}
			
			_controller.StartUpdate();
			behavior = AIBehavior.IDLE;
			var moveDirection = Vector2.right;
			var rushTime = 0f;
			var tiredTime = 0f;
			ImmuneToKnockback(false);
			while (true)
			{
				var currentTime = Time.time;
				switch (behavior)
				{
					case AIBehavior.IDLE:
						PlayAnimation(false, TiredAnimation);
						Move(Vector2.zero);
						// The IDLE case blocks here until a target is detected, switches to RUSH
						// in the same pass and waits RushDelay before the rush starts moving.
						yield return new WaitUntil(() => DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer));
						SoundObjects[0].Stop();
						FireTrail.enableEmission = true;
						behavior = AIBehavior.RUSH;
						SoundObjects[1].Play();
						// Starts the RushDuration clock; drifts return to RUSH without resetting
						// it, so time spent drifting counts toward the rush length.
						rushTime = Time.time;
						ImmuneToKnockback(true);
						_animator.SetTrigger(StartRushAnim);
						yield return new WaitForSeconds(RushDelay);
						break;
					
					case AIBehavior.RUSH:
						// A target anywhere within 50 units straight above reverses the heading
						// and starts a drift.
						var raycastAbove = Physics2D.Raycast(transform.position, Vector2.up, 50f, TargetLayer);
						if (raycastAbove.collider != null)
						{
							behavior = AIBehavior.DRIFT;
							_animator.SetTrigger(DriftAnim);
							if (moveDirection == Vector2.right)
							{
								moveDirection = Vector2.left;
							}
							else
							{
								moveDirection = Vector2.right;
							}
						}
						else if (DetectCollision(true, false))
						{
							behavior = AIBehavior.DRIFT;
							_animator.SetTrigger(DriftAnim);
							// Colliding right while facing right gives left; every other case
							// gives right.
							if (_controller.State.IsCollidingRight && _character.IsFacingRight)
							{
								moveDirection = Vector2.left;
							}
							else
							{
								moveDirection = Vector2.right;
							}
						}
						else
						{
							RaycastHit2D raycastHorizontal;

							if (_character.IsFacingRight)
							{
								// Casts ahead in the facing direction; with DriftFromWallDistance
								// 5, ground 4 units ahead triggers a drift and flips the heading.
								raycastHorizontal = Physics2D.Raycast(transform.position, Vector2.right, DriftFromWallDistance, GroundLayer);
							}
							else
							{
								raycastHorizontal = Physics2D.Raycast(transform.position, Vector2.left, DriftFromWallDistance, GroundLayer);
							}

							if (raycastHorizontal.collider != null)
							{
								behavior = AIBehavior.DRIFT;
								_animator.SetTrigger(DriftAnim);
								if (moveDirection == Vector2.right)
								{
									moveDirection = Vector2.left;
								}
								else
								{
									moveDirection = Vector2.right;
								}
							}
						}

						// Checked after the drift tests, so in a frame that picked DRIFT an
						// expired rush still turns the state to TIRED, keeping the flipped
						// direction.
						if (currentTime - rushTime > RushDuration)
						{
							FireTrail.enableEmission = false;
							SoundObjects[0].Play();
							SoundObjects[1].Stop();
							behavior = AIBehavior.TIRED;
							tiredTime = Time.time;
							_animator.ResetTrigger("Damage");
						}
						Move(moveDirection);
						break;
					
					
					case AIBehavior.DRIFT:
						SoundObjects[1].Stop();
						SoundObjects[2].Play();
						// moveDirection already holds the new heading, so moving opposite to it
						// keeps the enemy sliding in its old direction at DriftSpeed.
						OriMovementSpeed = _horizontalMovement.MovementSpeed;
						_horizontalMovement.MovementSpeed = DriftSpeed;
						if (moveDirection.x < 0f)
							Move(Vector2.right, false);
						else
							Move(Vector2.left, false);
						float ElapsedTime = 0f;
						
						// Slides for DriftDelay seconds summed from deltaTime; a heading of left
						// means sliding right, so touching a wall on the right stops the slide
						// early.
						while (ElapsedTime < DriftDelay)
						{
							if (moveDirection.x < 0f)
							{
								if (_controller.State.IsCollidingRight)
								{
									Move(Vector2.zero, false);
								}
							}
							else if (_controller.State.IsCollidingLeft)
							{
								Move(Vector2.zero, false);
							}
							
							ElapsedTime += Time.deltaTime;
							yield return new WaitForEndOfFrame();
						}

						SoundObjects[1].Play();
						// Restores the saved speed and resumes the rush without resetting
						// rushTime.
						_horizontalMovement.MovementSpeed = OriMovementSpeed;
						behavior = AIBehavior.RUSH;
						break;

					// Knockback immunity ends here, and after TiredDuration the enemy goes back to
					// IDLE, which waits for detection again.
					case AIBehavior.TIRED:
						ImmuneToKnockback(false);
						Move(Vector2.zero);
						PlayAnimation(true, TiredAnimation);
						if (currentTime - tiredTime > TiredDuration)
						{
							behavior = AIBehavior.IDLE;
						}
						break;

				}
				yield return null;
			}
		}

		/// <summary>
		/// Plays the hit sound at SoundObjects index 3.
		/// </summary>
		public void TCM_GetHitSFX()
		{
			SoundObjects[3].Play();
		}
		
		/// <summary>
		/// Draws active direction of enemy field of view and the colliders hit
		/// </summary>
		protected virtual void OnDrawGizmosSelected()
		{
			// detect wall
			DrawDetectionRadiusGizmo(Color.yellow,DetectRadius, DetectionOriginOffset);       
		}
	}
}
