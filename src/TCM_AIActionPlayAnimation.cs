using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using System.Collections.Generic;
using UnityEngine;

namespace SyviNo
{
    public class TCM_AIActionPlayAnimation : AIAction
    {
        /// the animation parameter to update when playing, needs to be a bool
        public string AnimationParameter;
        /// the animators to update
        public List<Animator> Animators;

        protected Character _character;
        protected List<List<string>> _animatorParameters;
        
        /// <summary>
        /// On init we store our character
        /// </summary>
        protected override void Initialization()
        {
            _character = this.gameObject.GetComponent<Character>();
            InitializeAnimatorParameters();
        }
        
        /// <summary>
        /// On PerformAction we play our animation
        /// </summary>
        public override void PerformAction()
        {
            // Re-sends true on every perform, keeping the bool set for as long as the state lasts.
            PlayAnimation(true);
        }

        /// <summary>
        /// On enter state we play our animation if needed
        /// </summary>
        public override void OnEnterState()
        {
            PlayAnimation(true);
        }
        
        /// <summary>
        /// On exit state we stop our animation if needed
        /// </summary>
        public override void OnExitState()
        {
            PlayAnimation(false);
        }

        /// <summary>
        /// Grabs the target animator's parameters and stores them for further use
        /// </summary>
        protected virtual void InitializeAnimatorParameters()
        {
            Animator animator = this.gameObject.GetComponent<Animator>();

            // The object's own Animator joins the inspector list at most once. Animators must
            // already be assigned, since Contains is called on it.
            if (animator && !Animators.Contains(animator))
            {
                Animators.Add(animator);
            }

            // One parameter list per animator, kept at the same index, so PlayAnimation can pair
            // Animators[i] with _animatorParameters[i]. An animator added after this runs would
            // have no matching entry.
            _animatorParameters = new List<List<string>>();
            for (int i = 0; i < Animators.Count; i++)
            {
                _animatorParameters.Add(new List<string>());
            }

            for (int i = 0; i < Animators.Count; i++)
            {
                // A name is recorded for an animator only when that animator has a bool parameter
                // by that name.
                Animators[i].AddAnimatorParameterIfExists(AnimationParameter, AnimatorControllerParameterType.Bool, _animatorParameters[i]);
            }
        }

        /// <summary>
        /// Plays or stops the animation
        /// </summary>
        private void PlayAnimation(bool Play)
        {
            for (int i = 0; i < Animators.Count; i++)
            {
                Animators[i].UpdateAnimatorBool(AnimationParameter, Play, _animatorParameters[i]);
            }
        }
    }
}
