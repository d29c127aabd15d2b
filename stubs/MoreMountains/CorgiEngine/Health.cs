// Stand-in for the Corgi Engine's Health, AutoRespawn and DamageOnTouch: not the real Corgi Engine.
// Health loses what Damage takes, flickers, is invulnerable for the given time, dies at zero and
// raises OnHit/OnDeath/OnRevive; DamageOnTouch damages the Health of a target of its layer mask that
// touches it, with knockback.
using System.Collections;
using UnityEngine;
using MoreMountains.Tools;
using MoreMountains.Feedbacks;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// Damage lowers CurrentHealth to no less than zero and, on reaching zero, hands a player
    /// character to LevelManager.KillPlayer and kills any other owner through Kill. Kill blocks
    /// further damage and turns off collisions. It then either deactivates the object or hands it
    /// to its AutoRespawn, which reactivates it and calls Revive on the next Respawn event.
    /// DamageOnTouch works out its own velocity from its movement between frames to choose the
    /// knockback side, and after a hit it can damage its own Health.
    /// </summary>
    public class Health : MonoBehaviour
    {
        public int CurrentHealth;
        public bool TemporaryInvulnerable = false;
        public int InitialHealth = 10;
        public int MaximumHealth = 10;
        public bool Invulnerable = false;
        public bool ImmuneToKnockback = false;
        public MMFeedbacks DamageFeedbacks;
        public MMFeedbacks DeathFeedbacks;
        public bool SpawnSpecialDeath;
        public MMFeedbacks SpecialDeathFeedback;
        public bool FlickerSpriteOnHit = true;
        public bool DestroyOnDeath = true;
        public float DelayBeforeDestruction = 0f;
        public int PointsWhenDestroyed;
        public bool CollisionsOffOnDeath = true;
        public bool GravityOffOnDeath = false;
        public bool ResetForcesOnDeath = false;
        public Vector2 DeathForce = new Vector2(0, 10);

        public delegate void OnHitDelegate();
        public OnHitDelegate OnHit;
        public delegate void OnHitZeroDelegate();
        public OnHitZeroDelegate OnHitZero;
        public delegate void OnReviveDelegate();
        public OnReviveDelegate OnRevive;
        public delegate void OnDeathDelegate();
        public OnDeathDelegate OnDeath;

        protected Character _character;
        protected CorgiController _controller;
        protected Animator _animator;
        protected Renderer _renderer;
        protected Collider2D _collider2D;
        protected AutoRespawn _autoRespawn;
        protected Color _initialColor;
        protected Color _flickerColor = new Color(1f, 0.08f, 0.08f);
        protected bool _playerHit;

        protected virtual void Awake() { Initialization(); }

        protected virtual void Initialization()
        {
            _character = GetComponent<Character>();
            _controller = GetComponent<CorgiController>();
            _animator = GetComponent<Animator>();
            _renderer = GetComponent<Renderer>();
            _collider2D = GetComponent<Collider2D>();
            _autoRespawn = GetComponent<AutoRespawn>();
            if (_renderer != null) _initialColor = _renderer.material.color;
            CurrentHealth = InitialHealth;
            DamageEnabled();
            InitializeFeedbacks();
        }

        protected virtual void InitializeFeedbacks()
        {
            DamageFeedbacks?.Initialization(gameObject);
            DeathFeedbacks?.Initialization(gameObject);
        }

        public virtual void Damage(int damage, GameObject instigator, float flickerDuration, float invincibilityDuration)
        {
            // Zero damage or invulnerability returns silently and OnHitZero is never raised in
            // this stub, unlike Corgi's Health, which invokes OnHitZero in these cases.
            if (damage <= 0 || Invulnerable || TemporaryInvulnerable) return;
            if (CurrentHealth <= 0 && InitialHealth != 0) return;
            float previousHealth = CurrentHealth;
            CurrentHealth = Mathf.Max(0, CurrentHealth - damage);
            OnHit?.Invoke();
            if (invincibilityDuration > 0f)
            {
                DamageDisabled();
                StartCoroutine(DamageEnabled(invincibilityDuration));
            }
            MMDamageTakenEvent.Trigger(_character, instigator, CurrentHealth, damage, previousHealth);
            _animator?.SetTrigger("Damage");
            DamageFeedbacks?.PlayFeedbacks(transform.position, transform.localScale);
            Flicker(flickerDuration);
            UpdateHealthBar(true);
            if (CurrentHealth <= 0)
            {
                if (_character != null && _character.CharacterType == Character.CharacterTypes.Player) LevelManager.Instance.KillPlayer(_character);
                else Kill();
            }
        }

        /// <summary>
        /// This stub's Kill awards no points and never reads PointsWhenDestroyed, DeathForce or
        /// SpawnSpecialDeath, whereas Corgi's Kill triggers a points event for a nonzero
        /// PointsWhenDestroyed.
        /// </summary>
        public virtual void Kill()
        {
            CurrentHealth = 0;
            DamageDisabled();
            DeathFeedbacks?.PlayFeedbacks(transform.position, transform.localScale);
            _animator?.SetTrigger("Death");
            OnDeath?.Invoke();
            if (_controller != null)
            {
                if (CollisionsOffOnDeath) { _controller.CollisionsOff(); if (_collider2D != null) _collider2D.enabled = false; }
                if (GravityOffOnDeath) _controller.GravityActive(false);
                if (ResetForcesOnDeath) _controller.SetForce(Vector2.zero);
            }
            if (_character != null)
            {
                _character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Dead);
                _character.Reset();
                if (_character.CharacterType == Character.CharacterTypes.Player) return;
            }
            if (DelayBeforeDestruction > 0f) Invoke("DestroyObject", DelayBeforeDestruction);
            else DestroyObject();
        }

        public virtual void Revive()
        {
            CurrentHealth = InitialHealth;
            if (_collider2D != null) _collider2D.enabled = true;
            _controller?.CollisionsOn();
            if (_character != null) _character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
            DamageEnabled();
            UpdateHealthBar(false);
            OnRevive?.Invoke();
        }

        protected virtual void DestroyObject()
        {
            if (_autoRespawn != null) _autoRespawn.Kill();
            else if (DestroyOnDeath) gameObject.SetActive(false);
        }

        protected virtual void Flicker(float flickerDuration)
        {
            if (FlickerSpriteOnHit && _renderer != null && flickerDuration > 0f) StartCoroutine(FlickerRoutine(flickerDuration));
        }

        protected virtual IEnumerator FlickerRoutine(float flickerDuration)
        {
            for (float end = Time.time + flickerDuration; Time.time < end;)
            {
                _renderer.material.color = _renderer.material.color == _initialColor ? _flickerColor : _initialColor;
                yield return new WaitForSeconds(0.05f);
            }
            _renderer.material.color = _initialColor;
        }

        public virtual void DamageDisabled() { TemporaryInvulnerable = true; }
        public virtual void DamageEnabled() { TemporaryInvulnerable = false; }

        public virtual IEnumerator DamageEnabled(float delay)
        {
            yield return new WaitForSeconds(delay);
            TemporaryInvulnerable = false;
        }

        public virtual void ResetHealthToMaxHealth()
        {
            CurrentHealth = MaximumHealth;
            UpdateHealthBar(false);
        }

        public virtual void SetHealth(int newValue, GameObject instigator)
        {
            CurrentHealth = newValue;
            UpdateHealthBar(false);
        }

        /// <summary>A player's health shows on the GUI manager's health bar.</summary>
        protected virtual void UpdateHealthBar(bool show)
        {
            if (_character == null || _character.CharacterType != Character.CharacterTypes.Player) return;
            GUIManager gui = FindObjectOfType<GUIManager>();
            if (gui != null) gui.UpdateHealthBar(CurrentHealth, 0f, MaximumHealth, _character.PlayerID);
        }
    }

    /// <summary>A dead object with this goes away and comes back when the player respawns.</summary>
    public class AutoRespawn : MonoBehaviour, MMEventListener<CorgiEngineEvent>
    {
        protected virtual void Awake() { this.MMEventStartListening<CorgiEngineEvent>(); }
        protected virtual void OnDestroy() { this.MMEventStopListening<CorgiEngineEvent>(); }

        public virtual void Kill() { gameObject.SetActive(false); }

        public virtual void OnMMEvent(CorgiEngineEvent corgiEngineEvent)
        {
            if (corgiEngineEvent.EventType != CorgiEngineEventTypes.Respawn || gameObject.activeSelf) return;
            gameObject.SetActive(true);
            GetComponent<Health>()?.Revive();
        }
    }

    public class DamageOnTouch : MonoBehaviour
    {
        public enum KnockbackStyles { NoKnockback, SetForce, AddForce }
        /// <summary>Knockback away from the damaging object's motion (other), or from its owner's position (self).</summary>
        public enum KnockbackDirections { BasedOnOther, BasedOnSelf }

        public LayerMask TargetLayerMask;
        public int DamageCaused = 10;
        public KnockbackStyles DamageCausedKnockbackType = KnockbackStyles.SetForce;
        public KnockbackDirections DamageCausedKnockbackDirection = KnockbackDirections.BasedOnSelf;
        public Vector2 DamageCausedKnockbackForce = new Vector2(10, 2);
        public float InvincibilityDuration = 0.5f;
        public int DamageTakenEveryTime = 0;
        public int DamageTakenDamageable = 0;
        public KnockbackDirections DamagedTakenKnockbackDirection = KnockbackDirections.BasedOnSelf;
        public float FreezeFramesOnHitDuration = 0f;
        public MMFeedbacks HitDamageableFeedback;
        /// the object that caused this damage area to exist, never damaged by it
        public GameObject Owner;

        protected Vector2 _knockbackForce;
        protected Vector2 _velocity;
        protected Vector3 _lastPosition;
        protected Health _health;
        protected CorgiController _colliderCorgiController;
        protected Health _colliderHealth;

        protected virtual void Awake()
        {
            _health = GetComponent<Health>();
            HitDamageableFeedback?.Initialization(gameObject);
        }

        protected virtual void OnEnable() { _lastPosition = transform.position; }
        protected virtual void OnDisable() { }

        protected virtual void Update()
        {
            if (Time.deltaTime > 0f) _velocity = (transform.position - _lastPosition) / Time.deltaTime;
            _lastPosition = transform.position;
        }

        public virtual void OnTriggerStay2D(Collider2D collider) { Colliding(collider); }
        public virtual void OnTriggerEnter2D(Collider2D collider) { Colliding(collider); }

        protected virtual void Colliding(Collider2D collider)
        {
            if (!isActiveAndEnabled || collider == null) return;
            if (!MMLayers.LayerInLayerMask(collider.gameObject.layer, TargetLayerMask)) return;
            if (Owner != null && collider.gameObject == Owner) return;
            _colliderHealth = collider.GetComponent<Health>();
            if (_colliderHealth != null && _colliderHealth.enabled && _colliderHealth.CurrentHealth > 0) OnCollideWithDamageable(_colliderHealth);
            else OnCollideWithNonDamageable();
        }

        protected virtual void OnCollideWithDamageable(Health health)
        {
            _colliderCorgiController = health.GetComponent<CorgiController>();
            if (_colliderCorgiController != null && !health.TemporaryInvulnerable && !health.Invulnerable
                && !health.ImmuneToKnockback && DamageCausedKnockbackType != KnockbackStyles.NoKnockback)
            {
                _knockbackForce = DamageCausedKnockbackForce;
                float side = DamageCausedKnockbackDirection == KnockbackDirections.BasedOnOther
                    ? -Mathf.Sign((_colliderCorgiController.Speed + _velocity).x)
                    : Mathf.Sign(_colliderCorgiController.transform.position.x - (Owner != null ? Owner : gameObject).transform.position.x);
                _knockbackForce.x *= side;
                if (DamageCausedKnockbackType == KnockbackStyles.SetForce) _colliderCorgiController.SetForce(_knockbackForce);
                else _colliderCorgiController.AddForce(_knockbackForce);
            }
            HitDamageableFeedback?.PlayFeedbacks(transform.position, transform.localScale);
            health.Damage(DamageCaused, gameObject, InvincibilityDuration, InvincibilityDuration);
            if (DamageTakenEveryTime + DamageTakenDamageable > 0) SelfDamage(DamageTakenEveryTime + DamageTakenDamageable);
        }

        protected virtual void OnCollideWithNonDamageable()
        {
            if (DamageTakenEveryTime > 0) SelfDamage(DamageTakenEveryTime);
        }

        protected virtual void SelfDamage(int damage)
        {
            if (_health != null) _health.Damage(damage, gameObject, 0f, InvincibilityDuration);
        }
    }
}
