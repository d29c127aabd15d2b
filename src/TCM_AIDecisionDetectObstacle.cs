using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

namespace SyviNo
{
    /// <summary>
    /// This Decision will let you know if there's an obstacle in front of the agent (works with any CorgiEngine character).
    /// Attach this script and a CorgiController to your agent and the agent will patrol the current platform back and forth, flipping when hitting a wall.
    /// Attach this decision to the transition between RandomPatrol to Flip for example, add a Flip action, and you're all set
    /// </summary>
    public class TCM_AIDecisionDetectObstacle : AIDecision
    {
        /// if this is true will detect obstacles ahead
        public bool TestForward = true;
        /// if this is true will detect obstacles behind the NPC
        public bool TestBackward = false;

        protected CorgiController _controller;
        protected Character _character;
        
        /// <summary>
        /// On Decide we check whether or not we have a forward wall
        /// </summary>
        /// <returns></returns>
        public override bool Decide()
        {
            if (TestForward)
            {
                // A collision counts only on the side the character faces, so a wall behind it
                // does not trigger a forward flip.
                if ((_controller.State.IsCollidingLeft && !_character.IsFacingRight) || ((_controller.State.IsCollidingRight && _character.IsFacingRight)))
                {
                    return true;
                }
            }

            if (TestBackward)
            {
                // Inverted pairing: only a wall on the side the character faces away from counts
                // here.
                if ((_controller.State.IsCollidingLeft && _character.IsFacingRight) || ((_controller.State.IsCollidingRight && !_character.IsFacingRight)))
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// On Initialization we get our components
        /// </summary>
        public override void Initialization()
        {
            // Both components are required. Decide dereferences them without null checks.
            _controller = this.gameObject.GetComponent<CorgiController>();
            _character = this.gameObject.GetComponent<Character>();
        }
    }
}
