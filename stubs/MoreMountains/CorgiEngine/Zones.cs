// Stand-in for the Corgi Engine's zones and platforms (ButtonActivated, DialogueZone, DialogueBox,
// Teleporter, FinishLevel, MovingPlatformFree): not the real Corgi Engine. A character entering a
// ButtonActivated zone activates it at once (AutoActivation) or later with its interact button.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MoreMountains.CorgiEngine
{
    public class ButtonActivated : MonoBehaviour
    {
        public bool AutoActivation = false;
        public bool ShouldUpdateState = true;
        public bool DisableAfterUse = false;
        public bool ActivableMoreThanOnce = true;
        public bool UnlimitedActivations = true;
        public int MaxNumberOfActivations = 0;
        public UnityEvent OnActivation;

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
            if (DisableAfterUse && !CheckNumberOfUses()) DisableZone();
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

    public class DialogueZone : ButtonActivated
    {
        public bool ButtonHandled = true;
        public string[] Dialogue;
        public Color TextBackgroundColor = Color.black;
        public Color TextColor = Color.white;
        public Font TextFont;
        public int TextSize = 20;
        public TextAnchor Alignment = TextAnchor.MiddleCenter;
        public bool ArrowVisible = true;
        public float FadeDuration = 0.2f;
        public bool BoxesFollowZone = false;
        public bool CanMoveWhileTalking = true;
        protected DialogueBox _dialogueBox;
        protected bool _activated = false;
        protected bool _playing = false;
        protected int _currentIndex;
        protected bool _activable = true;
        protected WaitForSeconds _transitionTimeWFS;
        protected WaitForSeconds _messageDurationWFS;
        public virtual void StartDialogue() { }
        protected virtual IEnumerator PlayNextDialogue() { yield break; }
        protected virtual IEnumerator AutoNextDialogue() { yield break; }
        protected virtual IEnumerator Reactivate() { yield break; }
    }

    public class DialogueBox : MonoBehaviour
    {
        public Text DialogueText;
        protected Color _backgroundColor;
        public virtual void ChangeText(string newText) { }
        public virtual void ButtonActive(bool state) { }
        public virtual void ChangeColor(Color backgroundColor, Color textColor) { }
        public virtual void FadeIn(float duration) { }
        public virtual void FadeOut(float duration) { }
        public virtual void HideArrow() { }
    }

    public class Teleporter : ButtonActivated
    {
        public bool FreezeTime = false;
        public bool FreezeCharacter = true;
        protected List<Transform> _ignoreList;
        protected Character _player;
        protected WaitForSeconds _initialDelayWaitForSeconds;
        protected WaitForSeconds _fadeOutDurationWaitForSeconds;
        protected WaitForSeconds _halfDelayBetweenFadesWaitForSeconds;
        protected WaitForSeconds _fadeInDurationWaitForSeconds;
        protected WaitForSeconds _finalDelayyWaitForSeconds;
        protected virtual IEnumerator TeleportSequence(Collider2D collider) { yield break; }
        protected virtual void SequenceStart(Collider2D collider) { }
        protected virtual void AfterInitialDelay(Collider2D collider) { }
        protected virtual void AfterFadeOut(Collider2D collider) { }
        protected virtual void BetweenFades(Collider2D collider) { }
        protected virtual void AfterDelayBetweenFades(Collider2D collider) { }
        protected virtual void AfterFadeIn(Collider2D collider) { }
        protected virtual void SequenceEnd(Collider2D collider) { }
        protected virtual void TeleportCollider(Collider2D collider) { }
        protected virtual void Teleport(Collider2D collider) { }
    }

    public class FinishLevel : ButtonActivated
    {
        public string LevelName;
        public virtual void GoToNextLevel() { }
        protected virtual IEnumerator GoToNextLevelCoroutine() { yield break; }
    }

    /// <summary>A platform moved by its own scripts; it reports its speed, which riders take on.</summary>
    public class MovingPlatformFree : MonoBehaviour
    {
        public Vector3 CurrentSpeed { get; protected set; }
        public Vector3 DebugCurrentSpeed;
        protected Vector3 _newSpeed;
        protected Vector3 _positionLastFrame;

        protected virtual void Awake() { _positionLastFrame = transform.position; }

        protected virtual void Update()
        {
            if (Time.deltaTime <= 0f) return;
            _newSpeed = (transform.position - _positionLastFrame) / Time.deltaTime;
            CurrentSpeed = _newSpeed;
            DebugCurrentSpeed = CurrentSpeed;
            _positionLastFrame = transform.position;
        }

        /// <summary>The speed is computed in Update; subclasses may compute it here instead.</summary>
        protected virtual void LateUpdate() { }
        protected virtual void FixedUpdate() { }
    }
}
