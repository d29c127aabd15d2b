/*
 * Player character built on the AI entity base, linking it to the game manager's inventories, the
 * GUI manager and sound events. Wraps health and energy as properties and holds upgrade flags for
 * dash invulnerability, delegation, vampire sword lifesteal and last-hit invulnerability. Health
 * hit and revive callbacks manage a timed invulnerability window at 10 health or less. It listens
 * to inventory, engine and shop events between OnEnable and OnDisable, pausing the controller and
 * blocking dash while a shop is open.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using UnityEngine;

namespace SyviNo
{
    public class TCM_Player : TCM_EntityAI, MMEventListener<MMInventoryEvent>, MMEventListener<CorgiEngineEvent>, MMEventListener<TCM_ShopEvent>
    {
        public Inventory MainInventory { get; protected set; }
        public Inventory WeaponInventory { get; protected set; }

        public int Health
        {
            // Energy, MaxEnergy and EnergyRecoveryDelay below read -1 when the object has no
            // energy component, and ignore writes in that case.
            get { return _health.CurrentHealth; }
            // Goes through SetHealth with this object as instigator.
            set { _health.SetHealth(value, gameObject); }
        }

        public int MaxHealth
        {
            get { return _health.MaximumHealth; }
            // Also sets InitialHealth, so later resets use the new maximum.
            set { _health.MaximumHealth = value; _health.InitialHealth = value; }
        }

        public int Energy
        {
            get
            {
                if (_energy)
                {
                    return _energy.CurrentEnergy;
                }
                return -1;
            }
            set
            {
                if (_energy)
                {
                    _energy.CurrentEnergy = value;
                }
            }
        }

        public int MaxEnergy
        {
            get
            {
                if (_energy)
                {
                    return _energy.MaximumEnergy;
                }
                return -1;
            }
            set
            {
                if (_energy)
                {
                    _energy.MaximumEnergy = value;
                }
            }
        }

        public float EnergyRecoveryDelay
        {
            get
            {
                if (_energy)
                {
                    return _energy.RecoveryDuration;
                }
                return -1f;
            }
            set
            {
                if (_energy)
                {
                    _energy.RecoveryDuration = value;
                }
            }
        }

        /// <summary>
        /// Health gained for each qualifying kill with the vampire sword.
        /// </summary>
        public int VampireSwordLifeSteal = 10;

        public float LastHitInvulnerabilityDuration = 5f;

        /// <summary>
        /// The upgrade backing fields are public so they show, read-only, in the inspector.
        /// </summary>
        [MMReadOnly]
        public int _coupon = 0;
        [MMReadOnly]
        public bool _invulnerableDash = false;
        [MMReadOnly]
        public bool _delegation = false;
        [MMReadOnly]
        public bool _vampireSword = false;
        [MMReadOnly]
        public bool _lastHitInvulnerability = false;

        public int Coupon
        {
            get { return _coupon; }
            set { _coupon = value; }
        }

        public bool InvulnerableDash
        {
            get { return _invulnerableDash; }
            set { _invulnerableDash = value; }
        }

        public bool Delegation
        {
            get { return _delegation; }
            // Enabling adds DelegationMask to the melee hitbox's target layers; setting false
            // leaves those layers in the mask.
            set
            {
                _delegation = value;
                if (_delegation)
                {
                    if (_meleeDamage)
                    {
                        _meleeDamage.TargetLayerMask |= DelegationMask;
                    }
                }
            }
        }

        public LayerMask DelegationMask;

        public bool VampireSword
        {
            get { return _vampireSword; }
            set { _vampireSword = value; }
        }
        public LayerMask VampireSwordTargets;

        public bool LastHitInvulnerability
        {
            get { return _lastHitInvulnerability; }
            // Each change is pushed to the GUI's last-hit indicator.
            set { _lastHitInvulnerability = value;
                if (_guiManager)
                {
                    _guiManager.UpdateLastHitInvulnerability(value);
                }
            }
        }

        protected TCM_GameManager _gameManager;
        protected TCM_GUIManager _guiManager;
        protected TCM_SoundEvents soundEvent;

        protected bool LandedSoundPlayed;
        /// <summary>
        /// Invulnerability state at initialization, restored when a dash ends.
        /// </summary>
        protected bool _cacheInvulnerability;
        /// <summary>
        /// Marks that the current invulnerability came from dashing.
        /// </summary>
        protected bool _dashInvulnerable;
        protected TCM_DamageOnTouch _meleeDamage;
        protected CharacterPause _pauseAbility;
        /// <summary>
        /// Non-null while a last-hit invulnerability window is running.
        /// </summary>
        protected Coroutine _lastHitCoroutine;

        protected override void Initialization()
        {
            base.Initialization();
            // A direct cast: any game manager of another type throws here, whereas the GUI manager
            // below becomes null and is null-checked.
            _gameManager = (TCM_GameManager) MMPersistentSingleton<GameManager>.Instance;
            _guiManager = MMSingleton<GUIManager>.Instance as TCM_GUIManager;
            MainInventory = _gameManager.MainInventory;
            WeaponInventory = _gameManager.WeaponInventory;
            
            if (GetComponent<TCM_SoundEvents>() != null)
            {
                soundEvent = GetComponent<TCM_SoundEvents>();
            }

            // Cached before any dash can change the flag.
            _cacheInvulnerability = _health.Invulnerable;
            if (_meleeAbility)
            {
                _meleeDamage = _meleeAbility.GetDamageOnTouch();
                // Melee hits feed the vampire sword check; unsubscribed in OnDestroy.
                _meleeDamage.OnDamageHit += OnMeleeDamageTarget;
            }

            _pauseAbility = GetComponent<CharacterPause>();

            _health.OnHit += OnHit;
            _health.OnRevive += OnRevive;
        }

        protected override void OnEnable()
        {
            this.MMEventStartListening<MMInventoryEvent>();
            this.MMEventStartListening<CorgiEngineEvent>();
            this.MMEventStartListening<TCM_ShopEvent>();
        }
        
        protected virtual void OnDisable()
        {
            this.MMEventStopListening<MMInventoryEvent>();
            this.MMEventStopListening<CorgiEngineEvent>();
            this.MMEventStopListening<TCM_ShopEvent>();
        }

        protected virtual void OnDestroy()
        {
            if (_meleeDamage)
            {
                _meleeDamage.OnDamageHit -= OnMeleeDamageTarget;
            }
        }

        protected override void Update()
        {
            // fmod falling sound
            if (IsGrounded())
            {
                // The landing sound plays once per landing; the flag clears whenever the player is
                // airborne.
                if (!LandedSoundPlayed)
                {
                    LandedSoundPlayed = true;
                    if (soundEvent != null)
                    {
                        soundEvent.FmodSoundEmitter(4);
                    }
                }
            }
            else
            {
                LandedSoundPlayed = false;
            }

            if (InvulnerableDash)
            {
                // Dashing forces invulnerability; afterwards it reverts to the cached state, or
                // stays on while a last-hit window is active.
                if (_character.MovementState.CurrentState == CharacterStates.MovementStates.Dashing)
                {
                    _health.Invulnerable = true;
                    _dashInvulnerable = true;
                }
                else if (_dashInvulnerable)
                {
                    _health.Invulnerable = _cacheInvulnerability || _lastHitCoroutine != null;
                    _dashInvulnerable = false;
                }
            }
        }

        public virtual void OnMMEvent(MMInventoryEvent inventoryEvent)
        {
        }

        public void OnMMEvent(CorgiEngineEvent engineEvent)
        {
            if (engineEvent.EventType == CorgiEngineEventTypes.Respawn || engineEvent.EventType == CorgiEngineEventTypes.PlayerDeath)
            {
                // Respawn and death drop any moving platform and clear forces; pause and unpause
                // stop and restart controller updates.
                _controller.DetachFromMovingPlatform();
                ResetForces();
            }
            else if (engineEvent.EventType == CorgiEngineEventTypes.Pause)
            {
                _controller.StopUpdate();
            }
            else if (engineEvent.EventType == CorgiEngineEventTypes.UnPause)
            {
                _controller.StartUpdate();
            }
        }

        public void OnMMEvent(TCM_ShopEvent shopEvent)
        {
            if (shopEvent.EventType == TCM_ShopEventTypes.Open)
            {
                // Dash is blocked while the shop is open and permitted again one frame after it
                // closes.
                _dashAbility.AbilityPermitted = false;
            }
            else if (shopEvent.EventType == TCM_ShopEventTypes.Close)
            {
                StartCoroutine(WaitAndEnableDash());
            }
        }

        protected virtual IEnumerator WaitAndEnableDash()
        {
            yield return null;
            _dashAbility.AbilityPermitted = true;
        }

        public virtual void EnablePause(bool enable)
        {
            // The permission change is applied one frame later.
            StartCoroutine(WaitAndEnablePause(enable));
        }

        protected virtual IEnumerator WaitAndEnablePause(bool enable)
        {
            yield return null;
            if (_pauseAbility)
            {
                _pauseAbility.AbilityPermitted = enable;
            }
        }

        public virtual void ApplyUpgrade(InventoryItem upgradeItem)
        {
            if (upgradeItem)
            {
                // The item's own Use defines the upgrade's effect.
                upgradeItem.Use();
            }
        }

        public override void ResetHealthToMaxHealth()
        {
            if (_health)
            {
                _health.ResetHealthToMaxHealth();
                // The GUI indicator is refreshed only when health is above the last-hit threshold
                // of 10.
                if (_health.CurrentHealth > 10)
                {
                    if (_guiManager)
                    {
                        _guiManager.UpdateLastHitInvulnerability(LastHitInvulnerability);
                    }
                }
            }
        }

        protected virtual void OnMeleeDamageTarget(Health targetHealth)
        {
            if (VampireSword)
            {
                // Heals only on a kill: the target's layer must be in VampireSwordTargets and its
                // health at or below zero after the hit, e.g. 30 health becomes 40 with the
                // default 10.
                if (MMLayers.LayerInLayerMask(targetHealth.gameObject.layer, VampireSwordTargets))
                {
                    if (targetHealth.CurrentHealth <= 0)
                    {
                        Health += VampireSwordLifeSteal;
                    }
                }
            }
        }

        protected virtual void OnHit()
        {
            if (LastHitInvulnerability)
            {
                // The window opens when a hit leaves health between 1 and 10, e.g. 12 health hit
                // for 5 leaves 7.
                if (_health.CurrentHealth <= 10 && _health.CurrentHealth > 0)
                {
                    _lastHitCoroutine = StartCoroutine(HandleLastHitInvulnerability());
                }
            }
        }

        protected virtual void OnRevive()
        {
            // Reviving cancels any running window and clears invulnerability.
            if (_lastHitCoroutine != null)
            {
                StopCoroutine(_lastHitCoroutine);
                _lastHitCoroutine = null;
            }
            
            _health.Invulnerable = false;
            if (_health.CurrentHealth > 10)
            {
                if (_guiManager)
                {
                    _guiManager.UpdateLastHitInvulnerability(LastHitInvulnerability);
                }
            }
        }

        protected virtual IEnumerator HandleLastHitInvulnerability()
        {
            // Requires a TCM_Health component; the direct cast throws for any other Health type.
            TCM_Health myHealth = (TCM_Health) _health;
            if (myHealth)
            {
                myHealth.Invulnerable = true;
                myHealth.LastHitInvulnerability = true;
                yield return new WaitForSeconds(LastHitInvulnerabilityDuration);
                myHealth.Invulnerable = false;
                myHealth.LastHitInvulnerability = false;
                _lastHitCoroutine = null;

                // Still at 10 or less after the window, the GUI indicator is switched off.
                if (_health.CurrentHealth <= 10)
                {
                    if (_guiManager)
                    {
                        _guiManager.UpdateLastHitInvulnerability(false);
                    }
                }
            }
        }

        public virtual void EnterElevator()
        {
            StartCoroutine(EnterAnimation());
        }

        public IEnumerator EnterAnimation()
        {
            // Stops the player and disables input; after half a second the sprite moves to the
            // Default sorting layer at order 5. Input is not re-enabled here.
            _animator.SetTrigger("EnterDoor");
            Move(Vector2.zero);
            DisableInput();
            
            yield return new WaitForSeconds(0.5f);
            _spriteRenderer.sortingLayerName = "Default";
            _spriteRenderer.sortingOrder = 5;
        }

        public virtual void ExitElevator()
        {
            StartCoroutine(ExitAnimation());
        }

        public IEnumerator ExitAnimation()
        {
            // Stops the player and disables input for one second before re-enabling it.
            _animator.SetTrigger("ExitDoor");
            Move(Vector2.zero);
            DisableInput();

            yield return new WaitForSeconds(1f);
            EnableInput();
        }

        #region fmodaudio
        //falling sound
        public void TCM_FallSoundLoop_Start()
        {
            // The parameter is set before the emitter plays; the numbers are slots in
            // TCM_SoundEvents, and Airborne is 1 while falling and 0 on landing.
            GetComponent<TCM_SoundEvents>().TCM_SetParameters(8, "Airborne", 1);
            GetComponent<TCM_SoundEvents>().FmodSoundEmitter(8);
        }

        public void TCM_FallSoundLoop_End()

        {
            GetComponent<TCM_SoundEvents>().TCM_SetParameters(8, "Airborne", 0);
        }

        public void TCM_Drink ()

        {
            GetComponent<TCM_SoundEvents>().TCM_SetParameters(3, "Staring", 0);
            GetComponent<TCM_SoundEvents>().FmodSoundEmitter(3);
        }
        public void TCM_DrinkLoopStart()
        {
            GetComponent<TCM_SoundEvents>().TCM_SetParameters(9, "Drinking", 0);
            GetComponent<TCM_SoundEvents>().FmodSoundEmitter(9);
        }

        public void TCM_DrinkLoopEnd()
        {
            GetComponent<TCM_SoundEvents>().TCM_SetParameters(9, "Drinking", 1);
        }

        public void TCM_ResetGetHit ()

        {
            // Clears a pending Damage trigger so it does not fire later.
            GetComponent<Animator>().ResetTrigger("Damage");
        }
        #endregion
    }
}
