// Stand-in for the Corgi Engine's AI brain (AIBrain, AIState, AITransition, AIAction, AIDecision):
// not the real Corgi Engine. A brain runs one state at a time, starting with the first: each frame
// the state's actions act, then its transitions ask their decisions and go to their true or false
// state. Leaving a state tells its actions OnExitState, entering one tells them OnEnterState.
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    public class AIBrain : MonoBehaviour
    {
        public List<AIState> States = new List<AIState>();
        public Transform Target;
        protected AIState _currentState;
        protected AIDecision[] _decisions;

        protected virtual void Awake()
        {
            foreach (AIState state in States) state.SetBrain(this);
            _decisions = GetComponents<AIDecision>();
        }

        /// <summary>The brain enters its first state on its first frame, once its actions and decisions have started.</summary>
        protected virtual void Update()
        {
            if (_currentState == null) ResetBrain();
            if (_currentState == null) return;
            _currentState.PerformActions();
            _currentState.EvaluateTransitions();
        }

        protected virtual void ResetBrain()
        {
            foreach (AIDecision decision in _decisions) decision.Initialization();
            _currentState = States.Count > 0 ? States[0] : null;
            _currentState?.EnterState();
        }

        public virtual void TransitionToState(string newStateName)
        {
            if (_currentState != null && newStateName == _currentState.StateName) return;
            _currentState?.ExitState();
            _currentState = States.Find(state => state.StateName == newStateName);
            _currentState?.EnterState();
        }
    }

    [System.Serializable]
    public class AIState
    {
        public string StateName;
        public List<AIAction> Actions = new List<AIAction>();
        public List<AITransition> Transitions = new List<AITransition>();

        protected AIBrain _brain;

        public virtual void SetBrain(AIBrain brain) { _brain = brain; }
        public virtual void EnterState() { foreach (AIAction action in Actions) action.OnEnterState(); }
        public virtual void ExitState() { foreach (AIAction action in Actions) action.OnExitState(); }
        public virtual void PerformActions() { foreach (AIAction action in Actions) action.PerformAction(); }

        /// <summary>The first transition that names a state for its decision's answer takes the brain there.</summary>
        public virtual void EvaluateTransitions()
        {
            foreach (AITransition transition in Transitions)
            {
                // A transition without a Decision throws NullReferenceException here; Corgi's
                // AIState skips a transition whose Decision is null.
                string next = transition.Decision.Decide() ? transition.TrueState : transition.FalseState;
                if (string.IsNullOrEmpty(next)) continue;
                _brain.TransitionToState(next);
                return;
            }
        }
    }

    [System.Serializable]
    public class AITransition
    {
        public AIDecision Decision;
        public string TrueState;
        public string FalseState;
    }

    public abstract class AIAction : MonoBehaviour
    {
        protected AIBrain _brain;

        protected virtual void Awake() { _brain = GetComponent<AIBrain>(); }
        protected virtual void Start() { Initialization(); }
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
