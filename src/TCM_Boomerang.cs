using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;

namespace SyviNo
{
	/// <summary>
	/// Boomerang Projectile
	/// </summary>
	public class TCM_Boomerang : Projectile
	{
        /// the various states the projectile can be in
        public enum State { IDLE, THROW, SPIN, RETURN }
        [Header("Boomerang")]
        /// The distance the projectile will travel from its spawn point
        public float TravelDistance = 50f;
        /// the speed at which the projectile will start
        public float MinSpeed = 500f;
        /// the maximum speed the projectile can reach
        public float MaxSpeed = 1000f;
        /// a curve defining the speed of the projectile - time is in percentage of full travel: 0.5 is half way to the target destination
        public AnimationCurve SpeedCurve;
        /// the amount of time the projectile will spend spinning/stationary
        public float SpinDuration = 1f;
        /// rate to change direction toward target
        public float DirectionChange = 0.5f;
        /// the collision mask of walls
        public LayerMask WallLayers;
        /// the distance to check for a wall
        public float WallCheckDistance = 2f;

        protected State _state;
        protected Vector3 _destination;
        protected float _spinTimer;
        protected CircleCollider2D _circleCollider;
        protected RaycastHit ray;
        

        /// <summary>
        /// On awake, we initialize our object
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _circleCollider = GetComponent<CircleCollider2D>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }

        protected override void Initialization()
        {
            base.Initialization();
            // The destination is fixed at spawn. For example, spawning at (0,0) with Direction
            // (1,0) and TravelDistance 50 gives (50,0).
            _destination = this.transform.position + Direction * TravelDistance;
            _state = State.THROW;
        }

        public override void SetDirection(Vector3 newDirection, Quaternion newRotation, bool spawnerIsFacingRight = true)
        {
            if (DirectionCanBeChangedBySpawner)
            {
                Direction = newDirection;
                // The destination must be recomputed because the spawner changed Direction after
                // Initialization had already set it.
                _destination = this.transform.position + Direction * TravelDistance;
                _state = State.THROW;
            }
            if (ProjectileIsFacingRight != spawnerIsFacingRight)
            {
                Flip();
            }
            if (FaceDirection)
            {
                this.transform.rotation = newRotation;
            }
        }

        public override void Movement()
        {
            float distance = 0f;
            float speedPercentage = 0f;
            switch (_state)
            {
                case State.IDLE:
                    Debug.Log("IDLING ");
                    Speed = 0f;
                    break;

                case State.THROW:
                    // calculate movement
                    _movement = Direction * (Speed / 10f) * Time.deltaTime;
                    this.transform.Translate(_movement, Space.World);

                    // calculate speed
                    distance = Vector2.Distance(transform.position, _destination);
                    // Halfway through the throw, 25 of 50 units remain, giving 0.5. The curve
                    // output at that point then picks between MinSpeed and MaxSpeed.
                    speedPercentage = 1f - Mathf.Clamp01(distance / TravelDistance);    // percentage along travel distance: 0 is start of arc, 1 is end
                    speedPercentage = SpeedCurve.Evaluate(speedPercentage);               // use curve to set speed for time percentage
                    Speed = Mathf.Lerp(MinSpeed, MaxSpeed, speedPercentage);                    // set speed

                    // Within 1 unit, snap onto the destination so the spin happens exactly there.
                    if (distance < 1f)
                    {
                        transform.position = _destination;
                        _spinTimer = Time.time;
                        _state = State.SPIN;
                    }
                    else if (Vector3.Dot(_destination - transform.position, Direction) < 0f)
                    {
                        _spinTimer = Time.time;
                        _state = State.SPIN;
                    }

                    // This check also runs on a frame that already switched to SPIN. A hit
                    // restarts the spin timer at the same moment.
                    var wallHit = CheckWall(Vector2.zero, WallCheckDistance);
                    if (wallHit && wallHit.collider)
                    {
                        _spinTimer = Time.time;
                        _state = State.SPIN;
                        return;
                    }
                    break;

                case State.SPIN:
                    Speed = 0f;
                    // The spin time is measured with Time.time from the moment the projectile
                    // entered SPIN.
                    if (Time.time - _spinTimer > SpinDuration)
                        _state = State.RETURN;

                    break;

                case State.RETURN:
                    // With no owner there is nothing to return to, so the projectile is removed.
                    if (_owner == null)
                    {
                        Destroy();
                        break;
                    }
                    // calculate speed
                    distance = Vector2.Distance(transform.position, _owner.transform.position);
                    // On the way back the percentage grows as the owner gets nearer. At
                    // TravelDistance or farther it is 0.
                    speedPercentage = 1f - Mathf.Clamp01(distance / TravelDistance);    // percentage along travel distance: 0 is start of arc, 1 is end
                    speedPercentage = SpeedCurve.Evaluate(speedPercentage);               // use curve to set speed for time percentage
                    Speed = Mathf.Lerp(MinSpeed, MaxSpeed, speedPercentage);                    // set speed

                    Vector3 newDirection = (_owner.transform.position - transform.position).normalized;
                    // Direction turns by at most DirectionChange per frame, not per second. A
                    // small value gives a wide arc back.
                    Direction = Vector3.MoveTowards(Direction, newDirection, DirectionChange);

                    // calculate movement
                    _movement = Direction * (Speed / 10f) * Time.deltaTime;
                    this.transform.Translate(_movement, Space.World);

                    // Within 2 units of the owner the return counts as caught.
                    if (distance < 2f)
                    {
                        _state = State.IDLE;
                        Destroy();
                    }
                    break;
            }
        }
        
        /// <summary>
        /// this will cast a ray to the specified direction with the specified offset to detect any wall
        /// </summary>
        /// <param name="detectionOffset"></param>
        /// <param name="raycastLength"></param>
        public virtual RaycastHit2D CheckWall(Vector2 detectionOffset, float raycastLength)
        {
            Vector2 raycastOrigin;
            Vector2 raycastDirection;
            RaycastHit2D hit;

            raycastDirection = (Vector2)Direction;
            // The ray starts half the collider radius ahead of the center along Direction, plus
            // the offset. Collider scale is not applied.
            raycastOrigin = transform.position + new Vector3(raycastDirection.x * Mathf.Abs(_circleCollider.radius) / 2 + detectionOffset.x, raycastDirection.y * Mathf.Abs(_circleCollider.radius) / 2 + detectionOffset.y, 0);
            hit = MMDebug.RayCast(raycastOrigin, raycastDirection, raycastLength, WallLayers, Color.red, true);

            return hit;
        }
    }
}
