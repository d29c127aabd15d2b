// Stand-in for the Corgi Engine's dialogue (DialogueZone, DialogueBox): not the real Corgi Engine.
// A zone, activated by entering it or with the interact button, plays its lines in a box it spawns;
// each further activation (or, when not button handled, each MessageDuration) moves to the next line.
// After its last line the zone is spent, or it comes back after InactiveTime when ActivableMoreThanOnce.
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using MoreMountains.Tools;

namespace MoreMountains.CorgiEngine
{
    public class DialogueZone : ButtonActivated
    {
        [Header("Dialogue Look")]
        public Color TextBackgroundColor = Color.black;
        public Color TextColor = Color.white;
        public bool ArrowVisible = true;
        public Font TextFont;
        public int TextSize = 40;
        public TextAnchor Alignment = TextAnchor.MiddleCenter;

        [Header("Dialogue Speed (in seconds)")]
        public float FadeDuration = 0.2f;
        public float TransitionTime = 0.2f;

        [Header("Dialogue Position")]
        public bool BoxesFollowZone = false;

        [Header("Player Movement")]
        public bool CanMoveWhileTalking = true;

        [Header("Press button to go from one message to the next ?")]
        public bool ButtonHandled = true;
        public float MessageDuration = 3f;

        [Header("Activations")]
        public float InactiveTime = 2f;

        public string[] Dialogue;

        protected DialogueBox _dialogueBox;
        protected bool _activated = false;
        protected bool _playing = false;
        protected int _currentIndex;
        protected bool _activable = true;
        protected WaitForSeconds _transitionTimeWFS;
        protected WaitForSeconds _messageDurationWFS;
        protected WaitForSeconds _inactiveTimeWFS;

        protected override void OnEnable()
        {
            base.OnEnable();
            _currentIndex = 0;
            _transitionTimeWFS = new WaitForSeconds(TransitionTime);
            _messageDurationWFS = new WaitForSeconds(MessageDuration);
            _inactiveTimeWFS = new WaitForSeconds(InactiveTime);
        }

        /// <summary>Each activation starts the dialogue or moves it to its next line; a zone that
        /// plays on its own ignores the button while it plays.</summary>
        public override void TriggerButtonAction()
        {
            if (!CheckNumberOfUses()) return;
            if (_playing && !ButtonHandled) return;
            base.TriggerButtonAction();
            StartDialogue();
        }

        /// <summary>The character's interact button reaches the zone it stands in, auto-activated or not.</summary>
        protected override void OnTriggerEnter2D(Collider2D collider)
        {
            base.OnTriggerEnter2D(collider);
            if (AutoActivation && _characterButtonActivation != null && collider.GetComponent<Character>() != null)
            {
                _characterButtonActivation.InButtonActivatedZone = true;
                _characterButtonActivation.ButtonActivatedZone = this;
            }
        }

        /// <summary>The game's zone (TCM_DialogueZone) spawns its box and plays its lines here.</summary>
        public virtual void StartDialogue() { }

        protected virtual IEnumerator PlayNextDialogue() { yield break; }

        /// <summary>Moves to the next line after MessageDuration.</summary>
        protected virtual IEnumerator AutoNextDialogue()
        {
            yield return _messageDurationWFS;
            StartCoroutine(PlayNextDialogue());
        }

        /// <summary>After InactiveTime the zone can play again from its first line.</summary>
        protected virtual IEnumerator Reactivate()
        {
            yield return _inactiveTimeWFS;
            _collider.enabled = true;
            _activable = true;
            _playing = false;
            _currentIndex = 0;
        }
    }

    public class DialogueBox : MonoBehaviour
    {
        public Image TextPanel;
        public Image TextPanelArrowDown;
        public Text DialogueText;
        public GameObject ButtonA;

        protected Color _backgroundColor;
        protected Color _textColor;

        public virtual void ChangeText(string newText) { DialogueText.text = newText; }

        /// <summary>Shows the "press the button" sign when the lines go on with the button.</summary>
        public virtual void ButtonActive(bool state) { if (ButtonA != null) ButtonA.SetActive(state); }

        /// <summary>Keeps the colours the box fades in to and starts it transparent.</summary>
        public virtual void ChangeColor(Color backgroundColor, Color textColor)
        {
            _backgroundColor = backgroundColor;
            _textColor = textColor;
            Color clearBackground = new Color(backgroundColor.r, backgroundColor.g, backgroundColor.b, 0f);
            if (TextPanel != null) TextPanel.color = clearBackground;
            if (TextPanelArrowDown != null) TextPanelArrowDown.color = clearBackground;
            if (DialogueText != null) DialogueText.color = new Color(textColor.r, textColor.g, textColor.b, 0f);
        }

        public virtual void FadeIn(float duration)
        {
            StartCoroutine(MMFade.FadeImage(TextPanel, duration, _backgroundColor));
            StartCoroutine(MMFade.FadeImage(TextPanelArrowDown, duration, _backgroundColor));
            StartCoroutine(MMFade.FadeText(DialogueText, duration, _textColor));
        }

        public virtual void FadeOut(float duration)
        {
            StartCoroutine(MMFade.FadeImage(TextPanel, duration, new Color(_backgroundColor.r, _backgroundColor.g, _backgroundColor.b, 0f)));
            StartCoroutine(MMFade.FadeImage(TextPanelArrowDown, duration, new Color(_backgroundColor.r, _backgroundColor.g, _backgroundColor.b, 0f)));
            StartCoroutine(MMFade.FadeText(DialogueText, duration, new Color(_textColor.r, _textColor.g, _textColor.b, 0f)));
        }

        public virtual void HideArrow() { if (TextPanelArrowDown != null) TextPanelArrowDown.enabled = false; }
    }
}
