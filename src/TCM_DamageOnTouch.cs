using UnityEngine;

namespace SyviNo {
/* 
 * This class handles damage on touch, with a cooldown.
 * If contact is made, both enemies and the player will
 * take damage, however the player will only take damage
 * if not invulnerable.
 */

using System.Collections;
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using MoreMountains.Feedbacks;

/// <summary>
/// With DamageOverTime on, colliders inside the trigger are hit once per cooldown. With it off,
/// every stay event hits.
/// </summary>
public class TCM_DamageOnTouch : DamageOnTouch
{
    /// the delegate used to broadcast the health of the object hit
    public delegate void OnDamageDelegate(Health targetHealth);

    [UnityEngine.Header("Damage Over Time")]
    public bool DamageOverTime = false;
    public float DamageOverTimeCooldown = 1.0f;

    [UnityEngine.Header("Knockback")]
    public bool KnockbackAfterFreezeFrame = true;

    protected float _dotTimer;
    /// <summary>
    /// This list holds colliders currently inside the trigger while DamageOverTime is on. Entries
    /// are added on enter, removed on exit and cleared on disable.
    /// </summary>
    protected System.Collections.Generic.List<Collider2D> _dotCollders;

    public OnDamageDelegate OnDamageHit;

    /// <summary>
    /// Initializes the list for DamageOverTime
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _dotCollders = new System.Collections.Generic.List<Collider2D>();
    }   

    /// <summary>
    /// On Enable, we initialize our various components
    /// </summary>
	protected virtual void OnEnable()
	{
        base.OnEnable();
        // Starting from 0, the first damage pass comes as soon as Time.time exceeds the cooldown.
        _dotTimer = 0f;
	}

    protected virtual void OnDisable()
    {
        base.OnDisable();
        _dotTimer = 0f;
        _dotCollders.Clear();
    }

    // If is DamageOverTime, check to see if we can damage again
    protected override void Update()
	{
        base.Update();
        // With a cooldown of 1, every listed collider is hit at most once per second.
        if(DamageOverTime && Time.time - _dotTimer > DamageOverTimeCooldown) {
            _dotTimer = Time.time;
            foreach (Collider2D collider in _dotCollders) {
                Colliding(collider);
            }
        }
	}


    public override void OnTriggerStay2D(Collider2D collider)
    {
        // In DamageOverTime mode, stay events are ignored and Update drives the damage.
        if(!DamageOverTime) {
            Colliding(collider);
        }
    }

    public override void OnTriggerEnter2D(Collider2D collider)
    {
        // Entering applies one hit right away through the base stay handling. In DamageOverTime
        // mode the collider is then tracked for the periodic passes.
        base.OnTriggerStay2D(collider);
        
        if(DamageOverTime) {
            _dotCollders.Add(collider);
        }
    }

    /// <summary>
    /// Removes the colliders from the dot list
    /// </summary>
    /// <param name="collider"></param>
    public virtual void OnTriggerExit2D(Collider2D collider)
    {
        if(DamageOverTime) {
            // List.Remove drops only the first matching entry, so each exit removes one add.
            _dotCollders.Remove(collider);
        }
    }

    
    /// <summary>
    /// If the object we're colliding with is damageable (i.e. has a Health component),
    /// we apply damage and detach if needed. 
    /// </summary>
    /// <param name="health"></param>
    protected override void OnCollideWithDamageable(Health health)
    {
        // KNOCKBACK AFTER FREEZE FRAME
        if(KnockbackAfterFreezeFrame && FreezeFramesOnHitDuration > 0) {
            _colliderCorgiController = health.gameObject.MMGetComponentNoAlloc<CorgiController>();
            
            // if we're about to collide with a CorgiController
            if ((_colliderCorgiController != null) && (!_colliderHealth.TemporaryInvulnerable) && (!_colliderHealth.Invulnerable)) {
                // application of the damage 
                StartCoroutine(KnockbackRoutine());

                // we play our feedback
                if (HitDamageableFeedback != null) {
                    HitDamageableFeedback.PlayFeedbacks(this.transform.position, this.transform.localScale, 1f);
                }

                if ((FreezeFramesOnHitDuration > 0) && (Time.timeScale > 0.0f)) {
                    MMFreezeFrameEvent.Trigger(Mathf.Abs(FreezeFramesOnHitDuration));
                }
            }
            // if we're about to hit a non CorgiController (a rock for example), we just play the feedback
            else if (_colliderCorgiController == null) {
                if (HitDamageableFeedback != null) {
                    HitDamageableFeedback.PlayFeedbacks(this.transform.position, this.transform.localScale, 1f);
                } 
                    
                // Self damage for non-controller targets happens here. For controller targets it
                // happens at the end of KnockbackRoutine.
                if (DamageTakenEveryTime != 0) {
                    SelfDamage(DamageTakenEveryTime + DamageTakenDamageable);
                }
            }
            // Damage is sent in every branch, including to invulnerable targets. Health decides
            // whether it is taken.
            _colliderHealth.Damage(DamageCaused, this.gameObject, InvincibilityDuration, InvincibilityDuration);
        }
        else {
            DamageableCollision(health);
        }

        // Listeners are notified whenever DamageCaused is positive, whether or not the target
        // actually lost health.
        if(DamageCaused > 0) {
            OnDamageHit?.Invoke(health);
        }
    }

    /// <summary>
    /// Damages the object on collision, instead of after a freeze frame 
    /// </summary>
    /// <param name="health"></param>
    protected virtual void DamageableCollision(Health health) {
        _colliderCorgiController = health.gameObject.MMGetComponentNoAlloc<CorgiController>();
            
        // if we're about to collide with a CorgiController
        if ((_colliderCorgiController != null) && (!_colliderHealth.TemporaryInvulnerable) && (!_colliderHealth.Invulnerable)) {
            // application of the damage 
            if (!_colliderHealth.ImmuneToKnockback && (DamageCausedKnockbackForce != Vector2.zero)) {
                _knockbackForce.x = DamageCausedKnockbackForce.x;

                if (DamageCausedKnockbackDirection == KnockbackDirections.BasedOnOther) {
                    // The sign comes from the combined velocities. For example, a combined x of 3
                    // turns a positive force negative.
                    Vector2 damageDirection = _colliderCorgiController.Speed + _velocity;
                    _knockbackForce.x = _knockbackForce.x * -1 * Mathf.Sign(damageDirection.x);
                }

                if (DamagedTakenKnockbackDirection == KnockbackDirections.BasedOnSelf) {
                    if (Owner == null) { Owner = this.gameObject; }
                    // Without an Owner this object becomes the Owner, so the push is away from
                    // itself.
                    Vector2 relativePosition = _colliderCorgiController.transform.position - Owner.transform.position;
                    relativePosition = relativePosition.MMRotate(_colliderCorgiController.transform.rotation.eulerAngles.z);
                    // The relative position is rotated by the target's z angle, so the push
                    // follows the target's own x axis.
                    _knockbackForce.x = _knockbackForce.x * Mathf.Sign(relativePosition.x);
                }

                _knockbackForce.y = DamageCausedKnockbackForce.y;

                if (DamageCausedKnockbackType == KnockbackStyles.SetForce) {
                    _colliderCorgiController.SetForce(_knockbackForce);
                }
                if (DamageCausedKnockbackType == KnockbackStyles.AddForce ) {
                    _colliderCorgiController.AddForce(_knockbackForce);
                }
            }

            // we play our feedback
            if (HitDamageableFeedback != null) {
                HitDamageableFeedback.PlayFeedbacks(this.transform.position, this.transform.localScale, 1f);
            }

            if ((FreezeFramesOnHitDuration > 0) && (Time.timeScale > 0.0f)) {
                MMFreezeFrameEvent.Trigger(Mathf.Abs(FreezeFramesOnHitDuration));
            }
        }
        _colliderHealth.Damage(DamageCaused, this.gameObject, InvincibilityDuration, InvincibilityDuration);
        if (DamageTakenEveryTime != 0) {
            SelfDamage(DamageTakenEveryTime + DamageTakenDamageable);
        }
    }

    /// <summary>
    /// An internal routine to manage the Freezeframe 
    /// </summary>
    protected virtual IEnumerator KnockbackRoutine()
    {
        if (!_colliderHealth.ImmuneToKnockback && (DamageCausedKnockbackForce != Vector2.zero))
        {
            _knockbackForce.x = DamageCausedKnockbackForce.x;

            if (DamageCausedKnockbackDirection == KnockbackDirections.BasedOnOther)
            {
                Vector2 damageDirection = _colliderCorgiController.Speed + _velocity;
                _knockbackForce.x = _knockbackForce.x * -1 * Mathf.Sign(damageDirection.x);
            }

            if (DamagedTakenKnockbackDirection == KnockbackDirections.BasedOnSelf)
            {
                if (Owner == null) { Owner = this.gameObject; }
                Vector2 relativePosition = _colliderCorgiController.transform.position - Owner.transform.position;
                relativePosition = relativePosition.MMRotate(_colliderCorgiController.transform.rotation.eulerAngles.z);
                _knockbackForce.x = _knockbackForce.x * Mathf.Sign(relativePosition.x);
            }

            _knockbackForce.y = DamageCausedKnockbackForce.y;
            // Local copies keep this hit's target and force fixed, even if another hit overwrites
            // the fields during the wait.
            CorgiController colliderCorgiController = _colliderCorgiController;
            Vector2 knockbackForce = _knockbackForce;
            
            // wait for duration
            yield return new WaitForSecondsRealtime(FreezeFramesOnHitDuration + 0.1f);

            if (DamageCausedKnockbackType == KnockbackStyles.SetForce)
            {
                colliderCorgiController.SetForce(knockbackForce);
            }
            if (DamageCausedKnockbackType == KnockbackStyles.AddForce)
            {
                colliderCorgiController.AddForce(knockbackForce);
            }
        }
        
        // This runs after the delay when knockback applied, and immediately when it did not.
        if (DamageTakenEveryTime != 0) {
            SelfDamage(DamageTakenEveryTime + DamageTakenDamageable);
        }
	}
}
}
