/*
 * Homing boss projectile that flies toward the first player and can be recalled to the boss that
 * fired it. On enable it takes the first player as its target, fetches the boss AI from its owner
 * and keeps its collider off for one second. Each movement step thrusts along its facing and turns
 * toward the target, with both speed and turn rate ramping up. Once ReturnToOwner is set it flies
 * back to the boss and destroys itself within 5 units. Its Health death event stops all movement,
 * and Destroy clears whichever boss arm reference points to it.
 */
using UnityEngine;
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;

namespace SyviNo
{
    /// <summary>
    /// Boss rocket arm projectile of TCM_041BossWilliamAI
    /// </summary>
    public class TCM_041RocketArm : Projectile
    {
        /// <summary>
        /// Left arms are mirrored on x and steer with reversed vectors, so the mirrored arm still
        /// advances toward its target.
        /// </summary>
        public enum ArmType { Left, Right }
        protected Character _target;
        protected TCM_041BossWilliamAI _william;
        protected Health _health;
        protected bool _isAlive;
        protected ArmType _armType;
        /// <summary>
        /// Inspector value of RotationSpeed, kept so each reuse starts turning at the original
        /// rate.
        /// </summary>
        protected float _initialRotationSpeed;
        protected bool _returnToOwner;
        
        /// <summary>
        /// If true, return to the boss and destroy
        /// </summary>
        public bool ReturnToOwner { get { return _returnToOwner; } set { _returnToOwner = value; } }

        [Header("Rocket Arm")]
        /// Maximum mmovement velocity.
        public float MaxVelocity = 1000f;
        /// Maximum rotation
        public float MaxRotation = 10f;
        /// The inertia to apply while homing (high value = less inertia, low value = more inertia)
        public float Inertia = 2f;
        /// The projectile's rotation speed
        public float RotationSpeed = 45f;
        /// The rotation acceleration
        public float RotationAccel = 10f;
        
        // Awake
        protected override void Awake()
        {
            base.Awake();
            // Captured once, before MoveTowardsTarget has ramped RotationSpeed, so Initialization
            // can restore it.
            _initialRotationSpeed = RotationSpeed;
        }

        protected override void Initialization()
        {
            base.Initialization();
            RotationSpeed = _initialRotationSpeed;
            if (_health == null)
            {
                _health = GetComponent<Health>();
            }
            // Revive resets health for reuse. The death handler is added here and removed in
            // Destroy, so each Initialization should pair with one Destroy.
            _health.Revive();
            _health.OnDeath += OnDeath;
            _isAlive = true;
            ReturnToOwner = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (LevelManager.Instance != null)
            {
                // Always the first entry of Players. With no LevelManager the arm keeps whatever
                // target it already had.
                _target = LevelManager.Instance.Players[0];
            }
            if (_owner != null)
            {
                _william = _owner.GetComponent<TCM_041BossWilliamAI>();
            }
            StartCoroutine(DelayDamageOnTouch());
        }

        /// <summary>
        /// Sets the arm type
        /// </summary>
        public virtual void SetArmType(ArmType armType)
        {
            _armType = armType;
            if (_armType == ArmType.Left)
            {
                transform.localScale = new Vector3(-1, 1, 1);
            }
            else
            {
                transform.localScale = new Vector3(1, 1, 1);
            }
        }

        /// <summary>
        /// On Destroy
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            // Unsubscribes the handler added in Initialization.
            _health.OnDeath -= OnDeath;

            //Set the left and right arm references to null on the boss
            if (_william.LeftRocketArm == this)
            {
                _william.LeftRocketArm = null;
            }
            if (_william.RightRocketArm == this)
            {
                _william.RightRocketArm = null;
            }
            _target = null;
        }
        
        /// <summary>
        /// On Death
        /// </summary>
        protected virtual void OnDeath()
        {
            _isAlive = false;
            // With _isAlive false, Movement no longer moves the arm.
            GetComponent<BoxCollider2D>().enabled = false;
        }

        /// <summary>
        /// Move the projectile
        /// </summary>
        public override void Movement()
        {
            if (_isAlive)
            {
                if (ReturnToOwner == true && _william)
                {
                    MoveTowardsTarget(_william.transform.position);
                    // Recall radius is 5 units from the boss's position.
                    if(Vector3.Distance(transform.position,_william.transform.position) < 5f)
                    {
                        Destroy(); return;
                    }
                }
                else
                {
                    if (_target)
                    {
                        MoveTowardsTarget(_target.transform.position);
                    }
                }
            }
        }
        
        /// <summary>
        /// Moves towards the target position
        /// </summary>
        protected virtual void MoveTowardsTarget(Vector3 targetPosition)
        {
            // Example with the target straight to the right. A right arm gets Direction (1,0),
            // rotates to 0 degrees, and transform.right (1,0) is its heading. A left arm gets
            // Direction (-1,0), rotates to 180 degrees, so transform.right is (-1,0) and the
            // heading -right is (1,0), again toward the target.
            Vector3 heading;
            if (_armType == ArmType.Left)
            {
                Direction = transform.position - targetPosition;
                heading = -transform.right;
            }
            else 
            {
                Direction = targetPosition - transform.position;
                heading = transform.right;
            }
           
			
            // we compute the next velocity
            _movement = _movement / Inertia;
           // Together with the division by Inertia above, the previous frame's displacement decays
           // each frame, halving with the default 2, before new thrust is added. _movement is a
           // per-frame displacement, so MaxVelocity caps units moved per frame.
           _movement = _movement + heading * Speed * Time.deltaTime;
            // we make sure we don't go too fast
            if (_movement.sqrMagnitude > MaxVelocity * MaxVelocity)
            {
                _movement = _movement.normalized * MaxVelocity;
            }
            transform.Translate(_movement, Space.World);

            // Aims along Direction's angle, but RotateTowards limits the turn to RotationSpeed
            // degrees per second.
            var targetRotation = Quaternion.AngleAxis(Mathf.Atan2(Direction.y, Direction.x) * Mathf.Rad2Deg, Vector3.forward);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, RotationSpeed * Time.deltaTime);
			
            if (Speed >= MaxVelocity)
            {
                Speed = MaxVelocity;
            }
            else
            {
                Speed += Acceleration * Time.deltaTime;
            }
            
            // The turn rate ramps from 45 by 10 degrees per second each second, up to MaxRotation
            // * RotationAccel = 100 with the defaults, which takes 5.5 seconds.
            if (RotationSpeed >= (MaxRotation * RotationAccel))
            {
                RotationSpeed = MaxRotation * RotationAccel;
            }
            else
            {
                RotationSpeed += RotationAccel * Time.deltaTime;
            }
        }

        /// <summary>
        /// Delay damage on touch until the rocket arm has been faced outward completely
        /// </summary>
        private IEnumerator DelayDamageOnTouch()
        {
            // The collider stays off for one second after enabling, so the arm deals no contact
            // damage while it turns outward. The scale is reapplied from the current arm type.
            GetComponent<BoxCollider2D>().enabled = false;
            if (_armType == ArmType.Left)
            {
                transform.localScale = new Vector3(-1, 1, 1);
            }
            else
            {
                transform.localScale = new Vector3(1, 1, 1);
            }
            yield return new WaitForSeconds(1);
            GetComponent<BoxCollider2D>().enabled = true;
            yield break;
        }
    }
}
