// Stand-in for the Corgi Engine's MovingPlatformFree: not the real Corgi Engine.
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>A platform moved by its own scripts; it reports its speed, which riders take on.</summary>
    public class MovingPlatformFree : MonoBehaviour
    {
        public Vector3 CurrentSpeed { get; protected set; }
        public Vector3 DebugCurrentSpeed;
        protected Vector3 _newSpeed;
        protected Vector3 _positionLastFrame;

        protected virtual void Awake() { _positionLastFrame = transform.position; }

        protected virtual void Update()
        {
            if (Time.deltaTime <= 0f) return;
            _newSpeed = (transform.position - _positionLastFrame) / Time.deltaTime;
            CurrentSpeed = _newSpeed;
            DebugCurrentSpeed = CurrentSpeed;
            _positionLastFrame = transform.position;
        }

        /// <summary>The speed is computed in Update; subclasses may compute it here instead.</summary>
        protected virtual void LateUpdate() { }
        protected virtual void FixedUpdate() { }
    }
}
