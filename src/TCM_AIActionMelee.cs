/*
 * Runs a melee attack from an AI brain state. Entering the state turns the character toward the
 * brain's target and starts the attack on the sibling melee component. Each PerformAction call
 * starts it again, and leaving the state stops it.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

namespace SyviNo
{
    public class TCM_AIActionMelee : AIAction
    {
        /// if this is true, the agent will adopt a specific facing direction during the action
        public bool FaceTarget = true;

        protected Character _character;
        protected TCM_CharacterMeleeAttack _characterMeleeAttack;

        protected override void Initialization()
        {
            _character = this.gameObject.GetComponent<Character>();
            _characterMeleeAttack = this.gameObject.GetComponent<TCM_CharacterMeleeAttack>();
        }

        public override void OnEnterState()
        {
            FaceTowardsTarget();
            _characterMeleeAttack.StartMeleeAttack();
        }

        public override void OnExitState()
        {
            _characterMeleeAttack.StopMeleeAttack();
        }

        public override void PerformAction()
        {
            // The brain calls this repeatedly while the state is active, so the attack is
            // restarted on each call, not only on entry.
            _characterMeleeAttack.StartMeleeAttack();
        }

        protected virtual void FaceTowardsTarget()
        {
            if (FaceTarget)
            {
                // Equal x positions fall to the else branch and face right. A target must be
                // assigned on the brain whenever FaceTarget is on.
                if (this.transform.position.x > _brain.Target.position.x)
                {
                    _character.Face(Character.FacingDirections.Left);
                }
                else
                {
                    _character.Face(Character.FacingDirections.Right);
                }
            }
        }
    }
}
