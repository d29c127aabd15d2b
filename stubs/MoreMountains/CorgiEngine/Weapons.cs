// Stand-in for the Corgi Engine's weapons and projectiles (Weapon, ProjectileWeapon, ComboWeapon,
// Projectile, PathedProjectile): not the real Corgi Engine.
using System.Collections;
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
        public virtual void Initialization() { }
        protected virtual void Update() { }
        public virtual void FlipWeaponModel() { }
        protected virtual void TurnWeaponOn() { }
        protected virtual void WeaponUse() { }
        protected virtual void CaseWeaponIdle() { }
        protected virtual void CaseWeaponUse() { }
        protected virtual void ShootRequest() { }
        protected virtual void TriggerWeaponStartFeedback() { }
        protected virtual void TriggerWeaponUsedFeedback() { }
    }

    public class ComboWeapon : MonoBehaviour { public virtual void WeaponStarted(Weapon weaponThatStarted) { } }

    public class ProjectileWeapon : Weapon
    {
        public MMObjectPooler ObjectPooler { get; set; }
        public int ProjectilesPerShot = 1;
        public Vector3 Spread = Vector3.zero;
        public bool RotateWeaponOnSpread = false;
        public bool RandomSpread = true;
        public Vector3 SpawnPosition { get; set; }
        protected Vector3 _randomSpreadDirection;
        public virtual GameObject SpawnProjectile(Vector3 spawnPosition, int projectileIndex, int totalProjectiles, bool triggerObjectActivation = true) { return null; }
        public virtual void DetermineSpawnPosition() { }
    }

    public class Projectile : MMPoolableObject
    {
        public float Speed = 200;
        public float Acceleration = 0;
        public Vector3 Direction = Vector3.left;
        public bool DirectionCanBeChangedBySpawner = true;
        public bool ProjectileIsFacingRight = true;
        public bool FaceDirection = true;
        protected GameObject _owner;
        protected Vector3 _movement;
        protected virtual void Awake() { }
        protected virtual void Initialization() { }
        public virtual void Movement() { }
        public virtual void SetDirection(Vector3 newDirection, Quaternion newRotation, bool spawnerIsFacingRight = true) { }
        public virtual void Flip() { }
        public virtual void SetWeapon(Weapon newWeapon) { }
        public virtual void SetOwner(GameObject newOwner) { }
    }

    public class PathedProjectile : MonoBehaviour
    {
        public virtual void Initialize(Vector3 destination, float speed) { }
    }

    public class CharacterHandleWeapon : CharacterAbility
    {
        public Weapon InitialWeapon;
        public Transform WeaponAttachment;
        public Weapon CurrentWeapon;

        public virtual void ShootStart() { }
        public virtual void ShootStop() { }
        public virtual void ChangeWeapon(Weapon newWeapon, string weaponID, bool combo = false) { }
    }
}
