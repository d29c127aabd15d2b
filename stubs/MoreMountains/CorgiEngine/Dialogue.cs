// Stand-in for the Corgi Engine's dialogue (DialogueZone, DialogueBox): not the real Corgi Engine.
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace MoreMountains.CorgiEngine
{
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
}
