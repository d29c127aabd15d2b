// Stand-in for the Corgi Engine's weapons and projectiles (Weapon, ProjectileWeapon, ComboWeapon,
// Projectile, PathedProjectile, CharacterHandleWeapon): not the real Corgi Engine.
// A character's CharacterHandleWeapon holds a weapon instantiated under its WeaponAttachment; the
// trigger runs the weapon's states (start, use, delay between uses, stop, idle) and, while held,
// it uses the weapon again after TimeBetweenUses. A projectile weapon takes a projectile from the
// pooler on its object, places it at the spawn position and points it the way its owner faces.
// A projectile moves each frame by Speed, Acceleration and Direction and goes back to its pool
// (it deactivates) on Destroy or at the end of its LifeTime.
using UnityEngine;
using MoreMountains.Tools;

namespace MoreMountains.CorgiEngine
{
    public class Weapon : MonoBehaviour
    {
        public enum WeaponStates { WeaponIdle, WeaponStart, WeaponDelayBeforeUse, WeaponUse, WeaponDelayBetweenUses, WeaponStop, WeaponReloadNeeded, WeaponReloadStart, WeaponReload, WeaponReloadStop, WeaponInterrupted }
        public MMStateMachine<WeaponStates> WeaponState;
        public Character Owner { get; protected set; }
        public bool Flipped { get; set; }
        public float TimeBetweenUses = 1f;
        public Vector3 FlipValue = new Vector3(-1, 1, 1);
        public bool ModifyMovementWhileAttacking = false;
        public float MovementMultiplier = 0f;
        public bool PreventAllMovementWhileInUse = false;
        protected CharacterHorizontalMovement _characterHorizontalMovement;
        protected CorgiController _controller;
        protected SpriteRenderer _spriteRenderer;
        protected ComboWeapon _comboWeapon;
        protected float _movementMultiplierStorage = 1f;
        protected float _delayBetweenUsesCounter;
        protected bool _triggerReleased = true;

        public virtual void Initialization()
        {
            Flipped = false;
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _comboWeapon = GetComponent<ComboWeapon>();
            WeaponState = new MMStateMachine<WeaponStates>(gameObject, true);
            WeaponState.ChangeState(WeaponStates.WeaponIdle);
        }

        public virtual void SetOwner(Character newOwner)
        {
            Owner = newOwner;
            if (Owner == null) return;
            _controller = Owner.GetComponent<CorgiController>();
            _characterHorizontalMovement = Owner.GetComponent<CharacterHorizontalMovement>();
        }

        /// <summary>The weapon points the way its owner faces.</summary>
        protected virtual void Update()
        {
            if (Owner != null && Flipped == Owner.IsFacingRight) FlipWeapon();
        }

        protected virtual void LateUpdate()
        {
            if (WeaponState == null) return;
            switch (WeaponState.CurrentState)
            {
                case WeaponStates.WeaponIdle: CaseWeaponIdle(); break;
                case WeaponStates.WeaponStart: CaseWeaponStart(); break;
                case WeaponStates.WeaponUse: CaseWeaponUse(); break;
                case WeaponStates.WeaponDelayBetweenUses: CaseWeaponDelayBetweenUses(); break;
                case WeaponStates.WeaponStop: WeaponState.ChangeState(WeaponStates.WeaponIdle); break;
            }
        }

        public virtual void FlipWeapon()
        {
            Flipped = !Flipped;
            FlipWeaponModel();
        }

        public virtual void FlipWeaponModel()
        {
            if (_spriteRenderer != null) _spriteRenderer.flipX = !_spriteRenderer.flipX;
            else transform.localScale = Vector3.Scale(transform.localScale, FlipValue);
        }

        /// <summary>The trigger is pressed: an idle weapon turns on.</summary>
        public virtual void WeaponInputStart()
        {
            if (WeaponState.CurrentState != WeaponStates.WeaponIdle) return;
            _triggerReleased = false;
            TurnWeaponOn();
        }

        public virtual void WeaponInputStop() { _triggerReleased = true; }

        protected virtual void TurnWeaponOn()
        {
            TriggerWeaponStartFeedback();
            WeaponState.ChangeState(WeaponStates.WeaponStart);
            if (_characterHorizontalMovement != null && ModifyMovementWhileAttacking)
            {
                _movementMultiplierStorage = _characterHorizontalMovement.MovementSpeedMultiplier;
                _characterHorizontalMovement.MovementSpeedMultiplier = MovementMultiplier;
            }
        }

        public virtual void TurnWeaponOff()
        {
            if (WeaponState.CurrentState == WeaponStates.WeaponIdle || WeaponState.CurrentState == WeaponStates.WeaponStop) return;
            _triggerReleased = true;
            WeaponState.ChangeState(WeaponStates.WeaponStop);
            ResetMovementMultiplier();
        }

        protected virtual void ResetMovementMultiplier()
        {
            if (_characterHorizontalMovement != null && ModifyMovementWhileAttacking)
                _characterHorizontalMovement.MovementSpeedMultiplier = _movementMultiplierStorage;
        }

        protected virtual void CaseWeaponIdle() { ResetMovementMultiplier(); }
        protected virtual void CaseWeaponStart() { ShootRequest(); }
        protected virtual void ShootRequest() { WeaponState.ChangeState(WeaponStates.WeaponUse); }

        protected virtual void CaseWeaponUse()
        {
            WeaponUse();
            _delayBetweenUsesCounter = TimeBetweenUses;
            WeaponState.ChangeState(WeaponStates.WeaponDelayBetweenUses);
        }

        /// <summary>After TimeBetweenUses, a held trigger uses the weapon again; a released one turns it off.</summary>
        protected virtual void CaseWeaponDelayBetweenUses()
        {
            _delayBetweenUsesCounter -= Time.deltaTime;
            if (_delayBetweenUsesCounter > 0f) return;
            if (!_triggerReleased) ShootRequest();
            else TurnWeaponOff();
        }

        protected virtual void WeaponUse() { TriggerWeaponUsedFeedback(); }
        /// <summary>No start or use feedback is set on the weapons here: nothing plays.</summary>
        protected virtual void TriggerWeaponStartFeedback() { }
        protected virtual void TriggerWeaponUsedFeedback() { }
    }

    public class ComboWeapon : MonoBehaviour { public virtual void WeaponStarted(Weapon weaponThatStarted) { } }

    public class ProjectileWeapon : Weapon
    {
        /// the spawn position, from the weapon, when it faces right (mirrored when it is flipped)
        public Vector3 ProjectileSpawnOffset = Vector3.zero;
        public int ProjectilesPerShot = 1;
        public Vector3 Spread = Vector3.zero;
        public bool RotateWeaponOnSpread = false;
        public bool RandomSpread = true;
        public MMObjectPooler ObjectPooler { get; set; }
        public Vector3 SpawnPosition { get; set; }
        protected Vector3 _randomSpreadDirection;

        /// <summary>The weapon shoots what the pooler on its object holds.</summary>
        public override void Initialization()
        {
            base.Initialization();
            ObjectPooler = GetComponent<MMObjectPooler>();
        }

        protected override void WeaponUse()
        {
            base.WeaponUse();
            DetermineSpawnPosition();
            for (int i = 0; i < ProjectilesPerShot; i++) SpawnProjectile(SpawnPosition, i, ProjectilesPerShot, true);
        }

        public virtual void DetermineSpawnPosition()
        {
            Vector3 offset = ProjectileSpawnOffset;
            if (Flipped) offset.y = -offset.y;
            SpawnPosition = transform.position + (Flipped ? -1f : 1f) * (transform.rotation * offset);
        }

        /// <summary>Takes a projectile from the pool, places it, gives it its owner and sends it the way the weapon points.</summary>
        public virtual GameObject SpawnProjectile(Vector3 spawnPosition, int projectileIndex, int totalProjectiles, bool triggerObjectActivation = true)
        {
            GameObject next = ObjectPooler.GetPooledGameObject();
            if (next == null) return null;
            next.transform.position = spawnPosition;
            Projectile projectile = next.GetComponent<Projectile>();
            if (projectile != null)
            {
                projectile.SetWeapon(this);
                if (Owner != null) projectile.SetOwner(Owner.gameObject);
            }
            next.SetActive(true);
            if (projectile != null) projectile.SetDirection(transform.right * (Flipped ? -1 : 1), transform.rotation, Owner == null || Owner.IsFacingRight);
            if (triggerObjectActivation) next.GetComponent<MMPoolableObject>()?.TriggerOnSpawnComplete();
            return next;
        }
    }

    public class Projectile : MMPoolableObject
    {
        public float Speed = 200;
        public float Acceleration = 0;
        public Vector3 Direction = Vector3.left;
        public bool DirectionCanBeChangedBySpawner = true;
        public Vector3 FlipValue = new Vector3(-1, 1, 1);
        public bool ProjectileIsFacingRight = true;
        public bool FaceDirection = true;
        protected Weapon _weapon;
        protected GameObject _owner;
        protected Vector3 _movement;
        protected float _initialSpeed;
        protected bool _facingRightInitially;
        protected Vector3 _initialLocalScale;
        protected bool _initialFlipX;
        protected SpriteRenderer _spriteRenderer;

        protected virtual void Awake()
        {
            _initialSpeed = Speed;
            _facingRightInitially = ProjectileIsFacingRight;
            _initialLocalScale = transform.localScale;
            _spriteRenderer = GetComponent<SpriteRenderer>();
            if (_spriteRenderer != null) _initialFlipX = _spriteRenderer.flipX;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Initialization();
        }

        /// <summary>Each life starts at the initial speed and facing.</summary>
        protected virtual void Initialization()
        {
            Speed = _initialSpeed;
            ProjectileIsFacingRight = _facingRightInitially;
            transform.localScale = _initialLocalScale;
            if (_spriteRenderer != null) _spriteRenderer.flipX = _initialFlipX;
        }

        protected override void Update()
        {
            base.Update();
            Movement();
        }

        public virtual void Movement()
        {
            _movement = Direction * (Speed / 10f) * Time.deltaTime;
            transform.Translate(_movement, Space.World);
            Speed += Acceleration * Time.deltaTime;
        }

        public virtual void SetDirection(Vector3 newDirection, Quaternion newRotation, bool spawnerIsFacingRight = true)
        {
            if (DirectionCanBeChangedBySpawner) Direction = newDirection;
            if (ProjectileIsFacingRight != spawnerIsFacingRight) Flip();
            if (FaceDirection) transform.rotation = newRotation;
        }

        public virtual void Flip()
        {
            if (_spriteRenderer != null) _spriteRenderer.flipX = !_spriteRenderer.flipX;
            else transform.localScale = Vector3.Scale(transform.localScale, FlipValue);
        }

        public virtual void SetWeapon(Weapon newWeapon) { _weapon = newWeapon; }

        /// <summary>The owner is never hurt by its own projectile.</summary>
        public virtual void SetOwner(GameObject newOwner)
        {
            _owner = newOwner;
            DamageOnTouch damageOnTouch = GetComponent<DamageOnTouch>();
            if (damageOnTouch != null) damageOnTouch.Owner = newOwner;
        }
    }

    /// <summary>Moves at a constant speed to its destination, and is destroyed there.</summary>
    public class PathedProjectile : MonoBehaviour
    {
        protected Vector3 _destination;
        protected float _speed;

        public virtual void Initialize(Vector3 destination, float speed)
        {
            _destination = destination;
            _speed = speed;
        }

        protected virtual void Update()
        {
            transform.position = Vector3.MoveTowards(transform.position, _destination, Time.deltaTime * _speed);
            if ((_destination - transform.position).sqrMagnitude > 0.01f * 0.01f) return;
            Destroy(gameObject);
        }
    }

    public class CharacterHandleWeapon : CharacterAbility
    {
        public Weapon InitialWeapon;
        public Transform WeaponAttachment;
        public Weapon CurrentWeapon;

        protected override void Initialization()
        {
            base.Initialization();
            if (WeaponAttachment == null) WeaponAttachment = transform;
            if (InitialWeapon != null) ChangeWeapon(InitialWeapon, null);
        }

        /// <summary>Shoot going down starts shooting; going up stops it.</summary>
        protected override void HandleInput()
        {
            if (_inputManager.ShootButton.State.CurrentState == MMInput.ButtonStates.ButtonDown) ShootStart();
            if (_inputManager.ShootButton.State.CurrentState == MMInput.ButtonStates.ButtonUp) ShootStop();
        }

        public virtual void ShootStart()
        {
            if (!CanAct || CurrentWeapon == null) return;
            CurrentWeapon.WeaponInputStart();
        }

        /// <summary>Releases the trigger: a weapon waiting between uses turns off at once, one in use after its delay.</summary>
        public virtual void ShootStop()
        {
            if (CurrentWeapon == null || CurrentWeapon.WeaponState.CurrentState == Weapon.WeaponStates.WeaponIdle) return;
            CurrentWeapon.WeaponInputStop();
            if (CurrentWeapon.WeaponState.CurrentState != Weapon.WeaponStates.WeaponUse) CurrentWeapon.TurnWeaponOff();
        }

        /// <summary>Replaces the current weapon by a copy of the new one under WeaponAttachment, owned by this character.</summary>
        public virtual void ChangeWeapon(Weapon newWeapon, string weaponID, bool combo = false)
        {
            if (CurrentWeapon != null)
            {
                CurrentWeapon.TurnWeaponOff();
                if (!combo) Destroy(CurrentWeapon.gameObject);
            }
            if (newWeapon == null)
            {
                CurrentWeapon = null;
                return;
            }
            CurrentWeapon = combo ? newWeapon : Instantiate(newWeapon, WeaponAttachment.position, WeaponAttachment.rotation);
            CurrentWeapon.transform.SetParent(WeaponAttachment);
            CurrentWeapon.SetOwner(_character);
            CurrentWeapon.Initialization();
            if (_character != null && !_character.IsFacingRight) CurrentWeapon.FlipWeapon();
        }
    }
}
