/*
 * Runs a boss fight as one coroutine state machine. The boss makes charge attacks and an intern
 * kick, then flies to a far attack point. Each landing leads either to a meteor shower or to a
 * sing-and-explode followed by a tired phase, and then back to idle. Counters local to
 * BehaviorRoutine set this order, and the behavior field holds the current state. Public TCM_ and
 * SFX_ methods are entry points for sounds, the intro fly-in, the story explosion feedback and a
 * fly-away death sequence.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using FMODUnity;

namespace SyviNo
{
	public class TCM_007BossCraigAI : TCM_EnemyAI
	{
		public bool IntroAnim = false;
		/// <summary>
		/// Needs at least three points. The charge logic treats element 0 as the left edge, element
		/// 2 as the right edge and element 1 as the point between them.
		/// </summary>
		public Transform[] AttackPoints;
        public Transform IntroPoints;

        [Header("Idle")]
        public float DelayStartAI = 1;
		public float IdleDuration = 0.5f;

		[Header("Charging")] 
		public float ChargeUpDelay = 0.5f;
		public float ChargeEndDelay = 0.2f;
		public float ChargeTurnDelay = 0.3f;
		[System.Serializable]
		public enum AIBehavior
		{
			IDLE,
			CHARGE_ATTACK,
			KICK_INTERN,
			FLY_UP,
			FLY_DOWN,
			METEOR_INTERN,
			SING_AND_EXPLODE,
			TIRED
		}
		protected AIBehavior behavior = AIBehavior.IDLE;
		
		[Header("Kick Intern")] 
		public float KickInternDuration = 0.5f;
		
		[Header("Fly")]
		public float FlyHeight = 10;
		public float FlySpeed = 1;
		public float FlyWaitDuration = 1;
		public float TakeOffDelay = 1;
		public float LandingDelay = 1;
		public string FlyAnim;
		public MMFeedbacks TakeOffEffect;
		public MMFeedbacks LandingEffect;
		
		[Header("Meteor Intern")]
		public PathedProjectile MeteorInternPrefab;
		public Transform MeteorInternSpawnLocation;
		public float MeteorInternDuration = 1;
		public int MeteorInternSpawnMin = 5;
		public int MeteorInternSpawnMax = 10;
		public float MeteorInternSpawnInterval = 1f;
		public float MeteorInternSpawnOffsetX = 5;
		public float MeteorInternFallDist = 10;
		public float MeteorInternFallSpeed = 1;
		public string MeteorInternAnim;
		
		
		[Header("Sing & Explode")]
		public string SingAnim;
		public float ExplosionDelay = 1;
		public GameObject ExplosionPrefab;
		public float ExplosionDuration = 1;
		public string TiredAnim;
		
		[Header("Tired")]
		public float TiredDuration = 2;

		[Header("StoryExplotion")]
		public MMFeedbacks ExplodeEndFeedback;
		public Transform EndingLocale;
		
		protected BoxCollider2D boxCollider;

		private bool Hidden;
		
		[Header("SoundObjects")]
		public List<StudioEventEmitter> SoundObjects;
		
		protected override void Initialization()
		{			
			base.Initialization();
			boxCollider = GetComponent<BoxCollider2D>();
			ExplodeEndFeedback?.Initialization(this.gameObject);
			_health.OnDeath += StopBehaviour;
			_health.OnDeath += StopMelee;
		}

		protected override IEnumerator BehaviorRoutine()
		{
			yield return new WaitForFixedUpdate();
			behavior = AIBehavior.IDLE;
			
			var idleTime = Time.time;
			// Random.Range with ints excludes the maximum, so a round has 1 or 2 charge attacks.
			// The other frequencies give one kick per round, one extra round before flying, and
			// one meteor landing before a sing-and-explode landing.
			var chargeAttackFrequency = Random.Range(1, 3);
			var chargeAttackCount = 0;
			var kickInternFrequency = 1;
			var kickInternCount = 0;
			var chargeAttackToKickInternFrequency = 1;
			var chargeAttackToKickInternCount = 0;
			var chargeAttackToMeteorInternFrequency = 1;
			var chargeAttackToMeteorInternCount = 0;

			// Wait until the AI is initialized
			yield return new WaitUntil(() => _isInit);

			// Not allow any custom logics before the AI has been activated
			_controller.StopUpdate();
			StopMelee();
			StopShoot();
			EnableCharacterLogic();
			Move(Vector2.zero);
			// With IntroAnim the sprite stays hidden until TCM_RunAppear shows it. Hidden records
			// that the hide was done and is cleared once the routine is activated.
			if (IntroAnim && Hidden == false)
			{
				Hidden = true;
				if (gameObject.GetComponent<SpriteRenderer>() != null)
				{
					gameObject.GetComponent<SpriteRenderer>().enabled = false;
				}
			}
			
			if (!StartActivated)
			{
				// Wait until the AI is activated
				yield return new WaitUntil(IsActivated);
			}
			_controller.StartUpdate();
			Hidden = false;
			yield return new WaitForSeconds(DelayStartAI);
			
			while (true)
			{
				// Deactivation stops sounds 0 to 5, hides the sprite and leaves the loop, which
				// ends the routine instead of idling.
				if (!IsActivated())
				{
					SoundObjects[0].Stop();
					SoundObjects[1].Stop();
					SoundObjects[2].Stop();
					SoundObjects[3].Stop();
					SoundObjects[4].Stop();
					SoundObjects[5].Stop();
            
					if(gameObject.GetComponent<SpriteRenderer>() != null)
					{
						gameObject.GetComponent<SpriteRenderer>().enabled = false;
					}
					break;
				}

				var time = Time.time;
				switch (behavior)
				{
					case AIBehavior.IDLE:
						// Trace with a first draw of 2: charge, charge, kick. The third branch
						// then starts a second round (for example 1 charge, then a kick), and the
						// idle after that takes off. That third branch leaves behavior and
						// idleTime unchanged, so the next frame carries on at once.
						if (time - idleTime > IdleDuration)
						{
							if (chargeAttackCount < chargeAttackFrequency)
							{
								behavior = AIBehavior.CHARGE_ATTACK;
								SetChargeAttack();
								_animator.SetBool("ChargeUp", true);
								SoundObjects[0].Play();
								SoundObjects[0].SetParameter("Charging", 1);
								yield return new WaitForSeconds(ChargeUpDelay);
								chargeAttackCount++;
								ChargeAttack();
							}
							else if (kickInternCount < kickInternFrequency)
							{
								FaceTarget(_player.transform.position);
								yield return null;
								behavior = AIBehavior.KICK_INTERN;
								kickInternCount++;
							}
							else if (chargeAttackToKickInternCount < chargeAttackToKickInternFrequency)
							{
								chargeAttackToKickInternCount++;
								chargeAttackFrequency = Random.Range(1, 3);
								chargeAttackCount = 0;
								kickInternCount = 0;
							}
							else
							{
								chargeAttackFrequency = Random.Range(1, 3);
								chargeAttackCount = 0;
								kickInternCount = 0;
								chargeAttackToKickInternCount = 0;
								behavior = AIBehavior.FLY_UP;
								SoundObjects[2].Play();
								SoundObjects[2].SetParameter("Airborne", 0f);
								PlayAnimation(true, FlyAnim);
								var FlyToLocation = new Vector3(transform.position.x,FlyHeight,transform.position.z);
								yield return new WaitForSeconds(TakeOffDelay);
								Disappear(FlyToLocation, FlySpeed);
								TakeOffEffect?.PlayFeedbacks(transform.position, transform.localScale);
							}
						}
						break;
					case AIBehavior.CHARGE_ATTACK:
						// The charge goes on, with StartMelee called each frame, while CheckMelee
						// holds. When it fails, the boss is snapped to the destination's x and
						// turned if the sign of localScale.x points away from the player.
						if (!CheckMelee())
						{
							StopChargeAttack();
							if(_player.transform.position.x > this.transform.position.x && transform.localScale.x < 0){
								Move(Vector2.left, false);
								_animator.SetTrigger("Turn");
								FaceTarget(_player.transform.position);
							}
							else if(_player.transform.position.x < this.transform.position.x && transform.localScale.x > 0){
								Move(Vector2.right, false);
								_animator.SetTrigger("Turn");
								FaceTarget(_player.transform.position);
							}
							SoundObjects[0].SetParameter("Charging", 0);
							_animator.SetBool("ChargeUp", false);
							yield return new WaitForSeconds(ChargeEndDelay);
							Move(Vector2.zero);
							behavior = AIBehavior.IDLE;
							idleTime = Time.time;
						}
						else
						{
							ChargeAttack();
						}
						break;
					case AIBehavior.KICK_INTERN:
						SoundObjects[1].Play();
						StartShoot();
						_animator.SetTrigger("Shoot");
						Move(Vector2.zero);
						yield return new WaitForSeconds(KickInternDuration);
						StopShoot();
						behavior = AIBehavior.IDLE;
						idleTime = Time.time;
						break;
					case AIBehavior.FLY_UP:
						PlayAnimation(true, FlyAnim);
						// Once the boss has disappeared, it waits FlyWaitDuration and then drops
						// from FlyHeight onto the attack point farthest from where it took off.
						if (!IsAppeared())
						{
							yield return new WaitForSeconds(FlyWaitDuration);
							SoundObjects[2].SetParameter("Airborne", 0f);
							behavior = AIBehavior.FLY_DOWN;
							var LandingPointPosition = GetLandingPoint().position;
							var flyingPoint = new Vector3(LandingPointPosition.x, FlyHeight, LandingPointPosition.z);
							Appear(flyingPoint, LandingPointPosition, FlySpeed);
							PlayAnimation(true, FlyAnim);
							yield return null;
						}
						break;
					case AIBehavior.FLY_DOWN:
						PlayAnimation(true, FlyAnim);
						if (IsAppeared())
						{
							PlayAnimation(false, FlyAnim);
							SoundObjects[2].SetParameter("Airborne", 1f);
							LandingEffect?.PlayFeedbacks(transform.position, transform.localScale);
							yield return new WaitForSeconds(LandingDelay);
							// chargeAttackToMeteorInternCount goes from 0 to 1 after a meteor
							// phase and back to 0 here, so landings alternate between
							// METEOR_INTERN and SING_AND_EXPLODE.
							if (chargeAttackToMeteorInternCount < chargeAttackToMeteorInternFrequency)
							{
								behavior = AIBehavior.METEOR_INTERN;
							}
							else
							{
								chargeAttackToMeteorInternCount = 0;
								behavior = AIBehavior.SING_AND_EXPLODE;
							}
							FaceTarget(_player.transform.position);
						}
						break;
					
					case AIBehavior.METEOR_INTERN:
						SoundObjects[6].Play();
						PlayAnimation(true, MeteorInternAnim);
						// Spawning runs as its own coroutine, so it keeps going after
						// MeteorInternDuration sends the boss back to IDLE. For example, 8 spawns
						// at the default 1 s interval take about 8 s.
						StartCoroutine(MetoerIntern());
						yield return new WaitForSeconds(MeteorInternDuration);
						PlayAnimation(false, MeteorInternAnim);
						chargeAttackToMeteorInternCount++;
						behavior = AIBehavior.IDLE;
						idleTime = Time.time;
						break;
					
					case AIBehavior.SING_AND_EXPLODE:
						PlayAnimation(true, SingAnim);
						SoundObjects[3].Play();
						yield return new WaitForSeconds(ExplosionDelay);
						Instantiate(ExplosionPrefab, transform.position, Quaternion.identity);
						yield return new WaitForSeconds(ExplosionDuration);
						PlayAnimation(false, SingAnim);
						behavior = AIBehavior.TIRED;
						break;
					
					case AIBehavior.TIRED:
						// Drops any Damage trigger left over from hits during the attack so the
						// hit reaction does not play over the tired animation.
						_animator.ResetTrigger("Damage");
						PlayAnimation(true, TiredAnim);
						yield return new WaitForSeconds(TiredDuration);
						PlayAnimation(false, TiredAnim);
						yield return new WaitForSeconds(0.5f);
						behavior = AIBehavior.IDLE;
						idleTime = Time.time;
						break;
				}

				yield return null;
			}
		}
		
        public void SFX_GetHitSound()
		{
			SoundObjects[4].Play();
		}
        public void SFX_DeathSound()
        {
            SoundObjects[5].Play();
        }

		#region Charge Attack

		private Transform ChargeDestination;

		/// <summary>
		/// Picks the destination and faces it before the charge-up wait. StopChargeAttack later
		/// moves the boss to this destination's x.
		/// </summary>
		private void SetChargeAttack()
		{
			ChargeDestination = GetChargeAttackPoint();
			FaceTarget(ChargeDestination.position);
		}

		private void ChargeAttack()
		{
			StartMelee();
		}

		private void StopChargeAttack()
		{
			StopMelee();
			transform.position = new Vector3(ChargeDestination.position.x, transform.position.y, transform.position.z);
		}

		public void TCM_InternSlamAnimationComplete()
		{
			
		}

		/// <summary>
		/// From at or beyond an edge point the charge goes to the middle point, otherwise to the
		/// edge on the player's side. With points at x -10, 0 and 10, a boss at -10 goes to 0. A
		/// boss at 3 goes to 10 when the player is at 8, and to -10 when the player is at 1.
		/// </summary>
		protected virtual Transform GetChargeAttackPoint()
		{
			var res = transform;
			var dir = _player.transform.position.x > transform.position.x ? 1 : -1; // -1: left, 1: right
			if (transform.position.x <= AttackPoints[0].position.x || transform.position.x >= AttackPoints[2].position.x)
			{
				res = AttackPoints[1];
			}
			else
			{
				res = dir == 1 ? AttackPoints[2] : AttackPoints[0];
			}

			return res;
		}
        
		/// <summary>
		/// Returns the attack point farthest from the boss by 2D distance, the first one on ties,
		/// or the boss's own transform when every distance is zero. A boss at x 9 with points at
		/// -10, 0 and 10 gets distances 19, 9 and 1, so it lands at -10.
		/// </summary>
		protected virtual Transform GetLandingPoint()
		{
			var res = transform;
			var max = 0f;
			foreach (var point in AttackPoints)
			{
				var distance = Vector2.Distance(point.position, transform.position);
				if (distance > max)
				{
					max = distance;
					res = point;
				}
			}

			return res;
		}
		#endregion
		
		#region MeteorIntern

		private IEnumerator MetoerIntern()
		{
			// The int overload excludes its upper bound, hence the + 1: the defaults give 5 to 10
			// meteors. Each spawns at a random x within ±MeteorInternSpawnOffsetX / 2 (±2.5 by
			// default) of the spawn point and is sent straight down by MeteorInternFallDist.
			var spawnCount = Random.Range(MeteorInternSpawnMin, MeteorInternSpawnMax + 1);
			for (var i = 0; i < spawnCount; i++)
			{
				PathedProjectile meteorIntern = Instantiate(MeteorInternPrefab);
				var offsetX = Random.Range(-MeteorInternSpawnOffsetX / 2, MeteorInternSpawnOffsetX / 2);
				var interpolationPosition = MeteorInternSpawnLocation.position;
				interpolationPosition.x += offsetX;
				meteorIntern.transform.position = interpolationPosition;
				var targetPosition = MeteorInternSpawnLocation.position + new Vector3(offsetX, -MeteorInternFallDist);
				meteorIntern.Initialize(targetPosition, MeteorInternFallSpeed);
				yield return new WaitForSeconds(MeteorInternSpawnInterval);
			}

			yield return null;
		}
		#endregion
		
		#region Dialogues
		
		/// <summary>
		/// Resets _isAppeared and shows the sprite that was hidden when IntroAnim is set, then
		/// starts the fly-in.
		/// </summary>
		public void TCM_RunAppear()
		{
			_isAppeared = false;
			if (gameObject.GetComponent<SpriteRenderer>() != null)
			{
				gameObject.GetComponent<SpriteRenderer>().enabled = true;
			}
			StartCoroutine(runappear());
		}
		
		/// <summary>
		/// Drops the boss from FlyHeight onto IntroPoints and waits a frame, then waits until
		/// IsAppeared. Only after landing does it restart controller updates and play the landing
		/// effect.
		/// </summary>
		private IEnumerator runappear()
		{
            FaceTarget(_player.transform.position);
            SoundObjects[2].Play();
            SoundObjects[2].SetParameter("Airborne", 0f);
            var IntroPointPosition = IntroPoints.position;
            var flyingPoint = new Vector3(IntroPointPosition.x, FlyHeight, IntroPointPosition.z);
            Appear(flyingPoint, IntroPointPosition, FlySpeed);
            PlayAnimation(true, FlyAnim);
            yield return new WaitForEndOfFrame();
            yield return new WaitUntil(() => IsAppeared());
            PlayAnimation(false, FlyAnim);
            _controller.StartUpdate();
            SoundObjects[2].SetParameter("Airborne", 1f);
            LandingEffect?.PlayFeedbacks(transform.position, transform.localScale);
            yield return new WaitForSeconds(LandingDelay);
        }
		#endregion
		#region Explode
		
		public void TCM_ExplodeHideBoss()
		{			
			// Takes the scale from the first player in LevelManager, so at least one player must
			// be registered.
			ExplodeEndFeedback?.PlayFeedbacks(this.transform.position, LevelManager.Instance.Players[0].transform.localScale);
		}
		
		#endregion
		#region DeathSequence

		/// <summary>
		/// Clears the sing, meteor and tired animation flags and stops melee and shooting at once.
		/// runDeath repeats the stops a frame later and flies the boss away.
		/// </summary>
		public void TCM_DeathSequence()
		{
			StartCoroutine(runDeath());
			PlayAnimation(false, SingAnim);

			PlayAnimation(false, MeteorInternAnim);
			
			PlayAnimation(false, TiredAnim);
			StopMelee();
			StopShoot();
		}
		
		private IEnumerator runDeath()
		{
			yield return new WaitForEndOfFrame();
			StopMelee();
			StopShoot();
			Move(Vector2.zero);
			// Takes off as in FLY_UP, waits until the boss has disappeared, and then deactivates
			// the whole GameObject.
			_animator.Play("007_Fly_TakeOff");
			SoundObjects[2].Play();
			SoundObjects[2].SetParameter("Airborne", 0f);
			PlayAnimation(true, FlyAnim);
			var FlyToLocation = new Vector3(transform.position.x,FlyHeight,transform.position.z);
			yield return new WaitForSeconds(TakeOffDelay);
			Disappear(FlyToLocation, FlySpeed);
			TakeOffEffect?.PlayFeedbacks(transform.position, transform.localScale);
			yield return new WaitForEndOfFrame();
			yield return new WaitUntil(() => !IsAppeared());
			SoundObjects[2].SetParameter("Airborne", 1f);
			gameObject.SetActive(false);
			yield return null;
		}
		#endregion
	}
}
