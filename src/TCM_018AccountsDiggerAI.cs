/*
 * Runs a wall-clinging enemy as one coroutine state machine. It hangs frozen until a target enters
 * DetectRadius (or it is activated), then patrols between LeftPoint and RightPoint with gravity
 * off. When a wide ray finds the target it drops into a melee lunge, lands, may dash-slash during
 * a short idle window, then climbs back to its starting height. Hits from _health raise
 * GetHitBool, which pauses climbing and patrol with gravity on for a short recovery. Horizontal
 * patrol steps come from StepMovement, which moves in the _StepDirection chosen by the patrol
 * loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.CorgiEngine;

namespace SyviNo
{
	public class TCM_018AccountsDiggerAI : TCM_EnemyAI
	{
		/// <summary>
		/// States handled by the switch in BehaviorRoutine; the routine starts in PATROL.
		/// </summary>
		public enum AIBehavior {IDLE, DASH_SLASH, CLIMB_UP, SUSPEND, PATROL, BACK_FLIP}

		/// <summary>
		/// Used both for the initial wake-up check and for starting patrol tracking.
		/// </summary>
		public float			DetectRadius					= 30.0f;
		[Header("Detection")]
		public Vector2			DetectDistance					= new Vector2 (20, 20);
		public Vector3			DetectionOriginOffset			= new Vector3 (0, 0, 0);
		public LayerMask		TargetLayer;
		public LayerMask		ObstacleLayer;
		/// <summary>
		/// Patrol bounds; their positions are copied once after activation, so moving these
		/// transforms later has no effect.
		/// </summary>
		public Transform		LeftPoint;
		public Transform		RightPoint;

		[Header ("Idle")]
		public float			IdleDuration					= 1f;

		[Header ("Dash Slash")]
		public float			DashResetDuration				= 2f;
		public float			DashSlashDuration				= 0.5f;
		public float			DashSlashStartDelay				= 0.5f;
		public float			DashSlashEndDelay				= 1f;

		[Header ("Climb")]
		public float			ClimbSpeed						= 10;
		public string			ClimbAnim						= "Climbing";
		public float			ClimbStepDuration				= 0.3f;
		public float			ClimbGetHitRecoverDuration		= 0.15f;
		[Header (" Lunge")]
		public float			f_LungeDelay;

		[Header ("SoundObjects")]
        public List<FMODUnity.StudioEventEmitter> SoundObjects;
		/// <summary>
		/// Keeps TCM_GetHitSFX from being subscribed again if BehaviorRoutine runs more than once.
		/// </summary>
		protected bool          HitSound;
		
		protected AIBehavior	behavior;

		/// <summary>
		/// Captured in Initialization; the y value is the height CLIMB_UP returns to and the
		/// ceiling for re-climbing in patrol.
		/// </summary>
		protected Vector3		_startLocation;
		protected Vector3		_LeftPoint;
		protected Vector3		_RightPoint;
		/// <summary>
		/// Set by PATROL and consumed by StepMoving; zero means steps do nothing.
		/// </summary>
		protected Vector2		_StepDirection;
		/// <summary>
		/// True for ClimbGetHitRecoverDuration after a hit in CLIMB_UP or PATROL.
		/// </summary>
		private bool GetHitBool;
		private Coroutine GetHitRoutine;

		protected override void Initialization ()
		{
			base.Initialization ();

			_startLocation = transform.position;
			_health.OnHit += GetHitCheck;
		}

		protected override IEnumerator BehaviorRoutine ()
		{
			yield return new WaitForFixedUpdate ();
			
			behavior						= AIBehavior.PATROL;
			float idleTime					= Time.time;
			bool hasDashed					= false;

			yield return new WaitUntil (() => _isInit);

			// The controller stays stopped until activation, so the enemy stays frozen in its
			// climb pose.
			_controller.StopUpdate ();

			PlayAnimation (true, ClimbAnim);
			StopDash 	();
			StopMelee 	();
			Move		(Vector2.zero, true);
			_controller.SetForce (Vector2.zero);
           

            // Silences the first four emitters; index 4 (hit sound) is left alone.
            SoundObjects[0].Stop();
            SoundObjects[1].Stop();
            SoundObjects[2].Stop();
            SoundObjects[3].Stop();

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
                yield return new WaitUntil(() => IsActivated());
            }

            _controller.StartUpdate ();

           
            _LeftPoint = LeftPoint.position;
            _RightPoint = RightPoint.position;
            GetHitBool          = false;

			// One frame passes after StartUpdate before gravity is disabled.
			yield return null;

			// Gravity off lets the enemy cling while patrolling.
			GravityActive (false);

			while (true)
			{
				if (!_isInit || !IsActivated ())
				{
					yield return null;
					continue;
				}

				float time = Time.time;
				switch (behavior)
				{
					case AIBehavior.IDLE:
						GravityActive (true);
						ImmuneToKnockback (false);
						Move (Vector2.zero, true);

						// With IdleDuration 1 and DashResetDuration 2, the target line is checked
						// each frame from 1 s to 3 s after idle starts, if no dash has happened
						// yet. If nothing is seen by 3 s, or a dash already happened, the enemy
						// climbs.
						if (time - idleTime > IdleDuration)
						{
							if (!hasDashed && time - idleTime <= IdleDuration + DashResetDuration)
							{
								if (DetectTargetLine (1f, DetectDistance.x, DetectionOriginOffset, DetectRayMethod.RAY, true, true, false, false, TargetLayer, ObstacleLayer))
								{
									behavior = AIBehavior.DASH_SLASH;
								}
							}

							else
							{
								behavior = AIBehavior.CLIMB_UP;
							}
						}

						break;

					case AIBehavior.DASH_SLASH:
						GravityActive (true);
						// Telegraphs, waits DashSlashStartDelay, then dashes immune to knockback
						// for DashSlashDuration.
						FaceTarget(_player.transform.position);
						_animator.SetTrigger ("StartDash");
						SoundObjects[3].Play();
						yield return new WaitForSeconds (DashSlashStartDelay);

						StartDash ();
						ImmuneToKnockback (true);
						yield return new WaitForSeconds (DashSlashDuration);

						ImmuneToKnockback (false);
						StopDash ();

						behavior	= AIBehavior.IDLE;
						// Restarting the idle timer with hasDashed set means the next idle goes
						// straight to climbing after IdleDuration.
						idleTime	= Time.time;

						hasDashed = true;
						yield return new WaitForSeconds (DashSlashEndDelay);
						break;

					case AIBehavior.CLIMB_UP:
						GravityActive (false);
						PlayAnimation (true, ClimbAnim);
						Move 		(Vector2.zero, true);
						ImmuneToKnockback (false);
						_controller.SetForce(Vector2.zero);
						yield return null;

						_animator.SetFloat ("ClimbValue", 2f);

						float climbPosY				= _startLocation.y;
						GetHitBool = false;
						
						bool ceilingHit				= false;

						// Snaps 2 units up before climbing, so a start within 2 units of
						// _startLocation.y skips the loop.
						transform.position			+= Vector3.up * 2f;

						while (!ceilingHit && transform.position.y < climbPosY)
						{
							// While hit, gravity pulls the enemy down until DelayRecoverGetHit
							// clears the flag.
							if (GetHitBool)
                            {
								GravityActive(true);
								yield return new WaitUntil(() => GetHitBool == false);
							}

							GravityActive(false);
							Move(Vector2.zero, true);
                            _controller.SetForce(Vector2.zero);
                            // Half of ClimbSpeed per second: 10 gives 5 units per second.
                            transform.position 		+= Vector3.up * ClimbSpeed * Time.deltaTime / 2f;

							// An obstacle found by this wide ray ends the climb early.
							ceilingHit = DetectTargetLine (_boxCollider.size.x, 1f, _boxCollider.size * Vector2.up / 2f, DetectRayMethod.WIDE_RAY, false, false, false, true, ObstacleLayer);

							yield return new WaitForEndOfFrame();
						}

						behavior = AIBehavior.PATROL;
						break;

					case AIBehavior.PATROL:
						GravityActive (false);
						_controller.SetForce(Vector2.zero);
						PlayAnimation (true, ClimbAnim);
						ImmuneToKnockback (false);

						_animator.SetFloat ("ClimbValue", 1f);

						// If no target is in range, the state stays PATROL and is rechecked next
						// frame.
						if (DetectTargetRadius (DetectRadius, DetectionOriginOffset, TargetLayer))
						{
							// Only the sign of x matters: target to the left steps left, otherwise
							// right.
							Vector2 targetDirection	= ((Vector2) (_player.transform.position - transform.position)).normalized;
							if (targetDirection.x < 0)
							{                                                                  
								_StepDirection		= Vector2.left;
							}

							else
							{
								_StepDirection		= Vector2.right;
							}

							bool LoopPatrol = true;

							while (true && LoopPatrol)
							{
								// No obstacle at this check while below the start height means the
								// enemy has lost its hold, so it climbs again.
								if (!DetectTargetLine (_boxCollider.size.x, 1f, _boxCollider.size * Vector2.up / 2f, DetectRayMethod.WIDE_RAY, false, false, false, true, ObstacleLayer) &&
									transform.position.y < _startLocation.y)
								{
									behavior			= AIBehavior.CLIMB_UP;
									break;
								}

								if (GetHitBool)
								{
									GravityActive(true);
									yield return new WaitUntil(() => GetHitBool == false);
									GravityActive(false);
									Move(Vector2.zero, true);
                                    _controller.SetForce(Vector2.zero);
                                }

								// Target found: the loop ends after this pass, but the bound
								// checks below still run once.
								if (DetectTargetLine (_boxCollider.size.x, DetectDistance.y, DetectionOriginOffset, DetectRayMethod.WIDE_RAY, false, false, false, true, TargetLayer, ObstacleLayer))
								{									
									PlayAnimation (false, ClimbAnim);
									behavior		= AIBehavior.SUSPEND;
									LoopPatrol = false;
								}

								// Crossing a bound reverses direction; the actual movement only
								// happens through StepMovement.
								if (transform.position.x < _LeftPoint.x)
								{
									_StepDirection = Vector2.right;
								}
								
								if (transform.position.x > _RightPoint.x)
								{
                                    _StepDirection = Vector2.left;
                                }

                                yield return new WaitForEndOfFrame();
							}
						}

						// Clearing the direction makes any later step calls stand still.
						_StepDirection			= Vector2.zero;
						Move (Vector2.zero, true);

						_animator.SetFloat ("ClimbValue", 0f);
						break;

					case AIBehavior.SUSPEND:
						Move (Vector2.zero, true);
						_controller.SetForce(Vector2.zero);
						GravityActive (false);

						PlayAnimation(false, ClimbAnim);
						// SUSPEND lasts one frame before the lunge.
						behavior = AIBehavior.BACK_FLIP;
						break;

					case AIBehavior.BACK_FLIP:
						Move (Vector2.zero, true);
						_controller.SetForce(Vector2.zero);
						GravityActive (false);

						yield return new WaitForSeconds(f_LungeDelay);
						GravityActive (true);
						StartMelee();

						SoundObjects[0].Play();
						SoundObjects[0].GetComponent<FMODUnity.StudioEventEmitter>().SetParameter("Airborne", 1f);
						// Waits at least one frame before the ground check, so starting on the
						// ground does not end the lunge at once.
						do
						{
							yield return null;
						} while (!IsGrounded ());
						StopMelee();
						SoundObjects[0].GetComponent<FMODUnity.StudioEventEmitter>().SetParameter("Airborne", 0f);
						ImmuneToKnockback (false);

						behavior = AIBehavior.IDLE;
						idleTime = Time.time;
						// Reopens the dash window for the next idle.
						hasDashed = false;
						break;
				}

				yield return null;
			}
		}

		/// <summary>
		/// Editor-only gizmos; detection lines are drawn only for IDLE and SUSPEND.
		/// </summary>
		protected virtual void OnDrawGizmosSelected ()
		{
			DrawDetectionRadiusGizmo (Color.yellow, DetectRadius, DetectionOriginOffset);

			switch (behavior)
			{
				case AIBehavior.IDLE:
					DrawDetectionLineGizmo (Color.red, 1f, DetectDistance.x, DetectionOriginOffset, DetectRayMethod.RAY, true, true, false, false);
					break;

				case AIBehavior.SUSPEND:
					DrawDetectionLineGizmo (Color.red, _boxCollider.size.x, DetectDistance.y, DetectionOriginOffset, DetectRayMethod.RAY, false, false, false, true);
					break;
			}
		}

		/// <summary>
		/// Each call starts its own StepMoving coroutine, which moves for ClimbStepDuration and
		/// then stops.
		/// </summary>
		public void StepMovement()
		{
			StartCoroutine (StepMoving ());
		}

		/// <summary>
		/// Hits outside CLIMB_UP and PATROL are ignored; a new hit restarts the timer, so repeated
		/// hits extend the pause.
		/// </summary>
		public void GetHitCheck()
        { 
			if(behavior == AIBehavior.CLIMB_UP || behavior == AIBehavior.PATROL)
            {
				GetHitBool = true;
				if (GetHitRoutine != null)
				{
					StopCoroutine(GetHitRoutine);
				}
				GetHitRoutine = StartCoroutine(DelayRecoverGetHit());
			}
        }

        public void SoundClimbSide()
        {                                
			SoundObjects[1].Play();
		}
		
		public void SoundClimbVertical()
        {
			SoundObjects[2].Play();
		}

        public void TCM_GetHitSFX()
        {
            SoundObjects[4].Play();
        }
		/// <summary>
		/// With the default 0.15, the flag clears 0.15 s after the last hit.
		/// </summary>
		private IEnumerator DelayRecoverGetHit()
        {
			yield return new WaitForSeconds(ClimbGetHitRecoverDuration);
			GetHitBool = false;
		}

		private IEnumerator StepMoving ()
		{
			Move (_StepDirection, true);
			yield return new WaitForSeconds (ClimbStepDuration);
			Move (Vector2.zero, true);
		}
	}
}
