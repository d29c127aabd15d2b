using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

namespace SyviNo
{
    /// <summary>
    /// This Decision will let you know if the agent is about to go over a hole (works with any CorgiEngine character).
    /// Attach this script and a CorgiController to your agent and the agent will patrol the current platform back and forth,
    /// never going over the edge / through a hole (you can basically build a "visually smart" NPC that never goes to her/his death).
    /// Add this decision to the transition from RandomPatrol to Flip for example, and you're all set
    /// </summary>
    public class TCM_AIDecisionDetectHole : AIDecision
    {    
        /// the offset to apply to the forward raycast
        public Vector3 HoleDetectionOffset = new Vector3(0f, 0f, 0f);
        /// the length of the forward raycast
        public float HoleDetectionRaycastLength = 1f;
        /// if this is true will detect holes ahead
        public bool TestForward = true;
        /// if this is true will detect holes behind the NPC
        public bool TestBackward = false;
        
        protected CorgiController _controller;
        protected Character _character;
        
        /// <summary>
        /// On Initialization we get our components
        /// </summary>
        public override void Initialization()
        {
            _controller = this.gameObject.GetComponent<CorgiController>();
            _character = this.gameObject.GetComponent<Character>();
        }

        /// <summary>
        /// On Decide we check whether or not we should "flip" our path
        /// </summary>
        /// <returns></returns>
        public override bool Decide()
        {
            if (TestForward)
            {
                // Fetched on every decision. A BoxCollider2D is required; its width places the ray
                // origin.
                var collider = this.gameObject.GetComponent<BoxCollider2D>();

                float xDirection = _character.IsFacingRight ? 1.0f : -1.0f;
                // The ray starts at the leading edge plus the offset, at half the local y scale
                // below the pivot, and points down. Example: facing right at x = 2, width 1,
                // offset.x 0.2 gives origin x = 2 + (0.2 + 0.5) = 2.7. Missing all four platform
                // layers counts as a hole.
                if (!MMDebug.RayCast(new Vector2(this.transform.position.x + xDirection * (HoleDetectionOffset.x + Mathf.Abs(collider.bounds.size.x) / 2), this.transform.position.y + HoleDetectionOffset.y - transform.localScale.y / 2),
                    -transform.up, HoleDetectionRaycastLength, _controller.PlatformMask | _controller.MovingPlatformMask | _controller.OneWayPlatformMask | _controller.MovingOneWayPlatformMask,
                    Color.gray, true))
                {
                    return true;
                }
            }

            if (TestBackward)
            {
                var collider = this.gameObject.GetComponent<BoxCollider2D>();

                // The sign is inverted, so the same probe runs at the trailing edge.
                float xDirection = _character.IsFacingRight ? -1.0f : 1.0f;
                if (!MMDebug.RayCast(new Vector2(this.transform.position.x + xDirection * (HoleDetectionOffset.x + Mathf.Abs(collider.bounds.size.x) / 2), this.transform.position.y + HoleDetectionOffset.y - transform.localScale.y / 2),
                    -transform.up, HoleDetectionRaycastLength, _controller.PlatformMask | _controller.MovingPlatformMask | _controller.OneWayPlatformMask | _controller.MovingOneWayPlatformMask,
                    Color.gray, true))
                {
                    return true;
                }
            }
            
            // Reached only when every enabled probe found ground. With both tests off, this
            // decision is always false.
            return false;
        }
    }
}
