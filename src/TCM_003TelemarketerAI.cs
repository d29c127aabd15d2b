/*
 * Runs a melee enemy that waits for initialization and activation, then StartDelay in real time,
 * then alternates between starting a melee attack and idling for IdleDuration. Once IsActivated
 * returns false the loop ends for good. Simulate chooses whether the controller runs and knockback
 * applies while waiting. TCM_FacingDirection turns the enemy and restores knockback immunity once
 * it is grounded.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;
namespace SyviNo
{
	public class TCM_003TelemarketerAI : TCM_EnemyAI
	{
		public enum AIBehavior {IDLE, MELEE }

		[Header("Idle")]
		public float StartDelay = 0f;
		public float IdleDuration;
		public bool Simulate;
		
		[Header("SoundObject")] 
		public List<FMODUnity.StudioEventEmitter> SoundObjects;
		
		protected AIBehavior behavior;
		
		/// <summary>
		/// Keeps the OnHit subscription to one, so a restarted routine does not add TCM_GetHitSFX
		/// twice.
		/// </summary>
		protected bool hitSound;
		
		protected override IEnumerator BehaviorRoutine()
		{
			// Starting in MELEE makes the first pass attack before any idle wait.
			behavior = AIBehavior.MELEE;
			StopMelee();
			yield return new WaitForFixedUpdate();
			_damageOnTouch.enabled = true;
			
			yield return new WaitUntil(() => _isInit);

			if (Simulate)
			{
				_controller.StartUpdate();
				ImmuneToKnockback(false);
			}
			else
			{
				ImmuneToKnockback(true);
				_controller.StopUpdate();
				SoundObjects[1].Play();
			}

			if (!hitSound)
			{
				hitSound = true;
				_health.OnHit += TCM_GetHitSFX;
			}
			

			if (!StartActivated)
			{
				yield return new WaitUntil(() => IsActivated());
			}
			_controller.StartUpdate();

			yield return new WaitForSecondsRealtime(StartDelay);
			while (true)
			{
				// The break ends the coroutine, so reactivation needs BehaviorRoutine to be
				// started again.
				if (!IsActivated())
				{
					break;
				}

				switch (behavior)
				{
					case AIBehavior.IDLE:
						yield return new WaitForSeconds(IdleDuration);
						behavior = AIBehavior.MELEE;
						break;
					case AIBehavior.MELEE:
						if (_meleeAbility)
						{
							// StartMelee is retried each frame until the ability reports running;
							// if _meleeAbility is null the MELEE case does nothing and the loop
							// spins each frame.
							while (!_meleeAbility.MeleeRunning())
							{
								StartMelee();
								yield return new WaitForEndOfFrame();
							}

							SoundObjects[1].Stop();
							SoundObjects[0].Play();
							if (_meleeAbility)
							{
								yield return new WaitForSeconds(_meleeAbility.MeleeCooldown);
							}

							SoundObjects[1].Play();
							behavior = AIBehavior.IDLE;
							_animator.ResetTrigger("Damage");
							yield return null;
						}
						break;
				}
				yield return null;
			}
		}

		public void TCM_GetHitSFX()
		{
			SoundObjects[2].Play();
		}
		
		public void TCM_FacingDirection(int FaceValue)
		{
			FaceDirection(FaceValue);
			StartCoroutine(CheckGround());
		}

		/// <summary>
		/// Waits past the current frame and until grounded before setting knockback immunity.
		/// </summary>
		private IEnumerator CheckGround()
		{
			yield return new WaitForEndOfFrame();
			yield return new WaitUntil(() => IsGrounded());
			ImmuneToKnockback(true);
			yield return null;
		}

		
		
	}

}
