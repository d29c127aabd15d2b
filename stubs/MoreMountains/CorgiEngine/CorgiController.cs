// Stand-in for the Corgi Engine's CorgiController: not the real Corgi Engine. It moves its object by
// its speed each frame, falls under gravity unless gravity is off, and stops against the colliders of
// its platform masks (one-way platforms only from above), reporting grounded and colliding sides.
// Speed, gravity and sides are along the object's own axes: a rotated character walks along them.
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    public class CorgiControllerState
    {
        public bool IsCollidingRight, IsCollidingLeft, IsCollidingAbove, IsCollidingBelow;
        public bool IsGrounded { get { return IsCollidingBelow; } }
        public bool IsFalling { get; set; }
        public bool JustGotGrounded { get; set; }

        public void Reset() { IsCollidingRight = IsCollidingLeft = IsCollidingAbove = IsCollidingBelow = false; IsFalling = JustGotGrounded = false; }
    }

    [System.Serializable]
    public class CorgiControllerParameters
    {
        public float Gravity = -30f;
        /// how fast the horizontal speed reaches the wanted one, on the ground and in the air
        public float SpeedAccelerationOnGround = 20f;
        public float SpeedAccelerationInAir = 5f;
        public Vector2 MaxVelocity = new Vector2(100f, 100f);
        public float MaximumSlopeAngle = 30f;
    }

    [RequireComponent(typeof(BoxCollider2D))]
    public class CorgiController : MonoBehaviour
    {
        public CorgiControllerParameters DefaultParameters = new CorgiControllerParameters();
        public LayerMask PlatformMask, MovingPlatformMask, OneWayPlatformMask, MovingOneWayPlatformMask;

        public CorgiControllerState State { get; protected set; } = new CorgiControllerState();
        public CorgiControllerParameters Parameters { get { return _overrideParameters ?? DefaultParameters; } }
        public Vector2 Speed { get { return _speed; } }

        protected Vector2 _speed;
        protected bool _gravityActive = true;
        protected bool _collisionsOn = true;
        protected bool _updating = true;
        protected CorgiControllerParameters _overrideParameters;
        protected BoxCollider2D _boxCollider;

        protected virtual void Awake() { _boxCollider = GetComponent<BoxCollider2D>(); }

        public virtual void SetForce(Vector2 force) { _speed = force; }
        public virtual void SetHorizontalForce(float x) { _speed.x = x; }
        public virtual void SetVerticalForce(float y) { _speed.y = y; }
        public virtual void AddForce(Vector2 force) { _speed += force; }
        public virtual void AddVerticalForce(float y) { _speed.y += y; }
        public virtual void GravityActive(bool state) { _gravityActive = state; }
        public virtual void CollisionsOff() { _collisionsOn = false; }
        public virtual void CollisionsOn() { _collisionsOn = true; }
        public virtual void SetOverrideParameters(CorgiControllerParameters parameters) { _overrideParameters = parameters; }
        public virtual CorgiControllerParameters GetOverrideParameters() { return _overrideParameters; }
        public virtual void ResetParameters() { _overrideParameters = null; }
        public virtual void DetachFromMovingPlatform() { _platform = null; }
        /// <summary>Stops computing the movement: the object stays where it is.</summary>
        public virtual void StopUpdate() { _updating = false; }
        public virtual void StartUpdate() { _updating = true; }

        protected MovingPlatformFree _platform;

        protected virtual void LateUpdate()
        {
            if (!_updating || Time.deltaTime <= 0f) return;
            float dt = Time.deltaTime;
            bool wasGrounded = State.IsGrounded;
            if (_gravityActive) _speed.y += Parameters.Gravity * dt;
            _speed.x = Mathf.Clamp(_speed.x, -Parameters.MaxVelocity.x, Parameters.MaxVelocity.x);
            _speed.y = Mathf.Clamp(_speed.y, -Parameters.MaxVelocity.y, Parameters.MaxVelocity.y);

            // the speed is along the object's own axes, as the real controller translates in its own space
            Vector2 delta = transform.rotation * (Vector3)(_speed * dt);
            if (_platform != null && _platform.isActiveAndEnabled && wasGrounded) delta += (Vector2)_platform.CurrentSpeed * dt;
            State.Reset();
            Move(delta);
            if (transform.rotation != Quaternion.identity) CollisionSidesToOwnAxes();
            State.IsFalling = !State.IsGrounded && _speed.y < 0f;
            State.JustGotGrounded = State.IsGrounded && !wasGrounded;
        }

        /// <summary>As Corgi casts its rays from the box's size and offset, a disabled box still stands and stops.</summary>
        protected virtual void Move(Vector2 delta)
        {
            if (!_collisionsOn || _boxCollider == null)
            {
                transform.position += (Vector3)delta;
                return;
            }
            Vector2 half = _boxCollider.Extents;
            float step = Mathf.Max(0.05f, Mathf.Min(half.x, half.y) * 0.9f);
            int steps = Mathf.Max(1, (int)System.Math.Ceiling(Mathf.Max(Mathf.Abs(delta.x), Mathf.Abs(delta.y)) / step));
            for (int i = 0; i < steps; i++)
            {
                MoveAxis(delta.x / steps, true);
                MoveAxis(delta.y / steps, false);
            }
            if (delta.y == 0f && !State.IsCollidingBelow) MoveAxis(-0.01f, false, true);
        }

        /// <summary>A rotated object reports the sides it collides on along its own axes (the nearest one to each world side).</summary>
        protected virtual void CollisionSidesToOwnAxes()
        {
            var hits = new[] { (State.IsCollidingRight, Vector3.right), (State.IsCollidingLeft, Vector3.left), (State.IsCollidingAbove, Vector3.up), (State.IsCollidingBelow, Vector3.down) };
            State.IsCollidingRight = State.IsCollidingLeft = State.IsCollidingAbove = State.IsCollidingBelow = false;
            foreach (var (hit, side) in hits)
            {
                if (!hit) continue;
                Vector3 own = Quaternion.Inverse(transform.rotation) * side;
                if (Mathf.Abs(own.x) > Mathf.Abs(own.y)) { if (own.x > 0f) State.IsCollidingRight = true; else State.IsCollidingLeft = true; }
                else if (own.y > 0f) State.IsCollidingAbove = true;
                else State.IsCollidingBelow = true;
            }
        }

        /// <summary>Moves along one axis and stops at the first obstacle met.</summary>
        protected virtual void MoveAxis(float amount, bool horizontal, bool probe = false)
        {
            if (amount == 0f) return;
            Vector3 start = transform.position;
            float previousBottom = _boxCollider.Center.y - _boxCollider.Extents.y, previousTop = previousBottom + 2f * _boxCollider.Extents.y;
            transform.position = start + (horizontal ? new Vector3(amount, 0f) : new Vector3(0f, amount));
            Vector2 center = _boxCollider.Center, half = _boxCollider.Extents;

            foreach (Collider2D other in Physics2D.Colliders(PlatformMask | MovingPlatformMask | OneWayPlatformMask | MovingOneWayPlatformMask))
            {
                if (other.isTrigger || other.gameObject == gameObject || !Physics2D.Overlaps(other, center, half)) continue;
                Bounds b = other.bounds;
                bool oneWay = MoreMountains.Tools.MMLayers.LayerInLayerMask(other.gameObject.layer, OneWayPlatformMask | MovingOneWayPlatformMask);
                if (oneWay && (horizontal || amount > 0f || previousBottom < b.max.y - 0.05f)) continue;
                // ground that rose into the feet (a platform going up) is stood on, not bumped into
                bool underFeet = b.max.y <= previousBottom + 0.05f;
                if (horizontal && underFeet) continue;
                // a platform beside the box is neither ground for the still-frame probe nor a ceiling
                if (!horizontal && (probe || amount > 0f) && !underFeet && b.min.y < previousTop - 0.05f) continue;

                Vector3 p = transform.position;
                if (horizontal)
                {
                    if (amount > 0f) { p.x += b.min.x - (center.x + half.x); State.IsCollidingRight = true; }
                    else { p.x += b.max.x - (center.x - half.x); State.IsCollidingLeft = true; }
                    _speed.x = 0f;
                }
                else
                {
                    if (amount < 0f || underFeet)
                    {
                        p.y += b.max.y - (center.y - half.y);
                        State.IsCollidingBelow = true;
                        _platform = other.GetComponent<MovingPlatformFree>();
                    }
                    else { p.y += b.min.y - (center.y + half.y); State.IsCollidingAbove = true; }
                    _speed.y = 0f;
                }
                transform.position = p;
                center = _boxCollider.Center;
            }
            if (probe && !State.IsCollidingBelow) transform.position = start;
        }
    }
}
