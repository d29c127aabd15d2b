/*
 * Extends the engine's projectile weapon with an energy cost per shot, a delay before projectiles
 * appear, camera shake, a backward recoil of the owner and a timed swap of the owner's controller
 * parameters. A shot request either spends energy and enters the use state directly or falls back
 * to the base request. Entering the use state applies the parameter override and starts a
 * coroutine that restores it, while WeaponUse starts the delayed shooting and recoil coroutines.
 * These coroutines share flags with OnDisable, which undoes their changes to slope angle, gravity
 * and parameters if the object is disabled mid-effect.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

namespace SyviNo
{
    public class TCM_ProjectileWeapon : ProjectileWeapon
    {
        /// <summary>
        /// When true, ShootRequest spends EnergyConsumption from the owner's energy component
        /// instead of calling the base request; if no energy component was found, requests do
        /// nothing.
        /// </summary>
        [Header("Energy")]
        public bool EnergyBased;
        public int EnergyConsumption = 20;

        [Header("Shoot")]
        public float SpawnDelay;
        public bool ApplyCameraShakeOnShoot;
        public TCM_CameraShakeObj CameraShakeOnShoot;
        public bool RecoilOnShoot;
        public float RecoilForce = 2f;            // Determines how forceful the dash is
        public float MaxRecoilDistance = .05f;    // How  far backwards we fly before the move is cut short
        public float MaxRecoilDuration = .5f;     // long a dash lasts, used to cap out a longer duration in case of an error.
        
        [Header("Physics Override")]
        public bool ShouldOverrideParameters;
        public CorgiControllerParameters OverrideParameters;
        public bool ResetForcesOnOverride;
        public float OverrideDuration = .5f;

        [Header("Spread")]
        public bool RotateFollowingSpread;
        
        /// <summary>
        /// The controller override that was in effect before this weapon applied its own, restored
        /// by ResetParamaters or OnDisable.
        /// </summary>
        protected CorgiControllerParameters _storedParameters;
        /// <summary>
        /// True while this weapon's override is applied and not yet restored, so the restore only
        /// runs when there is something to undo.
        /// </summary>
        protected bool _resetParameters;
        /// <summary>
        /// The pending restore coroutine; null when no restore is waiting, which CaseWeaponUse uses
        /// to decide whether to capture _storedParameters.
        /// </summary>
        protected Coroutine _parametersCoroutine;
        /// <summary>
        /// True from the moment RecoilBackward zeroes the slope angle until it restores it, so
        /// OnDisable knows the controller needs repairing.
        /// </summary>
        protected bool _recoiling;
        protected float _slopeAngleSave;
        protected CharacterJump _characterJump;
        protected TCM_Energy _energy;

        /// <summary>
        /// Looks up the jump ability and energy component on the owner after the base setup; either
        /// may stay null, and each use checks for that.
        /// </summary>
        public override void Initialization()
        {
            base.Initialization();
            _characterJump = Owner.GetComponent<CharacterJump>();
            _energy = Owner.GetComponent<TCM_Energy>();
        }
        
        protected override void Update()
        {
            base.Update();
        }
        
        /// <summary>
        /// If the object is deactivated, Unity stops its coroutines, so the tail of RecoilBackward
        /// and ResetParamaters would never run; this repeats their cleanup so the controller is not
        /// left without gravity, with a zero slope angle, or stuck on the weapon's override.
        /// </summary>
        protected virtual void OnDisable()
        {
            if (_recoiling)
            {
                _controller.Parameters.MaximumSlopeAngle = _slopeAngleSave;
                _controller.GravityActive(true);
                _recoiling = false;
            }
            if (_parametersCoroutine != null)
            {
                StopCoroutine(_parametersCoroutine);
                // Only puts the stored parameters back if the override is still marked active,
                // resetting the jump ability as ResetParamaters does.
                if (_resetParameters)
                {
                    _controller.SetOverrideParameters(_storedParameters);
                    if (_characterJump)
                    {
                        _characterJump.ResetAbility();    
                    }
                }
                _resetParameters = false;
                _parametersCoroutine = null;
            }
        }
        
        /// <summary>
        /// With a sprite renderer the flip toggles flipX and leaves scale alone. Otherwise the
        /// scale keeps its magnitudes and takes its signs from FlipValue when Flipped, or all
        /// positive when not, so repeated calls give the same result. Example: scale (-2, 3, 1)
        /// with FlipValue (-1, 1, 1) becomes (-2, 3, 1) when Flipped and (2, 3, 1) when not.
        /// </summary>
        public override void FlipWeaponModel()
        {
            if (_spriteRenderer != null)
            {
                _spriteRenderer.flipX = !_spriteRenderer.flipX;
                return;
            }

            var newFlipValue = Flipped ? FlipValue : Vector3.one;
            transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x) * newFlipValue.x, Mathf.Abs(transform.localScale.y) * newFlipValue.y, Mathf.Abs(transform.localScale.z) * newFlipValue.z);
        }

        /// <summary>
        /// What happens when the weapon gets turned on (mostly starts the ramp up sounds)
        /// </summary>
        protected override void TurnWeaponOn()
        {
            TriggerWeaponStartFeedback();
            WeaponState.ChangeState(Weapon.WeaponStates.WeaponStart);

            // The previous multiplier is saved in _movementMultiplierStorage before
            // MovementMultiplier replaces it; without the save the original speed would be lost.
            if ((_characterHorizontalMovement != null) && (ModifyMovementWhileAttacking))
            {
                _movementMultiplierStorage = _characterHorizontalMovement.MovementSpeedMultiplier;
                _characterHorizontalMovement.MovementSpeedMultiplier = MovementMultiplier;
            }

            if (_comboWeapon != null) { _comboWeapon.WeaponStarted(this); }
        }
        
        /// <summary>
        /// Called when the weapon is used 
        /// </summary>
        protected override void WeaponUse()
        {
            TriggerWeaponUsedFeedback();
            DetermineSpawnPosition();

            // Shooting and recoil run as separate coroutines that each wait SpawnDelay first, so
            // the push back starts together with the projectiles.
            StartCoroutine(ShootProjectiles());

            if (RecoilOnShoot)
            {
                StartCoroutine(RecoilBackward());
            }
        }

        /// <summary>
        /// Waits SpawnDelay, optionally shakes all cameras using the weapon's and main camera's
        /// positions, then spawns ProjectilesPerShot projectiles, passing each its index so spread
        /// can fan them out.
        /// </summary>
        IEnumerator ShootProjectiles()
        {
            yield return new WaitForSeconds(SpawnDelay);
            // The spawn position is computed again after the wait because the weapon may have
            // moved during SpawnDelay.
            DetermineSpawnPosition();

            if (ApplyCameraShakeOnShoot && CameraShakeOnShoot)
            {
                Thinksquirrel.CShake.CameraShake.ShakeAll(CameraShakeOnShoot.GetCameraShakeInfoWithFalloff2D(transform.position, Camera.main.transform.position));
            }

            // The index and total let non-random spread place the projectiles evenly across the
            // spread range.
            for (int i = 0; i < ProjectilesPerShot; i++)
            {
                SpawnProjectile(SpawnPosition, i, ProjectilesPerShot, true);
            }
        }

        /// <summary>
        /// Gets a new object from the pool and assigns it as a projectile.
        /// The tutorial section about projectile weapons has more detail on this.
        /// </summary>
        /// <returns>The projectile.</returns>
        /// <param name="spawnPosition">Spawn position.</param>
        /// <param name="projectileIndex">The index of the projectile while in a multi-shots loop</param>
        /// <param name="totalProjectiles">The total number of projectiles that will get fired in that shot</param>
        /// <param name="triggerObjectActivation">If set to true, this object's OnSpawnComplete method will be triggered.</param>
        public override GameObject SpawnProjectile(Vector3 spawnPosition, int projectileIndex, int totalProjectiles, bool triggerObjectActivation = true)
        {
            /// we get the next object in the pool and make sure it's not null
            GameObject nextGameObject = ObjectPooler.GetPooledGameObject();

            // mandatory checks
            if (nextGameObject == null)
            {
                // An empty pool yields null and the projectile is skipped without error, so a shot
                // can produce fewer projectiles than ProjectilesPerShot.
                return null;
            }
            if (nextGameObject.GetComponent<MMPoolableObject>() == null)
            {
                // Objects in the pool must carry MMPoolableObject; one without it is treated as a
                // setup error and throws.
                throw new System.Exception(gameObject.name + " is trying to spawn objects that don't have a PoolableObject component.");
            }
            // we position the object
            nextGameObject.transform.position = spawnPosition;
            // we set its direction
            Projectile projectile = nextGameObject.GetComponent<Projectile>();
            // Weapon and owner are assigned before the object is activated, so they are already
            // set when it becomes active.
            if (projectile != null)
            {
                projectile.SetWeapon(this);
                if (Owner != null)
                {
                    projectile.SetOwner(Owner.gameObject);
                }
            }
            // we activate the object
            nextGameObject.gameObject.SetActive(true);
            if (projectile != null)
            {
                // Random spread picks each axis angle uniformly between -Spread and +Spread,
                // independently for each projectile.
                if (RandomSpread)
                {
                    _randomSpreadDirection.x = UnityEngine.Random.Range(-Spread.x, Spread.x);
                    _randomSpreadDirection.y = UnityEngine.Random.Range(-Spread.y, Spread.y);
                    _randomSpreadDirection.z = UnityEngine.Random.Range(-Spread.z, Spread.z);
                }
                else
                {
                    if (totalProjectiles > 1)
                    {        
                        // Maps the index linearly onto -Spread to +Spread. Example: 3 projectiles
                        // with Spread.z 10 get z angles -10, 0 and 10; a single projectile gets no
                        // spread, which also avoids remapping over a zero-width range.
                        _randomSpreadDirection.x = MMMaths.Remap(projectileIndex, 0f, totalProjectiles - 1, -Spread.x, Spread.x);
                        _randomSpreadDirection.y = MMMaths.Remap(projectileIndex, 0f, totalProjectiles - 1, -Spread.y, Spread.y);
                        _randomSpreadDirection.z = MMMaths.Remap(projectileIndex, 0f, totalProjectiles - 1, -Spread.z, Spread.z);
                    }
                    else
                    {
                        _randomSpreadDirection = Vector3.zero;
                    }
                }

                Quaternion spread = Quaternion.Euler(_randomSpreadDirection);
                Quaternion finalRotation = RotateFollowingSpread ? spread * transform.rotation : transform.rotation;
                
                // Direction is the weapon's right axis rotated by the spread and negated when
                // Flipped, so projectiles travel the way the weapon faces.
                projectile.SetDirection(spread * transform.right * (Flipped ? -1 : 1), 
                                        finalRotation, 
                                        Owner.IsFacingRight);

                if (RotateWeaponOnSpread)
                {
                    // The weapon itself is turned by the spread, multiplied onto its current
                    // rotation.
                    transform.rotation = transform.rotation * spread;
                }
            }
            // OnSpawnComplete is triggered only after position, owner, activation and direction
            // are all set.
            if (triggerObjectActivation)
            {
                if (nextGameObject.GetComponent<MMPoolableObject>() != null)
                {
                    nextGameObject.GetComponent<MMPoolableObject>().TriggerOnSpawnComplete();
                }
            }
            return nextGameObject;
        }

        /// <summary>
        /// Recoil the player backwards
        /// </summary>
        protected virtual IEnumerator RecoilBackward()
        {
            // Waits the same SpawnDelay as ShootProjectiles so recoil begins as the projectiles
            // appear.
            yield return new WaitForSeconds(SpawnDelay);
            
            var startTime = Time.time;
            var currentTime = startTime;

            var initialPosition = transform.position;
            var shouldKeepDashing = true;

            // Recoil pushes opposite to facing: facing right gives -1, so the horizontal force is
            // -RecoilForce.
            float recoilDirection = Owner.IsFacingRight ? -1 : 1;

            float computedDashForce = RecoilForce * recoilDirection;

            float distanceTraveled = 0;
            // Recoil ends at whichever comes first, MaxRecoilDistance travelled or this duration.
            // Example: TimeBetweenUses 0.4 and SpawnDelay 0.1 give min(0.3, 0.5) = 0.3 seconds.
            var attackDuration = Mathf.Min(TimeBetweenUses - SpawnDelay, MaxRecoilDuration);

            _slopeAngleSave = _controller.Parameters.MaximumSlopeAngle;
            // The slope angle is saved before being zeroed so both the end of this loop and
            // OnDisable can restore it.
            _controller.Parameters.MaximumSlopeAngle = 0;
            _recoiling = true;

            while (distanceTraveled < MaxRecoilDistance && currentTime - startTime < attackDuration)
            {
                currentTime = Time.time;

                if (shouldKeepDashing)
                {
                    distanceTraveled = Vector3.Distance(initialPosition, transform.position);
                    
                    // A wall behind the character (left when facing right, right when facing left)
                    // or reaching the distance limit stops the push; after a wall stop the loop
                    // keeps yielding without force until the time limit ends it, and gravity stays
                    // off until then.
                    if ((_controller.State.IsCollidingLeft && Owner.IsFacingRight) ||
                        (_controller.State.IsCollidingRight && !Owner.IsFacingRight) ||
                        distanceTraveled >= MaxRecoilDistance)
                    {
                        shouldKeepDashing = false;
                        _controller.SetForce(Vector2.zero);
                    }
                    else
                    {
                        // Each frame gravity is disabled and vertical force zeroed so the recoil
                        // is a flat horizontal push.
                        _controller.GravityActive(false);
                        _controller.SetVerticalForce(0f);
                        _controller.SetHorizontalForce(computedDashForce);   
                    }
                }
                
                yield return null;
            }
            // The saved angle is written to both default and current parameters before gravity is
            // turned back on.
            _controller.DefaultParameters.MaximumSlopeAngle = _slopeAngleSave;
            _controller.Parameters.MaximumSlopeAngle = _slopeAngleSave;
            _controller.GravityActive(true);
            _recoiling = false;
        }
        
        /// <summary>
        /// Gets called when the WeaponIdle state is entered
        /// </summary>
        protected override void CaseWeaponIdle()
        {
            base.CaseWeaponIdle();
            
            // Lifts the movement ban that CaseWeaponUse sets when PreventAllMovementWhileInUse is
            // on.
            if (PreventAllMovementWhileInUse && (_characterHorizontalMovement != null))
            {
                _characterHorizontalMovement.MovementForbidden = false;
            }
        }

        /// <summary>
        /// Gets called when the WeaponUse state is entered
        /// </summary>
        protected override void CaseWeaponUse()
        {
            base.CaseWeaponUse();
            
            if (ShouldOverrideParameters)
            {
                if (OverrideParameters != _controller.GetOverrideParameters())
                {
                    // The previous override is captured only when no restore is pending; during a
                    // pending restore _storedParameters already holds the pre-weapon value, so
                    // rapid shots don't save the weapon's own override as the one to restore.
                    if (_parametersCoroutine == null)
                    {
                        _storedParameters = _controller.GetOverrideParameters();
                    }
                }

                _controller.SetOverrideParameters(OverrideParameters);
                if (ResetForcesOnOverride)
                {
                    _controller.SetForce(Vector2.zero);   
                }
                _resetParameters = true;
                if (_parametersCoroutine != null)
                {
                    StopCoroutine(_parametersCoroutine);
                }
                // Restarting the coroutine makes the override last OverrideDuration from the
                // latest shot rather than the first.
                _parametersCoroutine = StartCoroutine(ResetParamaters());
            }
            
            // Zeroes force and horizontal input and forbids movement until CaseWeaponIdle lifts
            // the ban.
            if (PreventAllMovementWhileInUse && (_characterHorizontalMovement != null) && (_controller != null))
            {
                _controller.SetForce(Vector2.zero);
                _characterHorizontalMovement.SetHorizontalMove(0f);
                _characterHorizontalMovement.MovementForbidden = true;
            }
        }

        /// <summary>
        /// After OverrideDuration, restores the stored parameters and resets the jump ability if
        /// the override is still marked active, then clears both flags so the next shot captures
        /// fresh stored parameters.
        /// </summary>
        public System.Collections.IEnumerator ResetParamaters()
        {
            yield return new WaitForSeconds(OverrideDuration);
            if (_resetParameters)
            {
                _controller.SetOverrideParameters(_storedParameters);
                if (_characterJump)
                {
                    _characterJump.ResetAbility();    
                }
            }
            _resetParameters = false;
            _parametersCoroutine = null;
        }

        protected override void ShootRequest()
        {
            // Energy shots check and spend energy here and go straight to the use state, skipping
            // the base request; with too little energy EnergyWarning is called with the cost and
            // no shot happens. Example: CurrentEnergy 30 and cost 20 leaves 10 and fires; a second
            // request then only warns.
            if (EnergyBased)
            {
                if (_energy != null)
                {
                    if (_energy.CurrentEnergy >= EnergyConsumption)
                    {
                        _energy.CurrentEnergy -= EnergyConsumption;
                        WeaponState.ChangeState(Weapon.WeaponStates.WeaponUse);
                    }
                    else
                    {
                        _energy.EnergyWarning(EnergyConsumption);
                    }
                }
            }
            else
            {
                base.ShootRequest();
            }
        } 
    }
}
