// Stand-in for the Corgi Engine's ButtonActivated: not the real Corgi Engine. A character entering
// the zone activates it at once (AutoActivation) or later with its interact button.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// Shows no button prompt when a character enters, unlike Corgi's ButtonActivated, which can
    /// instantiate a visual prompt over the zone.
    /// </summary>
    public class ButtonActivated : MonoBehaviour
    {
        public bool AutoActivation = false;
        public bool ShouldUpdateState = true;
        public bool DisableAfterUse = false;
        public bool ActivableMoreThanOnce = true;
        public bool UnlimitedActivations = true;
        public int MaxNumberOfActivations = 0;
        public UnityEvent OnActivation = new UnityEvent();

        protected Collider2D _collider;
        protected bool _staying = false;
        protected int _numberOfActivationsLeft;
        protected CharacterButtonActivation _characterButtonActivation;
        protected Character _currentCharacter;

        protected virtual void OnEnable() { Initialization(); }

        public virtual void Initialization()
        {
            _collider = GetComponent<Collider2D>();
            _numberOfActivationsLeft = MaxNumberOfActivations;
        }

        public virtual void TriggerButtonAction()
        {
            if (!CheckNumberOfUses())
            {
                PromptError();
                return;
            }
            _staying = true;
            ActivateZone();
        }

        protected virtual void ActivateZone()
        {
            OnActivation?.Invoke();
            _numberOfActivationsLeft--;
            if (DisableAfterUse && _numberOfActivationsLeft <= 0) DisableZone();
        }

        /// <summary>The zone refuses: its animator, if any, gets the Error trigger.</summary>
        protected virtual void PromptError() { GetComponent<Animator>()?.SetTrigger("Error"); }

        public virtual void DisableZone() { if (_collider != null) _collider.enabled = false; }
        public virtual void EnableZone() { if (_collider != null) _collider.enabled = true; }

        public virtual bool CheckNumberOfUses() { return UnlimitedActivations || _numberOfActivationsLeft > 0; }

        protected virtual void OnTriggerEnter2D(Collider2D collider)
        {
            Character character = collider.GetComponent<Character>();
            if (character == null) return;
            _currentCharacter = character;
            _characterButtonActivation = collider.GetComponent<CharacterButtonActivation>();
            if (AutoActivation)
            {
                TriggerButtonAction();
            }
            else if (_characterButtonActivation != null)
            {
                _characterButtonActivation.InButtonActivatedZone = true;
                _characterButtonActivation.ButtonActivatedZone = this;
            }
        }

        protected virtual void OnTriggerExit2D(Collider2D collider)
        {
            if (collider.GetComponent<Character>() == null) return;
            _staying = false;
            CharacterButtonActivation activation = collider.GetComponent<CharacterButtonActivation>();
            if (activation != null && activation.ButtonActivatedZone == this)
            {
                activation.InButtonActivatedZone = false;
                activation.ButtonActivatedZone = null;
            }
        }
    }
}
