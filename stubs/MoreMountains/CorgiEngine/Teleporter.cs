// Stand-in for the Corgi Engine's Teleporter and FinishLevel: not the real Corgi Engine.
// A teleporter runs its sequence (freeze, delays, move to the destination, unfreeze); the destination
// ignores the arrival until it leaves. FinishLevel marks the level complete, saves and loads the next.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;

namespace MoreMountains.CorgiEngine
{
    public class Teleporter : ButtonActivated
    {
        /// the teleporter the entering object is sent to
        public Teleporter Destination;
        public bool FreezeTime = false;
        public bool FreezeCharacter = true;
        public float InitialDelay = 0.1f;
        public float FadeOutDuration = 0.2f;
        public float DelayBetweenFades = 0.3f;
        public float FadeInDuration = 0.2f;
        public float FinalDelay = 0.1f;

        protected List<Transform> _ignoreList = new List<Transform>();
        protected Character _player;
        protected WaitForSeconds _initialDelayWaitForSeconds;
        protected WaitForSeconds _fadeOutDurationWaitForSeconds;
        protected WaitForSeconds _halfDelayBetweenFadesWaitForSeconds;
        protected WaitForSeconds _fadeInDurationWaitForSeconds;
        protected WaitForSeconds _finalDelayyWaitForSeconds;

        public override void Initialization()
        {
            base.Initialization();
            _initialDelayWaitForSeconds = new WaitForSeconds(InitialDelay);
            _fadeOutDurationWaitForSeconds = new WaitForSeconds(FadeOutDuration);
            _halfDelayBetweenFadesWaitForSeconds = new WaitForSeconds(DelayBetweenFades / 2f);
            _fadeInDurationWaitForSeconds = new WaitForSeconds(FadeInDuration);
            _finalDelayyWaitForSeconds = new WaitForSeconds(FinalDelay);
        }

        protected override void OnTriggerEnter2D(Collider2D collider)
        {
            if (_ignoreList.Contains(collider.transform)) return;
            if (collider.GetComponent<Character>() != null) _player = collider.GetComponent<Character>();
            base.OnTriggerEnter2D(collider);
        }

        /// <summary>With the interact button (or on entry when auto-activated), the player is sent.</summary>
        public override void TriggerButtonAction()
        {
            if (!CheckNumberOfUses()) return;
            base.TriggerButtonAction();
            if (_player != null && _player.GetComponent<Collider2D>() != null) Teleport(_player.GetComponent<Collider2D>());
        }

        protected virtual void Teleport(Collider2D collider)
        {
            if (Destination != null) StartCoroutine(TeleportSequence(collider));
        }

        protected virtual IEnumerator TeleportSequence(Collider2D collider)
        {
            SequenceStart(collider);
            yield return _initialDelayWaitForSeconds;
            AfterInitialDelay(collider);
            yield return _fadeOutDurationWaitForSeconds;
            AfterFadeOut(collider);
            yield return _halfDelayBetweenFadesWaitForSeconds;
            BetweenFades(collider);
            yield return _halfDelayBetweenFadesWaitForSeconds;
            AfterDelayBetweenFades(collider);
            yield return _fadeInDurationWaitForSeconds;
            AfterFadeIn(collider);
            yield return _finalDelayyWaitForSeconds;
            SequenceEnd(collider);
        }

        protected virtual void SequenceStart(Collider2D collider)
        {
            if (FreezeTime) MMTimeScaleEvent.Trigger(MMTimeScaleMethods.For, 0f, 0f, false, 0f, true);
            if (FreezeCharacter && _player != null) _player.Freeze();
        }

        /// <summary>
        /// The real Corgi Engine teleporter starts a screen fade here when fades are on, but this
        /// stub's hook is empty, so the wait times pass with nothing shown.
        /// </summary>
        protected virtual void AfterInitialDelay(Collider2D collider) { }

        /// <summary>Behind the fade, the object moves; the destination ignores it until it leaves.</summary>
        protected virtual void AfterFadeOut(Collider2D collider)
        {
            TeleportCollider(collider);
            Destination.AddToIgnoreList(collider.transform);
        }

        protected virtual void BetweenFades(Collider2D collider) { }
        /// <summary>
        /// The real teleporter fades the screen back in here, but this stub does nothing.
        /// </summary>
        protected virtual void AfterDelayBetweenFades(Collider2D collider) { }
        protected virtual void AfterFadeIn(Collider2D collider) { }

        protected virtual void SequenceEnd(Collider2D collider)
        {
            if (FreezeCharacter && _player != null) _player.UnFreeze();
            if (FreezeTime) MMTimeScaleEvent.Trigger(MMTimeScaleMethods.Unfreeze, 1f, 0f, false, 0f, false);
        }

        protected virtual void TeleportCollider(Collider2D collider)
        {
            collider.transform.position = Destination.transform.position;
            _ignoreList.Remove(collider.transform);
        }

        public virtual void AddToIgnoreList(Transform objectToIgnore) { _ignoreList.Add(objectToIgnore); }

        protected override void OnTriggerExit2D(Collider2D collider)
        {
            _ignoreList.Remove(collider.transform);
            base.OnTriggerExit2D(collider);
        }
    }

    public class FinishLevel : ButtonActivated
    {
        /// the scene loaded when the level is finished
        public string LevelName;

        public override void TriggerButtonAction()
        {
            if (!CheckNumberOfUses()) return;
            base.TriggerButtonAction();
            StartCoroutine(GoToNextLevelCoroutine());
        }

        /// <summary>
        /// There is no delay or fade before the transition here, unlike the real FinishLevel, which
        /// can wait before loading, so the level changes at once.
        /// </summary>
        protected virtual IEnumerator GoToNextLevelCoroutine()
        {
            GoToNextLevel();
            yield break;
        }

        /// <summary>The level is complete: progress is saved and the next scene loads.</summary>
        public virtual void GoToNextLevel()
        {
            CorgiEngineEvent.Trigger(CorgiEngineEventTypes.LevelComplete);
            MMGameEvent.Trigger("Save");
            if (LevelManager.Instance != null) LevelManager.Instance.GotoLevel(LevelName);
            else LoadingSceneManager.LoadScene(LevelName);
        }
    }
}
