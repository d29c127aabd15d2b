using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

namespace SyviNo
{
    /// <summary>
    /// Movement comes from elsewhere, since Update and FixedUpdate are empty. This class only keeps
    /// the platform upright and reports its speed.
    /// </summary>
    public class TCM_RotatingPlatform : MovingPlatformFree 
    { 
        /// <summary>
        /// Override Empty Update
        /// </summary>
        protected override void Update() {}  
        /// <summary>
        /// LateUpdate override keeps Platform from rotating
        /// </summary>
        protected override void LateUpdate() 
        {
            transform.rotation = Quaternion.identity;
            // A zero deltaTime would divide by zero, so the previous speed is kept.
            if (Time.deltaTime <= 0f) return;

            // we compute the platform's speed from its movement since last frame
            _newSpeed = (transform.position - _positionLastFrame) / Time.deltaTime;
            CurrentSpeed = _newSpeed;
            DebugCurrentSpeed = CurrentSpeed;
            _positionLastFrame = transform.position;
        } 
        /// <summary>
        /// Empty FixedUpdate override for Rotating Platform
        /// </summary>
        protected override void FixedUpdate() {}
    }
}
