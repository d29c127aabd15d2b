using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;

namespace SyviNo
{
	public class TCM_AIActionChangeDirection : AIAction
	{
        protected Character _character;
        
        /// <summary>
        /// On init we grab our Character component
        /// </summary>
        protected override void Initialization()
        {
            _character = this.gameObject.GetComponent<Character>();
        }

        /// <summary>
        /// Performs the action once
        /// </summary>
        public override void PerformAction()
        {

        }

        /// <summary>
        /// Changes the character's orientation
        /// </summary>
        public override void OnEnterState()
        {
            // Flips relative to the current facing, so each entry into this state turns the
            // character around exactly once. PerformAction is empty, so it never flips again while
            // the state stays active.
            Character.FacingDirections newDirection = _character.IsFacingRight ? Character.FacingDirections.Left : Character.FacingDirections.Right;
            _character.Face(newDirection);
        }
	}
}
