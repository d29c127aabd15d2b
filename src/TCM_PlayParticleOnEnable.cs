using MoreMountains.Feedbacks;
using UnityEngine;

namespace SyviNo
{
    public class TCM_PlayParticleOnEnable : MonoBehaviour
    {
        /// the feedback to trigger
        public MMFeedbacks ParticleFeedbacktoPlay;
        /// if this is true, will play the effect when this object gets enabled
        public bool EnablePlay = false;
        /// if this is true, will play the effect when this object gets disabled
        public bool DisablePlay = false;
        
        /// <summary>
        /// On start we initialize our feedbacks
        /// </summary>
        void Start()
        {
            if (ParticleFeedbacktoPlay != null)
            {
                // On first activation OnEnable runs before Start, so an enable-time play at that
                // point happens before this initialization.
                ParticleFeedbacktoPlay.Initialization(this.gameObject);
            }
        }

        private void Update()
        {
               
        }
        
        private void OnEnable()
        {
            if (!EnablePlay)
            {
                return;
            }
            if (ParticleFeedbacktoPlay != null)
            {
                // Plays at this object's position, passing its local scale.
                ParticleFeedbacktoPlay.PlayFeedbacks(this.transform.position, transform.localScale);
            }
        }
        
        private void OnDisable()
        {
            // Enable and disable playback are controlled independently, so either, both, or
            // neither may fire.
            if (!DisablePlay)
            {
                return;
            }
            if (ParticleFeedbacktoPlay != null)
            {
                ParticleFeedbacktoPlay.PlayFeedbacks(this.transform.position, transform.localScale);
            }
        }
    }
}
