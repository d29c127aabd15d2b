// Stand-in for the Corgi Engine's Teleporter and FinishLevel: not the real Corgi Engine.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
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
}
