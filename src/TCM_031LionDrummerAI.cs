/*
 * Acts as the beat source for a group of dancer enemies. After initialization and a half-second
 * wait, it registers each dancer in ActiveDancers on DrummingEvent. While activated, it then
 * re-triggers DrumAnim every IdleDuration seconds. TCM_DrumEvent invokes the event, which calls
 * JumpOnBeat on each registered dancer. When this enemy dies, every listed dancer is unregistered
 * and killed, or deactivated if it has no Health.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using MoreMountains.Feedbacks;
using UnityEngine.Events;
using FMODUnity;

namespace SyviNo
{
    public class TCM_031LionDrummerAI : TCM_EnemyAI
    {
        public enum AIBehavior
        {
            IDLE
        };

        protected AIBehavior behavior = AIBehavior.IDLE;

        [Header("Idle")]
        public float IdleDuration = 3f;

        [Header("Drum")]
        public string DrumAnim = "Drum";

        /// <summary>
        /// Raised only by TCM_DrumEvent; dancers are added once, so later changes to ActiveDancers
        /// do not change who hears the beat.
        /// </summary>
        private UnityEvent DrummingEvent = new UnityEvent();

        [Header("Dancers")]
        public List<TCM_031LionDancerAI> ActiveDancers;
        public MMObjectPooler DancerObjectPooler;

        [Header("Sound Objects")]
        public List<StudioEventEmitter> SoundObjects;

        protected virtual void OnDestroy()
        {
            // Undoes the OnDeath subscription made in Initialization.
            _health.OnDeath -= OnDeath;
        }

        protected override void Initialization()
        {
            base.Initialization();

            _health.OnDeath += OnDeath;
        }

        protected override IEnumerator BehaviorRoutine()
        {
            yield return new WaitForFixedUpdate();
            behavior = AIBehavior.IDLE;

            Vector2 moveDirection = Vector2.right;
            Vector2 currentPlayerDirection = Vector2.right;

            yield return new WaitUntil(delegate {
                return _isInit;
            });
            yield return new WaitForSeconds(.5f);

            // Registration happens once, after the half-second wait.
            foreach(TCM_031LionDancerAI dancer in ActiveDancers) { DrummingEvent.AddListener(dancer.JumpOnBeat); }

            float idleTime = Time.time;
            while (true)
            {
                if (!_isInit || !IsActivated())
                {
                    behavior = AIBehavior.IDLE;
                    yield return null;
                    // The timer keeps running while inactive, so after a pause longer than
                    // IdleDuration the drum fires on the first active frame.
                    continue;
                }
                float currentTime = Time.time;
                switch (behavior)
                {
                    case AIBehavior.IDLE:

                        // With IdleDuration 3 and idleTime 10, the trigger fires on the first
                        // frame after t=13, and the timer restarts from that frame's time.
                        if (currentTime - idleTime > IdleDuration)
                        {
                            _animator.SetTrigger(DrumAnim);
                            behavior = AIBehavior.IDLE;
                            idleTime = Time.time;
                         }
                        break;
                }
                yield return null;
            }
        }

        protected virtual void OnDeath()
        {
            // Null entries are skipped, which includes destroyed dancers under Unity's null
            // comparison.
            foreach(TCM_031LionDancerAI dancer in ActiveDancers)
            {
                if(dancer != null)
                {
                    DrummingEvent.RemoveListener(dancer.JumpOnBeat);
					Health dancerHealth = dancer.GetComponent<Health>();
					if (dancerHealth)
					{
                        dancerHealth.Kill();
					}else
                        dancer.gameObject.SetActive(false);
				}
            }
        }

        /// <summary>
        /// Invokes JumpOnBeat on every registered dancer.
        /// </summary>
        public void TCM_DrumEvent()
        {
            DrummingEvent.Invoke();
        }

        public void TCM_GetHit()
        {
            SoundObjects[1].Play();
        }

        /// <summary>
        /// Emitter 0 is the drum and emitter 1 the hit sound.
        /// </summary>
        public void TCM_DrumSound()
        {
            SoundObjects[0].Play();
        }
    }
}
