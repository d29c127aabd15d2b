/*
 * Turns a ButtonActivated zone into a lever that a player triggers to run a single pull coroutine.
 * The coroutine locks the player and walks them to the lever's Offset point, then shows the
 * activated sprite. After a short delay it shows the off sprite, plays BreakFeedback and fires
 * ue_LeverOn or ue_LeverOff in turn. It then holds the player until the pull duration ends,
 * reactivates the zone, spends one use and gives input back unless FreezeCharacter is set. A
 * TCM_Health hit before the toggle aborts the pull through CancelLeverPull.
 */
namespace SyviNo
{
    using MoreMountains.CorgiEngine;
    using MoreMountains.Feedbacks;
    using UnityEngine;
    using System.Collections;
    using UnityEngine.Events;

    public class TCM_Lever : ButtonActivated
    {
        [Header("Lever Sprite")]
        public bool OnlyAffectsPlayer = true;
        public Sprite sp_LeverOn;
        public Sprite sp_LeverOff;
        public Sprite sp_LeverActivated;
        public UnityEvent ue_LeverOn;
        public UnityEvent ue_LeverOff;

        public string PullLeverAnimation = "PullLever";
        public string CancelLeverAnimation = "CancelPullLever";
        public float PullLeverDestroyDelay = 0.2f;
        public float PullLeverDuration = 1f;

        public MMFeedbacks BreakFeedback;

        [Header("player animation")]
        public float PlayerMoveDuration;
        public Vector2 Offset;
        public bool FreezeCharacter;

        protected TCM_Player _player;
        protected Character _character;
        protected bool b_LeverOnOff;
        private Coroutine leverRoutine = null;
        protected SpriteRenderer sprite;
        protected TCM_Health _health;
        protected bool _canCancelLeverPull = false;

        public override void Initialization()
        {
            base.Initialization();
            BreakFeedback?.Initialization(gameObject);
        }

         /// <summary>
         /// Each enable resets the lever: ResetEvents fires ue_LeverOff and leaves b_LeverOnOff
         /// true, so the next completed pull fires ue_LeverOn. The renderer is looked up on the
         /// first child only after ResetEvents has run.
         /// </summary>
         protected override void OnEnable()
        {
            base.OnEnable();
            b_LeverOnOff = false;
            ResetEvents();

            if (sprite == null)
            {
                sprite = transform.GetChild(0).GetComponent<SpriteRenderer>();
            }
        }

        /// <summary>
        /// Starts a pull only when none is running, so repeated triggers during a pull are ignored;
        /// leverRoutine is cleared at the routine's end or by CancelLeverPull.
        /// </summary>
        protected virtual void ActivateEvents()
        {
            if (leverRoutine == null)
            {
                leverRoutine = StartCoroutine(PullLeverRoutine());
                }
        }

        protected virtual void ResetEvents()
        {
            ue_LeverOff.Invoke();
            b_LeverOnOff = true;
            
            if (sprite != null)
            {
                sprite.sprite = sp_LeverOn;
            }

            EnableZone();
        }

        /// <summary>
        /// Relies on _character, which is set only when a TCM_Player enters the trigger. When no
        /// uses remain, the error prompt shows and no pull starts.
        /// </summary>
        public override void TriggerButtonAction()
        {
            if (!CheckNumberOfUses())
            {
                PromptError();

                return;
            }
            _staying = true;
            if (_character.GetComponent<Collider2D>() != null)
            {
                ActivateEvents();
            }
        }

        protected override void OnTriggerEnter2D(Collider2D collider)
        {
            if (collider.GetComponent<TCM_Player>() != null)
            {
                _character = collider.GetComponent<Character>();
            }

            // With OnlyAffectsPlayer set or auto activation off, the base class handles the entry;
            // otherwise a player entering starts the pull at once.
            if (OnlyAffectsPlayer || !AutoActivation)
            {
                base.OnTriggerEnter2D(collider);
            }
            else if (collider.GetComponent<TCM_Player>() != null)
            {
                ActivateEvents();
            }
        }

        protected virtual IEnumerator PullLeverRoutine()
        {
            _player = _character.GetComponent<TCM_Player>();
            _health = _character.GetComponent<TCM_Health>();
            // While this handler is subscribed, any hit during the walk or the first delay cancels
            // the pull.
            if (_health)
            {
                _health.OnHit += CancelLeverPull;
            }
            _canCancelLeverPull = true;
            _player.DisableInput();
            _player.Move(Vector2.zero);
            _player.ResetForces();
            _player.FaceTarget(transform.position);
            _player.PlayAnimation(false, CancelLeverAnimation);
            _player.PlayAnimation(true, PullLeverAnimation);

            float x = 0;
            float y = 0;

            x = transform.position.x + Offset.x;
            y = transform.position.y + Offset.y;

            Vector3 newPosition = new Vector3(x, y, _player.transform.position.z);
            Vector3 originalPosition = _player.transform.position;
            float moveElapsedTime = 0;

            // The lerp fraction is elapsed time over duration: with PlayerMoveDuration 0.5, after
            // 0.25 s the player is halfway to the target. Stopping the player and disabling input
            // every frame keeps other code from moving them meanwhile. A duration of zero or less
            // skips the walk.
            while (moveElapsedTime < PlayerMoveDuration)
            {
                _player.transform.position = Vector3.Lerp(originalPosition, newPosition, moveElapsedTime / PlayerMoveDuration);
                moveElapsedTime += Time.deltaTime;
                _player.Move(Vector2.zero);
                _player.ResetForces();
                _player.DisableInput();
                yield return null;
            }

            if (sprite != null)
            {
                sprite.sprite = sp_LeverActivated;
            }
            _player.Move(Vector2.zero);
            _player.ResetForces();
            _player.DisableInput();
            _player.FaceTarget(transform.position);
            _player.PlayAnimation(false, PullLeverAnimation);

            // Both waits measure scaled Time.time from this one stamp. With PullLeverDestroyDelay
            // 0.2 and PullLeverDuration 1, the toggle happens at 0.2 s and the second wait ends at
            // 0.8 s, not 1 s.
            float PullLeverDestroyTime = Time.time;
            while (Time.time - PullLeverDestroyTime < PullLeverDestroyDelay)
            {
                _player.Move(Vector2.zero);
                _player.ResetForces();
                _player.DisableInput();
                yield return new WaitForEndOfFrame();
            }

            if (sprite != null)
            {
                sprite.sprite = sp_LeverOff;
            }

            // After this unsubscribe, hits no longer cancel the pull, so the toggle and the spent
            // use are committed.
            if (_health)
            {
                _health.OnHit -= CancelLeverPull;
            }

            _canCancelLeverPull = false;

            BreakFeedback?.PlayFeedbacks(transform.position, transform.localScale);

            // Alternates the two events on each completed pull.
            if (b_LeverOnOff)
            {
                ue_LeverOn.Invoke();
                b_LeverOnOff = false;
            }
            else
            {
                ue_LeverOff.Invoke();
                b_LeverOnOff = true;
            }

            while (Time.time - PullLeverDestroyTime < PullLeverDuration - PullLeverDestroyDelay)
            {
                _player.Move(Vector2.zero);
                _player.ResetForces();
                _player.DisableInput();
                yield return new WaitForEndOfFrame();
            }

            ActivateZone();

            // Only completed pulls spend a use; a cancelled pull keeps it.
            _numberOfActivationsLeft -= 1;
            if (DisableAfterUse)
            {
                if (_numberOfActivationsLeft <= 0)
                {
                    DisableZone();
                }
            }

            if (!FreezeCharacter)
            {
                _player.EnableInput();
            }
            leverRoutine = null;
        }

        /// <summary>
        /// Runs from TCM_Health.OnHit. It restores the ready sprite, switches to the cancel
        /// animation and frees input without toggling events or spending a use. Clearing
        /// leverRoutine lets a new pull start.
        /// </summary>
        protected virtual void CancelLeverPull()
        {
            if (leverRoutine != null && _canCancelLeverPull)
            {
                StopCoroutine(leverRoutine);

                if (sprite != null)
                {
                    sprite.sprite = sp_LeverOn;
                }
                _player.PlayAnimation(false, PullLeverAnimation);
                _player.PlayAnimation(true, CancelLeverAnimation);
                _player.EnableInput();
                if (_health)
                {
                    _health.OnHit -= CancelLeverPull;
                }
                _canCancelLeverPull = false;
                leverRoutine = null;
            }
        }
    }
}
