using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

namespace SyviNo
{
    /// <summary>
    /// A melee attack: each attack turns the damage area on for its duration, then off, counts the combo and keeps a cooldown.
    /// A player attacks when its melee button goes down.
    /// </summary>
    public class TCM_CharacterMeleeAttack : CharacterAbility
    {
        [Header("Damage Area")]
        /// the child object of the attack's hitbox, carrying a trigger collider and a TCM_DamageOnTouch
        public GameObject DamageArea;

        [Header("Attack")]
        /// how long the damage area stays on
        public float ActiveDuration = 0.3f;
        /// the time after an attack before the next one
        public float MeleeCooldown = 0.5f;
        /// the animator trigger of an attack
        public string MeleeAnimationParameter = "Melee";

        [Header("Combo")]
        public int MaxCombo = 3;
        /// an attack this long after the previous one starts a new combo
        public float ComboResetDelay = 1f;

        [MMReadOnly]
        public int ComboIndex;

        protected bool _meleeRunning;
        protected float _lastAttackTime = -Mathf.Infinity;
        protected Coroutine _attackCoroutine;

        protected override void Initialization()
        {
            base.Initialization();
            if (DamageArea != null)
            {
                GetDamageOnTouch().Owner = gameObject;
                DamageArea.SetActive(false);
            }
        }

        protected override void HandleInput()
        {
            if (_inputManager.MeleeButton.State.CurrentState == MMInput.ButtonStates.ButtonDown)
            {
                StartMeleeAttack();
            }
        }

        public virtual void StartMeleeAttack()
        {
            if (!CanAct || _meleeRunning || Time.time - _lastAttackTime < MeleeCooldown)
            {
                return;
            }

            ComboIndex = (Time.time - _lastAttackTime <= ComboResetDelay) ? (ComboIndex + 1) % MaxCombo : 0;
            _lastAttackTime = Time.time;
            _attackCoroutine = StartCoroutine(MeleeAttack());
        }

        protected virtual IEnumerator MeleeAttack()
        {
            _meleeRunning = true;
            _animator?.SetTrigger(MeleeAnimationParameter);
            DamageArea?.SetActive(true);

            yield return new WaitForSeconds(ActiveDuration);

            DamageArea?.SetActive(false);
            _meleeRunning = false;
        }

        public virtual void StopMeleeAttack()
        {
            if (_attackCoroutine != null)
            {
                StopCoroutine(_attackCoroutine);
                _attackCoroutine = null;
            }
            DamageArea?.SetActive(false);
            _meleeRunning = false;
        }

        public virtual bool MeleeRunning()
        {
            return _meleeRunning;
        }

        public virtual void ResetCombo()
        {
            ComboIndex = 0;
        }

        public virtual GameObject ReturnDamageBox()
        {
            return DamageArea;
        }

        public virtual TCM_DamageOnTouch GetDamageOnTouch()
        {
            return DamageArea.GetComponent<TCM_DamageOnTouch>();
        }
    }
}
