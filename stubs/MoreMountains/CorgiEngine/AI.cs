// Stand-in for the Corgi Engine's AI brain (AIBrain, AIAction, AIDecision): not the real Corgi Engine.
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    public class AIBrain : MonoBehaviour
    {
        public Transform Target;
    }

    public abstract class AIAction : MonoBehaviour
    {
        protected AIBrain _brain;
        protected virtual void Initialization() { }
        public abstract void PerformAction();
        public virtual void OnEnterState() { }
        public virtual void OnExitState() { }
    }

    public abstract class AIDecision : MonoBehaviour
    {
        public virtual void Initialization() { }
        public abstract bool Decide();
    }
}
