using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using System.Collections;
using MoreMountains.Feedbacks;
using UnityEngine.Events;

namespace SyviNo
{
	/// <summary>
	/// Add this component to a character and it'll be able to take damage, have health bars, die and respawn
	/// Animator parameters : Idle (bool), Damage (trigger), Death (bool), Respawn (bool)
	/// </summary>
	public class TCM_Health : Health
	{
		
		//-----------------------------------------------------------------
		//Declarations
		//-----------------------------------------------------------------
		public bool BecomeEnvironmentWhenDestroy = false;
		public bool ReplenishPlayerEnergy = false;

		[Header("Destroy")]
		/// if this is true, the object will be disabled on destroy, otherwise it'll be destroyed
		public bool HideObjectOnDestroy = true;


		[Header("Hide")]
		public bool DisableController = false;
		public bool DisableRenderer = false;

		[Header("Camera Shake")]
		public bool ApplyCameraShakeOnDeath = false;
		public TCM_CameraShakeObj CameraShakeOnDeath;

		[Header("Flicker")]
		public float FlickerDuration = 0.2f;
		public Color FlickerColor = Color.white;
		public Color AfterFlickerColor = Color.grey;
		public AnimationCurve FlickerCurve = AnimationCurve.Linear(0f, 0f, 1f, 0f);
		public AnimationCurve AfterFlickerCurve = AnimationCurve.Linear(0f, 0f, 1f, 0f);
		public AnimationCurve LastHitFlickerCurve = AnimationCurve.Linear(0f, 0f, 1f, 0f);
		public Color LastHitFlickerColor = Color.clear;
		public bool AfterFlicker = false;
		public Renderer OptionalFlilckerImage = null;

		[Header("Last Hit Invulnerability")]
		[MMReadOnly]
		public bool LastHitInvulnerability;
		public MMFeedbacks LastHitFeedbacks;

		[Header("Things to do when dead")]
		public UnityEvent EnvironmentEvent;

		protected TCM_EntityAI _entityAI;

		protected GameObject _instigatorSaved;

		protected Coroutine _flickerCoroutine;
		protected Coroutine _damageCoroutine;

		/// <summary>
		/// Starts at 1 so InvincibilityPercentage has a defined value before any hit.
		/// </summary>
		protected float _invincibilityDuration = 1;
		protected float _invincibilityTimer;
		/// <summary>
		/// Elapsed part of the invincibility, from 0 (its beginning) to 1 (its end)
		/// </summary>
		public float InvincibilityPercentage { get { return _invincibilityTimer / _invincibilityDuration; } } 


		/// <summary>
		/// Grabs various components, sets the flicker color and the renderer to flicker
		/// </summary>
		protected override void Initialization()
		{		
		
		// Base runs first so _renderer and the other references exist before being overridden
		// below.
		base.Initialization();
		// we get our components
		_entityAI = this.gameObject.MMGetComponentNoAlloc<TCM_EntityAI>();
		// we set our colors
		_flickerColor = FlickerColor;

		// we initialize our Renderer
		if (OptionalFlilckerImage) {
			// The optional renderer replaces the one base found, so flicker targets it instead.
			_renderer = OptionalFlilckerImage;
		}

		// Destroy on death Override
		if( DestroyOnDeath == false )
		{
			// Objects that stay behind as environment start with gravity and their collider on.
			// This return also skips the invincibility reset below.
			if( BecomeEnvironmentWhenDestroy )
			{
				if( _controller )
					_controller.GravityActive( true );

				if( _collider2D != null )
					_collider2D.enabled = true;
			}

			return;
		}
		_invincibilityDuration = 1.0f;
		_invincibilityTimer = 0.0f;
		}

		/// <summary>
		/// Initializes the damage and respawn feedbacks if they've been specified
		/// </summary>
		protected override void InitializeFeedbacks()
		{
			base.InitializeFeedbacks();
			LastHitFeedbacks?.Initialization(this.gameObject);
		}

		/// <summary>
		/// Called every time the object takes damage
		/// </summary>
		/// <param name="damage">The damage the object takes.</param>
		/// <param name="instigator">The thing that's causing the damage.</param>
		/// <param name="flickerDuration">The duration of the object's "flicker" (a visual effect to show that it got hurt).</param>
		/// <param name="invincibilityDuration">Invincibility duration.</param>
		public override void Damage(int damage, GameObject instigator, float flickerDuration, float invincibilityDuration)
		{	
			
			// Kept for Kill, which checks the last instigator's layer.
			_instigatorSaved = instigator;
			_playerHit = false;

		// Zero or negative damage, like a hit while invulnerable, fires OnHitZero and changes
		// nothing.
		if ( damage <= 0 )
		{
			OnHitZero?.Invoke();
			return;
		}

		// if the object is invulnerable, we do nothing and exit
		if ( TemporaryInvulnerable || Invulnerable)
		{
			OnHitZero?.Invoke();
			return;
		}


		// if we're already below zero, we do nothing and exit
		if (CurrentHealth <= 0 && InitialHealth != 0)
		{
			return;
		}

		// we decrease the character's health by the damage
		float previousHealth = CurrentHealth;
		CurrentHealth -= damage;
		OnHit?.Invoke();
		
		// we don't let health go below zero
		if (CurrentHealth < 0)
		{
			CurrentHealth = 0;
		}
		
		// we prevent the character from getting damaged for the set duration
		if (invincibilityDuration > 0)
		{
			// The coroutine handle is kept so DamageEnabled() can cut the invulnerability short.
			DamageDisabled();
			_damageCoroutine = StartCoroutine(DamageEnabled(invincibilityDuration));
		}			

		// we trigger a damage taken event
		MMDamageTakenEvent.Trigger(_character, instigator, CurrentHealth, damage, previousHealth);

		// we trigger a damage animation
		if (_animator != null)
		{
			_animator.SetTrigger("Damage");
		}              

		// we play a sound

		if ( instigator != this.gameObject )
			DamageFeedbacks?.PlayFeedbacks( this.transform.position, LevelManager.Instance.Players[0].transform.localScale );

		// Check if Player Hit
		if( instigator.transform.parent != null && instigator.transform.parent.gameObject == LevelManager.Instance.Players[0].gameObject )
		{
			_playerHit = true;
		}

		Flicker( flickerDuration );
		UpdateHealthBar(true);

		if ( CurrentHealth <= 0 )
		{
			CurrentHealth = 0;
			
			// Player deaths go through LevelManager.KillPlayer; every other object is killed
			// directly.
			if ((_character != null) && (_character.CharacterType==Character.CharacterTypes.Player))
			{
				LevelManager.Instance.KillPlayer (_character);
			}
			else
			{
				Kill();
			}

		}
		}
		
		/// <summary>
		/// When the character gets killed
		/// </summary>
		public override void Kill()
		{
			if( ApplyCameraShakeOnDeath && CameraShakeOnDeath != null )
			{
	   			var shakes = CameraShakeOnDeath.GetCameraShakeInfoWithFalloff2D( transform.position, Camera.main.transform.position );
				Thinksquirrel.CShake.CameraShake.ShakeAll( shakes );
			}


			// Take Damage If Enemy
			if( _instigatorSaved != null && _instigatorSaved.gameObject.layer == 16 && GetComponent<DamageOnTouch>() != null)
			{
				GetComponent<DamageOnTouch>().HitDamageableFeedback?.Initialization( this.gameObject );
				GetComponent<DamageOnTouch>().HitDamageableFeedback?.PlayFeedbacks( transform.position, transform.localScale );
			}
			
			// Replenish Energy To Player
			if( ReplenishPlayerEnergy )
				LevelManager.Instance.Players[0].GetComponent<TCM_Energy>().RewardEnergy();

			// prevents the health from reporting any further damage
			DamageDisabled ();

			// we instantiate the destroy effect
			if ((SpawnSpecialDeath) && _playerHit)
			{
				SpecialDeathFeedback?.PlayFeedbacks( transform.position, transform.localScale );
			}
			else 
			{
				DeathFeedbacks?.PlayFeedbacks( transform.position, transform.localScale );
			}                
			
			// we distribute points if needed
			if (PointsWhenDestroyed != 0)
			{
				CorgiEnginePointsEvent.Trigger (PointsMethods.Add, PointsWhenDestroyed);
			}
			
			// we tell our animator that we're dead
			if (_animator != null)
			{
				_animator.SetTrigger("Death");
			}
			
			// we trigger our death event
			if (OnDeath != null)
			{
				OnDeath();
			}

			// colliders and physics
			if (_controller != null)
			{
				if (CollisionsOffOnDeath)
				{
					_controller.CollisionsOff();
					if (_collider2D != null)
					{
						_collider2D.enabled = false;
					}
				}
				_controller.ResetParameters();
				if (GravityOffOnDeath)
				{
					_controller.GravityActive(false);
				}

				if (ResetForcesOnDeath)
				{
					_controller.SetForce(Vector2.zero);
				}
				if (DeathForce != Vector2.zero)
				{
					_controller.GravityActive(true);
					_controller.SetForce(DeathForce);
				}
			}

			// Disable Controller
			if( DisableController && _controller )
				_controller.enabled = false;

			if( DisableRenderer && _renderer )
				_renderer.enabled = false;

			if (_character != null)
			{
				// we set its dead state to true
				_character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Dead);
				_character.Reset();	
				
				// Player objects are never hidden or destroyed here.
				if (_character.CharacterType==Character.CharacterTypes.Player)
				{
					return;
				}
			}
			
			// we destroy the object, after a delay if one is set
			if (DelayBeforeDestruction > 0)
			{
				// Invoked by name, so DestroyObject must keep that name.
				Invoke("DestroyObject",DelayBeforeDestruction);
			}
			else
			{
				DestroyObject ();
			} 
		}

	
		/// <summary>
		/// What happens when the character revives.
		/// </summary>
		public override void Revive()
		{
			// when the character (re)spawns, we turn the controller and renderer back on if they were disabled
			if (_character)
			{
				if( DisableController && _controller )
					_controller.enabled = true;

				if( DisableRenderer && _renderer )
					_renderer.enabled = true;
			}

			base.Revive ();
		}

		/// <summary>
		/// Destroys the object or revive it if needed
		/// </summary>
		protected override void DestroyObject()
		{
			//* * * * * * * 
			// Become Environment Option
			// * * * * * * * 
			if( DestroyOnDeath == false )
			{
				// Turns the corpse into scenery: AI stops, gravity follows !GravityOffOnDeath, the
				// collider follows !CollisionsOffOnDeath, then EnvironmentEvent fires. The object
				// is never deactivated on this path.
				if( BecomeEnvironmentWhenDestroy )
				{
					if( _entityAI != null )
						_entityAI.StopBehaviour();
					
					if( _controller )
					{
						_controller.GravityActive( GravityOffOnDeath == false );
						_controller.SetForce( Vector2.zero );
					}

					if( _collider2D != null )
						_collider2D.enabled = !CollisionsOffOnDeath;

					this.transform.position = this.transform.position;

					EnvironmentEvent.Invoke();
				}

				return;
			}


			if (_autoRespawn == null) 
			{
				// Both branches deactivate the object; the second also destroys it 0.15 s later.
				if (HideObjectOnDestroy)
					this.gameObject.SetActive(false);
				else
				{
					this.gameObject.SetActive(false);
					Destroy(this.gameObject, 0.15f);
				}

			} else
				_autoRespawn.Kill ();
		}

		
		/// <summary>
		/// Makes the character flicker when hurt
		/// </summary>
		protected override void Flicker(float flickerDuration)
		{	
			if (FlickerSpriteOnHit && (_renderer != null))
			{
				// Each hit restarts the flicker instead of stacking another one.
				if (_flickerCoroutine != null) { StopCoroutine(_flickerCoroutine); }
				_flickerCoroutine = StartCoroutine(Flicker(_renderer, _initialColor, _flickerColor, FlickerCurve, flickerDuration));
			}
		}

		/// <summary>
		/// Coroutine handling the flicker itself (changing the material color) 
		/// </summary>
		/// <returns>The flicker coroutine.</returns>
		/// <param name="renderer">Renderer.</param>
		/// <param name="initialColor">Initial color.</param>
		/// <param name="flickerColor">Flicker color.</param>
		/// <param name="flickerCurve">Flicker curve.</param>
		/// <param name="flickerDuration">Flicker duration.</param>
		protected virtual IEnumerator Flicker(Renderer renderer, Color initialColor, Color flickerColor, AnimationCurve flickerCurve, float flickerDuration)
		{
			if (renderer == null)
			{
				yield break;
			}

			if (!renderer.material.HasProperty("_Color"))
			{
				yield break;
			}

			// Equal colors would give no visible change, so nothing runs.
			if (initialColor == flickerColor)
			{
				yield break;
			}

			// The length comes from the last key of FlickerCurve, not the flickerDuration
			// argument, and overwrites FlickerDuration. A curve ending at 0.3 flickers for 0.3 s.
			FlickerDuration = FlickerCurve[FlickerCurve.length-1].time;

			float flickerStart = Time.time;
			float flickerStop = flickerStart + FlickerDuration;

			while (Time.time < flickerStop)
			{
				// The curve is sampled in seconds since the start, so its time axis is in seconds.
				float flickerLerp = flickerCurve.Evaluate(Time.time - flickerStart);
				renderer.material.color = Color.Lerp(initialColor, flickerColor, flickerLerp);
				yield return null;
			}
			renderer.material.color = initialColor;

			// Last-hit mode switches to the looping flicker and skips the after-flicker.
			if( LastHitInvulnerability )
			{
				StartCoroutine( LastHitInvulnerabilityFlicker( renderer, initialColor, flickerColor, flickerCurve ) );
				yield break;
			}

			if (AfterFlicker)
			{		
				// Extends by the flickerDuration argument, while AfterFlickerCurve is sampled from
				// the original start. With 0.3 and 0.2, the curve is read from 0.3 to 0.5.
				flickerStop = flickerStop + flickerDuration;
				
				while (Time.time < flickerStop)
				{
					float flickerLerp = AfterFlickerCurve.Evaluate(Time.time - flickerStart);
					renderer.material.color = Color.Lerp(initialColor, AfterFlickerColor, flickerLerp);
					yield return null;
				}
				renderer.material.color = initialColor;
			}		
		}


		/// <summary>
		/// Repeats one-second cycles while LastHitInvulnerability is set. The flag is polled every
		/// frame, and the color is restored once it clears.
		/// </summary>
		protected virtual IEnumerator LastHitInvulnerabilityFlicker( Renderer renderer, Color initialColor, Color flickerColor, AnimationCurve flickerCurve )
		{
			LastHitFeedbacks?.PlayFeedbacks( this.transform.position, this.transform.localScale );

			while( LastHitInvulnerability )
			{
				float flickerStart = Time.time;
				float flickerStop = flickerStart + 1.0f;

				while (Time.time < flickerStop)
				{
					float flickerLerp = LastHitFlickerCurve.Evaluate(Time.time - flickerStart);
					renderer.material.color = Color.Lerp(initialColor, LastHitFlickerColor, flickerLerp);

					if( !LastHitInvulnerability ) 
						break;

					yield return null;
				}	
			}

			renderer.material.color = initialColor;
		}
		
		public override void DamageEnabled()
		{
			TemporaryInvulnerable = false;

			_invincibilityTimer = 0f;

			// Stopping the pending coroutine ends invulnerability now rather than after its delay.
			if (_damageCoroutine != null) { StopCoroutine(_damageCoroutine); }
		}
		
		/// <summary>
		/// Prevents the character from taking any damage for the set amount of time
		/// </summary>
		/// <returns>The enabled.</returns>
		/// <param name="delay">Delay.</param>
		public override IEnumerator DamageEnabled(float delay)
		{
		// Time.time is scaled, so invincibility stretches or halts with the time scale.
		float startTime = Time.time;
		float currentTime = Time.time;
		
		_invincibilityDuration = delay;
		_invincibilityTimer = 0.0f;
		
		while( _invincibilityTimer < _invincibilityDuration )
		{
		currentTime = Time.time;
		_invincibilityTimer = currentTime - startTime;
		
		yield return null;
		}
		
		TemporaryInvulnerable = false;

		_invincibilityTimer = 0;
		}

		/// <summary>
		/// Updates the character's health bar, if it's not persistent
		/// </summary>
		/// <param name="show">If set to <c>true</c> show.</param>
		protected virtual void UpdateHealthBar(bool show) 
		{ 
		base.UpdateHealthBar( show );
		}
	}
}
