// Stand-in for MoreMountains.Feedbacks (MMFeedbacks, MMFeedback and the time events): not the real
// MoreMountains library. Playing MMFeedbacks plays each active MMFeedback on its object.
using System;
using UnityEngine;
using MoreMountains.Tools;

namespace MoreMountains.Feedbacks
{
    public class MMFeedbacks : MonoBehaviour
    {
        public virtual void Initialization(GameObject owner)
        {
            foreach (MMFeedback feedback in GetComponents<MMFeedback>()) feedback.Initialization(owner);
        }

        public virtual void PlayFeedbacks(Vector3 position, Vector3 scale, float attenuation = 1.0f)
        {
            foreach (MMFeedback feedback in GetComponents<MMFeedback>()) feedback.Play(position, scale, attenuation);
        }
    }

    public abstract class MMFeedback : MonoBehaviour
    {
        public bool Active = true;
        protected GameObject _owner;

        public virtual void Initialization(GameObject owner) { _owner = owner; }

        /// <summary>
        /// Plays at once when active, whereas the real MMFeedback applies its timing and chance
        /// settings first.
        /// </summary>
        public virtual void Play(Vector3 position, Vector3 scaling, float attenuation = 1.0f)
        {
            if (Active && isActiveAndEnabled) CustomPlayFeedback(position, scaling, attenuation);
        }

        protected abstract void CustomPlayFeedback(Vector3 position, Vector3 scaling, float attenuation = 1.0f);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class FeedbackPathAttribute : Attribute { public FeedbackPathAttribute(string path) { } }
    public class MMFInspectorButtonAttribute : PropertyAttribute { public MMFInspectorButtonAttribute(string methodName) { } }

    public struct MMFreezeFrameEvent
    {
        public float FreezeDuration;
        public static void Trigger(float duration) { MMEventManager.TriggerEvent(new MMFreezeFrameEvent { FreezeDuration = duration }); }
    }

    public enum MMTimeScaleMethods { For, Reset, Unfreeze }

    public struct MMTimeScaleEvent
    {
        public MMTimeScaleMethods TimeScaleMethod;
        public float TimeScale, Duration;
        /// <summary>
        /// This stub drops lerp, lerpSpeed and infinite, which the real event carries.
        /// </summary>
        public static void Trigger(MMTimeScaleMethods timeScaleMethod, float timeScale, float duration, bool lerp, float lerpSpeed, bool infinite)
        {
            MMEventManager.TriggerEvent(new MMTimeScaleEvent { TimeScaleMethod = timeScaleMethod, TimeScale = timeScale, Duration = duration });
        }
    }
}
