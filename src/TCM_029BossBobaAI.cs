/*
 * Drives a flying boss enemy through an intro and then a loop of attacks, built on TCM_EnemyAI and
 * a separate glider object whose Animator is animated alongside the boss. BehaviorRoutine resets
 * the fight, waits for initialisation and activation, slides the boss in, and then runs a state
 * machine. In it, IDLE asks MoveSet for the next move, and each attack case runs to completion
 * before setting the state back to IDLE and restarting the idle timer. MoveSet summons turrets as
 * health falls past thresholds and otherwise rotates through the three attacks. TCM_RunDisappear
 * stops the loop and hands over to DisappearRoutine, which clears turrets and flies the boss away.
 * SoundObjects is read by fixed index up to 6, so it needs at least seven emitters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using SyviNo;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
namespace SyviNo
{
	public class TCM_029BossBobaAI : TCM_EnemyAI
	{
		[Header("Glider")]
		public GameObject GliderObj;
		/// <summary>
		/// Fetched from GliderObj in Initialization. The glider's flying, bomb, laser and turn
		/// states are set on this Animator in step with the boss's own _animator.
		/// </summary>
		protected Animator Glider;
		public string GliderFlyAnim = "Flying";
		public string GliderBombAnim = "ThrowBomb";
		public string GliderLaserAnim = "ShootLaser";

		[Header("Idle")]
		public Vector3 OriginOffset;
		public LayerMask TargetLayer;
		public LayerMask ObstacleLayer;
		public AnimationCurve OscilateCurve;
		public float OscilateAmplitude = 1f;
		public float IdleDuration = 0.5f;
		public float FlySpeed = 20;

		[Header("Throw Bomb")]
		public Transform[] ThrowBombPoint = new Transform[2];
		public float ThrowBombFlySpeed = 20;
		public TCM_ProjectileSpawner BombSpawner;
		public float TurnDelay = 0.5f;
		/// <summary>
		/// Each of these three flags marks one attack as already used in the current round. MoveSet
		/// reads and resets them.
		/// </summary>
		protected bool b_BombThrow = false;

		public Weapon LaserWeapon;
		public Transform LaserAttachment;
		[Header("Shoot Laser")]
		public float LaserFlySpeed = 20;
		public float LaserShootDuration = 1f;
		protected bool b_ShootLaser = false;

		[Header("Summon Turret")]
		public GameObject TurretObj;
		public Transform[] SummonPoint = new Transform[2];
		public float PreSpawnDelay;
		public float MoveDelay;
		public float EndingDelay;
		public float SpawnTurretHeight;
		public float TurretMoveSpeed;
		/// <summary>
		/// These hold fractions of MaximumHealth until the first run of BehaviorRoutine, which
		/// rescales them in place to absolute health values. For example, with a maximum of 200,
		/// values of 0.66 and 0.33 become 132 and 66. Index n is the threshold for the n-th turret
		/// summon.
		/// </summary>
		public float[] HealthPercent = new float[2];
		
		/// <summary>
		/// Counts turret summons already granted by MoveSet and serves as the index into
		/// HealthPercent. It is reset to 0 at the start of BehaviorRoutine.
		/// </summary>
		int numberOfTurrestSpawned = 0;
		/// <summary>
		/// Slots that match the SummonPoint indices. The SUMMON_TURRET case uses them to steer a
		/// new turret away from an occupied point, and both the restart and the disappear routine
		/// destroy whatever they hold.
		/// </summary>
		GameObject[] spawnedTurrets = new GameObject[2];

		public float AfterShootDelay;
		[Header("Throw Plunger")]
		public Transform[] AcidPool = new Transform[2];
		public Transform[] PlungerLandingPoint = new Transform[2];
		public float JumpDuration =.5f;
		public float LandingDuration = 0.5f;
		public float JumpHeight = 10;
		public string JumpAnim = "Jump";
		public float DisappearDuration;
		public AnimationCurve JumpHeightCurve;
		public Weapon PlungerWeapon;
		public Transform PlungerAttachment;
		protected bool b_ThrowPlunger = false;

		[Header("Death")] 
		public Vector2 deathKnockback;
		public GameObject KillProjectileBox;
		[Header("Sound Objects")] 
		public List<StudioEventEmitter> SoundObjects;
		public enum AIBehavior
		{
			IDLE,
			THROW_BOMB,
			SHOOT_LASER,
			SUMMON_TURRET,
			THROW_PLUNGER
		}
		/// <summary>
		/// The current state. DisappearRoutine also reads it to tell whether the boss is
		/// mid-plunger attack and therefore separated from its glider.
		/// </summary>
		protected AIBehavior behavior;
		/// <summary>
		/// Despite the name, this stores the glider's world position taken when the plunger attack
		/// begins. The glider is flown back from this spot on the final jump.
		/// </summary>
		protected Vector3 _gliderStartLocalPos;
		/// <summary>
		/// Runs the base setup first, then caches the glider's Animator, which later calls need to
		/// exist before the behaviour starts.
		/// </summary>
		protected override void Initialization()
		{
			base.Initialization();
			Glider = GliderObj.GetComponent<Animator>();

		}
		protected override IEnumerator BehaviorRoutine()
		{
			// Waits one physics step so the resets below run after the current fixed update.
			yield return new WaitForFixedUpdate();
			KillProjectileBox.SetActive(false);
			transform.localEulerAngles = Vector3.zero;
			float idleTime = Time.time;
			float tempElapesedTime = 0;
			Vector3 Startlocale = Vector3.zero;
			Vector3 destination = Vector3.zero;
			// Clears turret state so that a restarted fight begins with no turrets and with the
			// first health threshold active again.
			numberOfTurrestSpawned = 0;
			foreach (var spawnedTurret in spawnedTurrets)
			{
				if (spawnedTurret != null) Destroy(spawnedTurret);
			}
			// The spawn and hover positions below come from ThrowBombPoint, so they are read only
			// after initialisation is done.
			yield return new WaitUntil(() => _isInit);
			destination = ThrowBombPoint[0].position;
			// The boss starts 30 units left of the first bomb point and slides to it once
			// activated.
			Startlocale = destination - new Vector3(30,0,0);
			transform.position = Startlocale;


			
			
			
			ImmuneToKnockback(true);
			FaceDirection(1);
			// Reattaches the glider and zeroes its local offset. This undoes the detaching done
			// during the plunger attack, in case the routine restarted mid-attack.
			GliderObj.transform.parent = transform;
			GliderObj.transform.localScale = Vector3.one;
			GliderObj.transform.localPosition = Vector3.zero;
			_animator.SetBool("Landed",false);
			BombSpawner.DeactivateSpawner();
			StopShoot();
			// The conversion to absolute values happens only while the first entry is still a
			// fraction. A later restart therefore finds it at 1 or more and skips rescaling, as
			// long as the scaled value reached 1.
			if ((HealthPercent[0] < 1))
			{
				HealthPercent[0] = _health.MaximumHealth * HealthPercent[0];
				HealthPercent[1] = _health.MaximumHealth * HealthPercent[1];
			}
			// The controller is paused during the scripted intro so its own movement does not
			// fight the position lerp. It is restarted after the slide.
			_controller.StopUpdate();
			Move(Vector2.zero, true);
			_controller.SetForce(Vector2.zero);
			Glider.SetBool(GliderFlyAnim,false);
			yield return null;
			yield return new WaitUntil(() => IsActivated());
			Glider.SetBool(GliderFlyAnim,true);
			float startelapsedTime = 0;
			// The counter adds raw seconds and Lerp clamps at 1, so the entry takes about one
			// second whatever the distance.
			while (startelapsedTime < 1)
			{
				startelapsedTime += Time.deltaTime;
				transform.position = Vector3.Lerp(Startlocale, destination,startelapsedTime);
				yield return new WaitForEndOfFrame();
			}
			transform.position = destination;
			yield return null;
			_controller.StartUpdate();
			
			float currentTime = Time.time;
			behavior = AIBehavior.IDLE;
			
			// Activation is checked only here, between states, so an attack already in progress
			// plays to its end before the loop exits.
			while (true)
			{
				if (!IsActivated())
					break;
				
				currentTime = Time.time;
				switch (behavior)
				{
					//////////////////////// IDLE ////////////////////////
					case AIBehavior.IDLE :
						Move(Vector2.zero, true);
						// The boss hovers in place until IdleDuration seconds have passed since
						// the last attack ended. Then MoveSet picks the next state.
						if (currentTime - idleTime > IdleDuration)
						{
							yield return new WaitForEndOfFrame();
							behavior = MoveSet();
						}
						break;
					//////////////////////// THROW_BOMB ////////////////////////
					case AIBehavior.THROW_BOMB:
						// Flies to the far bomb point and back, with the bomb spawner active on
						// both passes and the bomb sound playing. Each pass stops once the boss is
						// within 1 unit of the target, and the position is then snapped exactly
						// onto the point.
						_flyAbility.FlySpeed = ThrowBombFlySpeed;
						PlayGliderAnimation(GliderBombAnim,true);
						destination = GetFurthestPoint(ThrowBombPoint, transform.position).position;
						FaceTarget(destination);
						yield return new WaitForSeconds(TurnDelay);
						BombSpawner.ActivateSpawner();
						SoundObjects[6].Play();
						do
						{
							MoveTowardsTarget(destination, 0.01f);
							yield return null;
						} while (Vector2.Distance(transform.position, destination) > 1f);

						Move(Vector2.zero, true);
						BombSpawner.DeactivateSpawner();
						transform.position = destination;
						SoundObjects[6].Stop();
						// The boss now stands on one end of the run, so the "furthest" point is
						// the opposite end, the one it started from.
						destination = GetFurthestPoint(ThrowBombPoint, transform.position).position;
						FaceTarget(destination);
						_animator.SetTrigger("Turn");
						Glider.SetTrigger("Turn");
						yield return new WaitForSeconds(TurnDelay);
						BombSpawner.ActivateSpawner();
						SoundObjects[6].Play();
						do
						{
							MoveTowardsTarget(destination, 0.01f);
							yield return null;
						} while (Vector2.Distance(transform.position, destination) > 1f);

						BombSpawner.DeactivateSpawner();
						transform.position = destination;
						// Flips facing after the return pass so that the boss looks back across
						// the arena while the turn animation plays.
						if (_character.IsFacingRight)
						{
							FaceDirection(-1);
						}
						else
						{
							FaceDirection(1);
						}
						Move(Vector2.zero, true);
						SoundObjects[6].Stop();
						_animator.SetTrigger("Turn");
						Glider.SetTrigger("Turn");
						yield return new WaitForSeconds(.5f);
						PlayGliderAnimation(GliderBombAnim, false);
						behavior = AIBehavior.IDLE;
						idleTime = Time.time;
						break;
					//////////////////////// SHOOT_LASER ////////////////////////
					case AIBehavior.SHOOT_LASER:
						// Swaps to the laser weapon and starts at the acid pool closest to the
						// boss. It faces right at pool 0 and left at pool 1, which assumes pool 0
						// is the left-hand one.
						_flyAbility.FlySpeed = LaserFlySpeed;
						ChangeWeapon(LaserWeapon, LaserAttachment);
						destination = GetClosestPoint(AcidPool, transform.position).position;
						Glider.SetBool("PrepareLaser", true);
						_animator.SetTrigger("Turn");
						_animator.SetBool("PrepareLaser", true);
						if (destination == AcidPool[0].position)
						{
							FaceDirection(1);
						}
						else
						{
							FaceDirection(-1);
						}

						// Each pass of this loop waits 0.5 s and then travels one leg. Counter 0
						// goes to the pool and then retargets the bomb point of the same index,
						// counter 1 goes up to that point and then retargets the pool, and counter
						// 2 goes back to the pool and ends the loop.
						int LaserPartolLoop = 0;
						while (true)
						{
							yield return new WaitForSeconds(0.5f);
							do
							{
								MoveTowardsTarget(destination, 0.01f);
								// If the ray finds a target while the boss is moving, it fires and
								// leaves the move loop early. After LaserShootDuration it stops
								// shooting and finishes the remaining distance of the leg.
								if (DetectTargetLine(1f, 100,
									    OriginOffset, DetectRayMethod.RAY, true, false,
									    false, false, TargetLayer, ObstacleLayer))
								{
									_animator.SetTrigger("FireLaser");
									Glider.SetTrigger("FireLaser");

									StartShoot();
									SoundObjects[1].Play();
									break;
								}

								yield return null;
							} while (Vector2.Distance(transform.position, destination) > 1f);

							Move(Vector2.zero, true);
							yield return new WaitForSeconds(LaserShootDuration);
							StopShoot();
							if (Vector2.Distance(transform.position, destination) > 1f)
							{
								do
								{
									MoveTowardsTarget(destination, 0.01f);
									yield return null;
								} while (Vector2.Distance(transform.position, destination) > 1f);

								Move(Vector2.zero, true);
							}

							yield return null;
							if (LaserPartolLoop == 0)
							{
								if (destination == AcidPool[0].position)
								{
									destination = ThrowBombPoint[0].position;
								}
								else
								{
									destination = ThrowBombPoint[1].position;
								}

								LaserPartolLoop++;
							}
							else if (LaserPartolLoop == 1)
							{
								LaserPartolLoop++;
								if (destination == ThrowBombPoint[0].position)
								{
									destination = AcidPool[0].position;
								}
								else
								{
									destination = AcidPool[1].position;
								}
							}
							else
							{
								break;
							}
						}

						LaserPartolLoop = 0;
						// Teleports to the pool on the other side, faces inward, and aims at the
						// bomb point of that index, so the second side starts from the pool with
						// the climb as its first leg.
						destination = GetFurthestPoint(AcidPool, transform.position).position;
						transform.position = destination;
						if (destination == AcidPool[0].position)
						{
							destination = ThrowBombPoint[0].position;
							FaceDirection(1);
						}
						else
						{
							destination = ThrowBombPoint[1].position;
							FaceDirection(-1);
						}

						// Here the counter starts at 0 while the target is already the bomb point,
						// so the legs run bomb point, pool, bomb point, and then the loop breaks.
						// The final snap below leaves the boss on that bomb point.
						while (true)
						{
							yield return new WaitForSeconds(0.5f);
							do
							{
								MoveTowardsTarget(destination, 0.01f);
								if (DetectTargetLine(1f, 100f,
									    OriginOffset, DetectRayMethod.RAY, true, false,
									    false, false, TargetLayer, ObstacleLayer))
								{
									_animator.SetTrigger("FireLaser");
									Glider.SetTrigger("FireLaser");

									StartShoot();
									SoundObjects[1].Play();
									break;
								}

								yield return null;
							} while (Vector2.Distance(transform.position, destination) > 1f);

							Move(Vector2.zero, true);
							yield return new WaitForSeconds(LaserShootDuration);
							StopShoot();
							if (Vector2.Distance(transform.position, destination) > 1f)
							{
								do
								{
									MoveTowardsTarget(destination, 0.01f);
									yield return null;
								} while (Vector2.Distance(transform.position, destination) > 1f);

								Move(Vector2.zero, true);
							}

							yield return null;
							if (LaserPartolLoop == 1)
							{
								if (destination == AcidPool[0].position)
								{
									destination = ThrowBombPoint[0].position;
								}
								else
								{
									destination = ThrowBombPoint[1].position;
								}

								LaserPartolLoop++;
							}
							else if (LaserPartolLoop == 0)
							{
								LaserPartolLoop++;
								if (destination == ThrowBombPoint[0].position)
								{
									destination = AcidPool[0].position;
								}
								else
								{
									destination = AcidPool[1].position;
								}
							}
							else
							{
								break;
							}
						}

						transform.position = destination;
						_animator.SetBool("PrepareLaser", false);
						Glider.SetBool("PrepareLaser", false);
						behavior = AIBehavior.IDLE;
						idleTime = Time.time;
						break;
					//////////////////////// SUMMON_TURRET ////////////////////////
					case AIBehavior.SUMMON_TURRET:
						// Spawns the turret at the boss's position with DetectionRadius 0, so it
						// does not track the player while it is being moved into place.
						SoundObjects[2].Play();
						_animator.SetBool("SummonTurret",true);
						var tempTurret = Instantiate(TurretObj);
						tempTurret.transform.position = transform.position;
						var turret = tempTurret.GetComponent<TCM_EnvironmentRotateTowardsPlayer>();
						turret.DetectionRadius = 0;
						yield return new WaitForSeconds(PreSpawnDelay);
						tempElapesedTime = 0;
						Startlocale = tempTurret.transform.position;
						destination = Startlocale +Vector3.up * SpawnTurretHeight;
						while (tempElapesedTime < 1f)
						{
							
							// Progress grows by speed divided by distance each second, which moves
							// the turret at TurretMoveSpeed units per second. For example, a
							// height of 5 and a speed of 10 gives 2 per second, so the rise takes
							// 0.5 s.
							tempElapesedTime += TurretMoveSpeed/SpawnTurretHeight * Time.deltaTime;
							tempTurret.transform.position = Vector3.Lerp(Startlocale, destination, tempElapesedTime);
							yield return new WaitForEndOfFrame();
						}
						tempTurret.transform.position = destination;
						yield return new WaitForSeconds(MoveDelay);
						Startlocale = tempTurret.transform.position;
						// Targets the summon point nearest the raised turret. If that slot already
						// holds a turret, the turret is redirected to the other point, and the
						// slot it ends up in is overwritten.
						destination = GetClosestPoint(SummonPoint, Startlocale).position;
						if (destination == SummonPoint[0].position)
						{
							if (spawnedTurrets[0] != null)
							{
								destination = SummonPoint[1].position;
								spawnedTurrets[1] = tempTurret;
							}
							else
							{
								spawnedTurrets[0] = tempTurret;
							}
						}
						else if (destination == SummonPoint[1].position)
						{
							if (spawnedTurrets[1] != null)
							{
								destination = SummonPoint[0].position;
								spawnedTurrets[0] = tempTurret;
							}
							else
							{
								spawnedTurrets[1] = tempTurret;
							}
						}


						tempElapesedTime = 0;
						// The distance is measured once so the sideways move also runs at
						// TurretMoveSpeed units per second.
						float distanceTurret = Vector3.Distance(destination, Startlocale);
						while (tempElapesedTime < 1f)
						{
							tempElapesedTime += TurretMoveSpeed/ distanceTurret * Time.deltaTime;
							tempTurret.transform.position = Vector3.Lerp(Startlocale, destination, tempElapesedTime);
							yield return new WaitForEndOfFrame();
						}
						tempTurret.transform.position = destination;
						// Detection is turned on only after the turret has settled on its summon
						// point.
						turret.DetectionRadius = 100;
						_animator.SetBool("SummonTurret",false);
						yield return new WaitForSeconds(EndingDelay);
						behavior = AIBehavior.IDLE;
						idleTime = Time.time;
						break;
					//////////////////////// THROW_PLUNGER ////////////////////////
					case AIBehavior.THROW_PLUNGER:
						// Detaches the glider into the boss's parent so it stays hovering while
						// the boss jumps, and records the glider's world position and its offset
						// from the boss so it can rejoin later.
						_gliderStartLocalPos = GliderObj.transform.position;
						Vector3 gliderOffset = _gliderStartLocalPos - transform.position;
						GliderObj.transform.parent = transform.parent;
						ChangeWeapon(PlungerWeapon,PlungerAttachment);
						Startlocale = transform.position;
						Vector3 MovementOffsets = Startlocale;
						destination = GetClosestPoint(PlungerLandingPoint, transform.position).position;
						tempElapesedTime = 0;
						_animator.SetBool(JumpAnim,true);
						SoundObjects[3].Play();
						// Each jump is an arc lasting JumpDuration seconds. X and Y are lerped
						// from start to end, and JumpHeightCurve times JumpHeight is added to Y.
						// With JumpDuration 0.5, progress rises by twice deltaTime per frame. The
						// first two jumps sample the curve at t, and the last two sample it at 1 −
						// t.
						while (tempElapesedTime < 1f)
						{
							tempElapesedTime += Time.deltaTime / JumpDuration;
							MovementOffsets.x = Mathf.Lerp(Startlocale.x, destination.x, tempElapesedTime);
							MovementOffsets.y = Mathf.Lerp(Startlocale.y, destination.y, tempElapesedTime) +
							                    JumpHeightCurve.Evaluate(tempElapesedTime) * JumpHeight;
							transform.position = MovementOffsets;
							yield return new WaitForEndOfFrame();
						}
						_animator.SetBool("Landed",true);
						transform.position = destination;
						idleTime = Time.time;
						SoundObjects[4].Play();
						// Waits LandingDuration seconds, measured from the landing, by polling
						// Time.time each frame.
						while (currentTime - idleTime < LandingDuration)
						{
							currentTime = Time.time;
							yield return null;
						}
						SoundObjects[5].Play();
						_animator.SetTrigger("ThrowPlunger");
						// Shooting is held for a single frame so the plunger weapon fires once.
						StartShoot();
						yield return new WaitForEndOfFrame();
						StopShoot();
						idleTime = Time.time;
						while (currentTime - idleTime < AfterShootDelay)
						{
							currentTime = Time.time;
							yield return null;
						}
						_animator.SetBool("Landed",false);
						Startlocale = transform.position;
						// Jumps into the nearest acid pool and stays there for DisappearDuration
						// seconds before reappearing at the other pool.
						destination = GetClosestPoint(AcidPool, transform.position).position;
						tempElapesedTime = 0;
						SoundObjects[3].Play();
						while (tempElapesedTime < 1f)
						{
							tempElapesedTime += Time.deltaTime / JumpDuration;
							MovementOffsets.x = Mathf.Lerp(Startlocale.x, destination.x, tempElapesedTime);
							MovementOffsets.y = Mathf.Lerp(Startlocale.y, destination.y, tempElapesedTime) +
							                    JumpHeightCurve.Evaluate(tempElapesedTime) * JumpHeight;
							transform.position = MovementOffsets;
							yield return new WaitForEndOfFrame();
						}
					
						transform.position = destination;
						yield return new WaitForSeconds(DisappearDuration);
						destination = GetClosestPoint(AcidPool, transform.position).position;
						if (destination == AcidPool[0].position)
						{
							destination = AcidPool[1].position;
							FaceDirection(-1);
						}
						else
						{
							destination = AcidPool[0].position;
							FaceDirection(1);
						}

						transform.position = destination;
						Startlocale = destination;
						// Jumps out to the landing point nearest the new pool, throws a second
						// plunger, and then jumps to the nearest bomb point.
						destination = GetClosestPoint(PlungerLandingPoint, transform.position).position;
						tempElapesedTime = 0;
						SoundObjects[3].Play();
						while (tempElapesedTime < 1f)
						{
							tempElapesedTime += Time.deltaTime / JumpDuration;
							MovementOffsets.x = Mathf.Lerp(Startlocale.x, destination.x, tempElapesedTime);
							MovementOffsets.y = Mathf.Lerp(Startlocale.y, destination.y, tempElapesedTime) +
							                    JumpHeightCurve.Evaluate(1f-tempElapesedTime) * JumpHeight;
							transform.position = MovementOffsets;
							yield return new WaitForEndOfFrame();
						}
						transform.position = destination;
						_animator.SetBool("Landed",true);
						SoundObjects[4].Play();
						yield return new WaitForSeconds(LandingDuration);
						_animator.SetTrigger("ThrowPlunger");
						SoundObjects[5].Play();
						StartShoot();
						yield return new WaitForEndOfFrame();
						StopShoot();
						yield return new WaitForSeconds(AfterShootDelay);
						_animator.SetBool("Landed",false);
						Startlocale = destination;
						destination = GetClosestPoint(ThrowBombPoint,transform.position).position;
						tempElapesedTime = 0;
						SoundObjects[3].Play();
						while (tempElapesedTime < 1f)
						{
							tempElapesedTime += Time.deltaTime / JumpDuration;
							MovementOffsets.x = Mathf.Lerp(Startlocale.x, destination.x, tempElapesedTime);
							MovementOffsets.y = Mathf.Lerp(Startlocale.y, destination.y, tempElapesedTime) +
							                    JumpHeightCurve.Evaluate(1f-tempElapesedTime) * JumpHeight;
							transform.position = MovementOffsets;
							// On this last jump the glider is flown from its recorded spot to the
							// boss's end point plus the original offset, so the two arrive
							// together before the glider is reparented.
							GliderObj.transform.position = Vector3.Lerp(_gliderStartLocalPos, destination + gliderOffset,tempElapesedTime);
							yield return new WaitForEndOfFrame();
						}
						SoundObjects[4].Play();
						_animator.SetBool("Landed",true);
						_animator.SetBool(JumpAnim,false);
						transform.position = destination;
						GliderObj.transform.parent = transform;
						GliderObj.transform.localScale = Vector3.one;
						GliderObj.transform.localPosition = Vector3.zero;
						Glider.SetTrigger("Turn");
						behavior = AIBehavior.IDLE;
						idleTime = Time.time;
						break;
				}
				yield return null;
			}
		}

		/// <summary>
		/// Skips the call when the glider Animator is missing or the parameter name is empty.
		/// Otherwise it sets that bool parameter.
		/// </summary>
		public virtual void PlayGliderAnimation(string name, bool play)
		{
			if ((Glider != false) && (name != ""))
			{
				Glider.SetBool(name, play);
			}
		}
		/// <summary>
		/// Turret summons take priority. If fewer summons than SummonPoint entries have happened
		/// and health is below the current threshold, the count advances and SUMMON_TURRET is
		/// returned. Only one summon is granted per call, so a big drop past both thresholds
		/// produces summons on consecutive idles.
		/// </summary>
		public AIBehavior MoveSet()
		{
			if (numberOfTurrestSpawned < SummonPoint.Length)
			{
				if (_health.CurrentHealth < HealthPercent[numberOfTurrestSpawned])
				{
					numberOfTurrestSpawned++;
					return AIBehavior.SUMMON_TURRET;
				}
			}

			// Starts at a random attack from 0 to 2 and steps forward past any already used this
			// round. Past 2, it clears all three flags once every attack is used and restarts at
			// 0. For example, with bomb and laser used and a roll of 0, it returns THROW_PLUNGER.
			// Because the scan restarts at 0 after the flags are cleared, each new round opens
			// with THROW_BOMB.
			int random = Random.Range(0, 3);
			while (true)
			{
				if (random == 0)
				{
					if (!b_BombThrow)
					{
						b_BombThrow = true;
						return AIBehavior.THROW_BOMB;
					}
					random++;
				}
				else if (random == 1)
				{
					if (!b_ShootLaser)
					{
						b_ShootLaser = true;
						return AIBehavior.SHOOT_LASER;
					}
					random++;
				}
				else if (random == 2)
				{
					if (!b_ThrowPlunger)
					{
						b_ThrowPlunger = true;
						return AIBehavior.THROW_PLUNGER;
					}
					random++;
				}
				else
				{
					if (b_BombThrow && b_ThrowPlunger && b_ShootLaser)
					{
						b_BombThrow = false;
						b_ThrowPlunger = false;
						b_ShootLaser = false;
					}
					random = 0;
				}
			}
		}

		/// <summary>
		/// Plays the emitter at the given position in SoundObjects. The index must lie inside the
		/// list.
		/// </summary>
		public void TCM_PlaySound(int index)
		{
			SoundObjects[index].Play();
		}
		/// <summary>
		/// Stops the bomb spawner and the behaviour loop before deactivating, so no attack step
		/// keeps running while the exit routine moves the boss.
		/// </summary>
		public void TCM_RunDisappear()
		{
			BombSpawner.DeactivateSpawner();
			StopBehaviour();
			Deactivate();
			StartCoroutine(DisappearRoutine());
		}
		/// <summary>
		/// Enables KillProjectileBox and destroys any summoned turrets. If the boss was in the
		/// plunger attack, it first jumps back to the nearest bomb point, collecting the glider on
		/// the way. Then it rises and hides itself.
		/// </summary>
		IEnumerator DisappearRoutine()
		{
			StopShoot();
			KillProjectileBox.SetActive(true);
			foreach (var spawnedTurret in spawnedTurrets)
			{
				if (spawnedTurret != null) Destroy(spawnedTurret);
			}
			
			
			// This branch applies only while the state is still THROW_PLUNGER, which is the attack
			// in which the glider may be detached from the boss.
			if (behavior == AIBehavior.THROW_PLUNGER)
			{
				Vector3 StartPoint = transform.position;
				Vector3 EndPoint = GetClosestPoint(ThrowBombPoint, transform.position).position;
				float startelapsedTime = 0;
				Vector2 RetPoint = transform.position;
				SoundObjects[3].Play();
				FaceTarget(EndPoint);
				while (startelapsedTime < 1f)
				{
					startelapsedTime += Time.deltaTime / JumpDuration;
					RetPoint.x = Mathf.Lerp(StartPoint.x, EndPoint.x, startelapsedTime);
					RetPoint.y = Mathf.Lerp(StartPoint.y, EndPoint.y, startelapsedTime) +
					             JumpHeightCurve.Evaluate(1f - startelapsedTime) * JumpHeight;
					transform.position = RetPoint;
					// Unlike the attack's own final jump, this one moves the glider to the end
					// point itself with no offset before reattaching it.
					GliderObj.transform.position = Vector3.Lerp(_gliderStartLocalPos, EndPoint,startelapsedTime);
					yield return new WaitForEndOfFrame();
				}
				SoundObjects[4].Play();
				_animator.SetBool("Landed",true);
				_animator.SetBool(JumpAnim,false);
				transform.position = EndPoint;
				GliderObj.transform.parent = transform;
				GliderObj.transform.localScale = Vector3.one;
				GliderObj.transform.localPosition = Vector3.zero;
				Glider.SetTrigger("Turn");
				yield return null;
			}

			Vector3 riseStartPoint = transform.position;
			// The final rise moves the boss 60 units straight up over 1.5 seconds. Progress is
			// elapsed time divided by 1.5, and then the GameObject is deactivated.
			Vector3 riseEndPoint = riseStartPoint + new Vector3(0,60,0);
			float riseElapsedTime = 0;
			while (riseElapsedTime < 1.5f)
			{
				riseElapsedTime += Time.deltaTime;
				transform.position = Vector3.Lerp(riseStartPoint, riseEndPoint, riseElapsedTime/1.5f);
				yield return new WaitForEndOfFrame();
			}
			gameObject.SetActive(false);
			yield return null;
		}
	}
}
