/*
 * Extends the engine's Teleporter with layer filtering, an optional instant teleport and a
 * sequence whose waits can be skipped. OnTriggerEnter2D accepts only colliders on TargetLayerMask
 * that are not ignored, records a Character as _player and decides _applyDelay. With
 * ApplyDelayOnlyIfNotHitBefore set, characters still invincible skip the waits, and non-characters
 * always skip them. The overridden TeleportSequence calls the stage hooks in order, always waits
 * the initial delay, and stops if the player is dead after that wait or after the fade-out.
 * SequenceEnd can re-enable damage, unfreezes characters and sends a time unfreeze when FreezeTime
 * is set.
 */
using UnityEngine;
using System.Collections;
using MoreMountains.CorgiEngine;
using System.Collections.Generic;
using MoreMountains.Tools;
using MoreMountains.Feedbacks;

namespace SyviNo
{
    public class TCM_Teleporter : Teleporter
    {
        [Header("Health")]
        public bool ResetInvulnerability = true;

        [Header("Misc")]
        public LayerMask TargetLayerMask;
        public bool AffectsAllCharacters = true;
        public bool ApplyDelayOnlyIfNotHitBefore = true;

        /// <summary>
        /// Set on each entry in OnTriggerEnter2D; when false, TeleportSequence runs every stage
        /// after the initial delay without waiting.
        /// </summary>
        protected bool _applyDelay;

        /// <summary>
        /// Describes what happens when something collides with the teleporter
        /// </summary>
        /// <param name="collider">Collider.</param>
        protected override void OnTriggerEnter2D(Collider2D collider)
        {
            // if the object colliding with the teleporter isn't in the mask, we do nothing and exit                
            if (!MMLayers.LayerInLayerMask(collider.gameObject.layer, TargetLayerMask))
                return;

            // _ignoreList comes from the base class.
            if (_ignoreList.Contains(collider.transform))
                return;

            if (collider.GetComponent<Character>() != null)
            {
                _player = collider.GetComponent<Character>();
            }

            if (collider.GetComponent<Character>() != null)
            {
                // Disable delay change scene if is not hit                
                if (ApplyDelayOnlyIfNotHitBefore)
                {
                    TCM_Health playerHealth = collider.GetComponent<TCM_Health>();
                    if (playerHealth)
                    {
                        // An InvincibilityPercentage below 0.1 counts as not recently hit; a value
                        // such as 0.5 turns the waits off so the teleport completes without the
                        // fade pauses.
                        _applyDelay = playerHealth.InvincibilityPercentage < 0.1f;
                    }
                    else
                    {
                        _applyDelay = true;
                    }
                }
                else
                {
                    _applyDelay = true;
                }

                // Teleport before delay / sequence
                if (AffectsAllCharacters)
                {
                    // With AffectsAllCharacters set, the character is moved here at once, before
                    // the base handler is called.
                    Teleport(collider);
                }
            }
            else
            {
                // A non-character collider never waits between stages.
                _applyDelay = false;
            }
            
            // Apply delay / sequence
            base.OnTriggerEnter2D(collider);
        }

        protected override IEnumerator TeleportSequence(Collider2D collider)
        {
            SequenceStart(collider);

            // The initial delay is waited regardless of _applyDelay.
            yield return _initialDelayWaitForSeconds;

            // If the player died during the wait, the sequence ends here, and SequenceEnd with its
            // unfreeze steps is skipped.
            if ((_player != null) && (_player.ConditionState.CurrentState == CharacterStates.CharacterConditions.Dead))
                yield break;

            AfterInitialDelay(collider);

            if (_applyDelay)
                yield return _fadeOutDurationWaitForSeconds;

            if ((_player != null) && (_player.ConditionState.CurrentState == CharacterStates.CharacterConditions.Dead))
                yield break;

            AfterFadeOut(collider);

            if (_applyDelay)
                yield return _halfDelayBetweenFadesWaitForSeconds;

            BetweenFades(collider);

            if (_applyDelay)
                yield return _halfDelayBetweenFadesWaitForSeconds;

            AfterDelayBetweenFades(collider);

            if (_applyDelay)
                yield return _fadeInDurationWaitForSeconds;

            AfterFadeIn(collider);

            if (_applyDelay)
                yield return _finalDelayyWaitForSeconds;

            SequenceEnd(collider);
        }

        protected override void TeleportCollider(Collider2D collider)
        {
            // When FreezeCharacter is set, the player is unfrozen right after being moved instead
            // of waiting for SequenceEnd.
            base.TeleportCollider(collider);
            if (FreezeCharacter)
            {
                if (_player != null)
                {
                    UnFreezeCharacter(_player);
                }
            }
        }

        /// <summary>
        /// At the end of teleportation, unfreeze characters and time;
        /// </summary>
        /// <param name="collider"></param>
        protected override void SequenceEnd(Collider2D collider)
        {
            // Reset invulnerebility
            if(ResetInvulnerability && _player)
            {
                // Damage is re-enabled only when the player has a TCM_Health component.
                TCM_Health playerHealth = _player.GetComponent<TCM_Health>();
                if (playerHealth)
                {
                    playerHealth.DamageEnabled();
                }
            }

            // Go back normal.
            if (FreezeCharacter)
            {
                if (_player != null)
                {
                    UnFreezeCharacter(_player);
                }                
                // All players are unfrozen as well, so _player may go through UnFreezeCharacter
                // twice, which only repeats the same changes.
                foreach (Character character in LevelManager.Instance.Players)
                {
                    if (character != null)
                    {
                        UnFreezeCharacter(character);
                    }
                }
            }

            // Unfreeze time
            if (FreezeTime)
            {
                // Unfreezes time with a time scale of 1.
                MMTimeScaleEvent.Trigger(MMTimeScaleMethods.Unfreeze, 1f, 0f, false, 0f, false);
            }
        }

        protected virtual void UnFreezeCharacter(Character character)
        {
            CorgiController _corgiController = character.GetComponent<CorgiController>();
            if (_corgiController)
            {
                // Gravity is switched back on, while a dead character keeps its Dead state instead
                // of being set to Normal.
                _corgiController.GravityActive(true);
            }

            if (character.ConditionState.CurrentState != CharacterStates.CharacterConditions.Dead)
            {
                character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
            }
        }
    }
}
