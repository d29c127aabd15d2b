/*
 * A lever whose Health dying fires the base button action, which runs its activation after an
 * optional delay. Activation records the time, sets the animator's "On" flag and starts a cooldown
 * that disables the zone while a timer sound steps through modes. Once DurationToReset seconds
 * have passed, the lever revives itself, invokes ResetEvent, re-enables its zone and clears "On".
 * Each enabling of the object performs the same reset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using MoreMountains.InventoryEngine;
using MoreMountains.Feedbacks;
using UnityEngine.Events;

namespace SyviNo
{
    public class TCM_Lever_Timer : ButtonActivated
    {
        [Header("Lever Setting")]
        public string TriggerAnim;
        public float ActivationDelay = 1f;
        public float DurationToReset;
        public UnityEvent ResetEvent;
        public FMODUnity.StudioEventEmitter SoundObject;

        protected Animator anim;
        protected bool SetUp = false;
        protected Health _health;
        protected float ActivationTime;
        protected float CurrentTime;

        private void Awake()
        {
            // The flag keeps the death handler from being subscribed more than once.
            if (!SetUp) {
                SetUp = true;

                _health = gameObject.GetComponent<Health>();
                anim = GetComponent<Animator>();

                _health.OnDeath += TriggerButtonAction;
            }
        }

        protected override void OnEnable() {
            base.OnEnable();
            // Awake runs before OnEnable, so _health is already fetched when the lever revives
            // itself here.
            Resethealth();
        }

        protected virtual void Resethealth() {
            _health.Revive();
            ResetEvent.Invoke();
            EnableZone();

            if (anim != null) {
                anim.SetBool("On", false);
                return;
            }
        }
        
        protected override void ActivateZone() {
            // A zero or negative delay activates at once; otherwise activation waits
            // ActivationDelay seconds in a coroutine.
            if (ActivationDelay > 0f) {
                StartCoroutine(ActivateRoutine());
            }
            else
                Activation();
        }

        protected virtual IEnumerator ActivateRoutine() {
            yield return new WaitForSeconds(ActivationDelay);
            Activation();
        }

        protected virtual void Activation() {
            base.ActivateZone();

            // Start time that CoolDownDuration measures elapsed time against.
            ActivationTime = Time.time;
            StartCoroutine(CoolDownDuration());

            if (anim != null) {
                anim.SetBool("On", true);
            }
        }

        protected virtual IEnumerator CoolDownDuration() {
            SoundObject.Play();
            SoundObject.SetParameter("TimerMode", 1f);
            
            DisableZone();
            // With DurationToReset at zero the zone stays disabled and the lever never resets
            // itself; the sound stays in mode 1.
            if(DurationToReset != 0) {
                CurrentTime = Time.time;
                while (CurrentTime - ActivationTime < DurationToReset) {
                    CurrentTime = Time.time;

                    // With DurationToReset 8: mode 2 after 4 s, mode 3 after 6 s, and at 8 s mode
                    // 0 and reset. Past 6 s both checks pass each tick, and mode 3 is set last.
                    if (CurrentTime - ActivationTime > DurationToReset/2f) {
                        SoundObject.SetParameter("TimerMode", 2f);
                    }
                    if (CurrentTime - ActivationTime > DurationToReset * 3f/4f) {
                        SoundObject.SetParameter("TimerMode", 3f);
                    }
                    // Elapsed time is re-checked once per physics step.
                    yield return new WaitForFixedUpdate();
                }

                SoundObject.SetParameter("TimerMode", 0f);
                Resethealth();
                yield return null;
            }
        }
    }
}
