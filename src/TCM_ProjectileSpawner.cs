using System;
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

namespace SyviNo
{
    /// <summary>
    /// Fires PathedProjectiles from SpawnPoint toward DestinationPoint on a timer, either singly or
    /// in bursts. It tracks live projectiles so MaxProjectileLimit can be enforced.
    /// </summary>
    public class TCM_ProjectileSpawner : MonoBehaviour
    {
        [Header("Settings")]
        public PathedProjectile ProjectilePrefab;
        public MMFeedbacks SpawnFxPrefab;
        public MMFeedbacks PreSpawnFXPrefab;
        public Transform SpawnPoint;
        public Transform DestinationPoint;
        /// <summary>
        /// The speed at which to emit the projectile
        /// </summary>
        public float ProjectileSpeed = 1f;
        /// <summary>
        /// The maximum projectile allowed at one time. -1 will allow for unlimited projectiles
        /// </summary>
        public int MaxProjectileLimit = -1;
        /// <summary>
        /// The delay between two single shots
        /// </summary>
        public float SpawnInterval = 2f;
        /// <summary>
        /// In burst mode, the amount of shots per burst
        /// </summary>
        public float SpawnBurst = 3f;
        /// <summary>
        /// In burst mode, the interval between two bursts
        /// </summary>
        public float SpawnBurstInterval = 5f;

        [Header("Animation")]
        /// <summary>
        /// A string (that must match animator parameter of type bool) to trigger when this object spawns a projectile
        /// </summary>
        public string spawnAnim;
        /// <summary>
        /// The delay between the animation start and the vfx spawn
        /// </summary>
        public float spawnDelay;

        /// <summary>
        /// Sets whether this projectile spawner should automatically spawn projectiles
        /// </summary>
        [Header("Auto Spawn")]
        public bool AutoSpawn;
        /// <summary>
        /// Delay to wait for before starting to spawn projectiles
        /// </summary>
        public float DelayStart;
        /// <summary>
        /// Whether the projectile spawner should spawn in bursts or at interval
        /// </summary>
        public bool SpawnInBurst;

        /// <summary>
        /// Internal timer used to delay projectile spawning
        /// </summary>
        protected float _nextSpawnTime;
        /// <summary>
        /// The animator of the spawner
        /// </summary>
        protected Animator _animator;
        /// <summary>
        /// The list of spawned projectiles
        /// </summary>
        protected List<PathedProjectile> _projectiles;
        /// <summary>
        /// Internal count of spawned burst projectile
        /// </summary>
        protected int _spawnBurstCount = 1;
        
        /// <summary>
        /// On Awake, we initialize our values
        /// </summary>
        protected virtual void Awake()
        {
            // we initialize our timers
            _nextSpawnTime = DelayStart;
            _animator = GetComponent<Animator>();
            _projectiles = new List<PathedProjectile>();
            // Counts the shots already fired in the current burst, starting at 1 for the first
            // shot.
            _spawnBurstCount = 1;

            if (SpawnFxPrefab != null)
            {
                SpawnFxPrefab?.Initialization(this.gameObject);
            }
            if (PreSpawnFXPrefab != null)
            {
                PreSpawnFXPrefab?.Initialization(this.gameObject);
            }
        }

        /// <summary>
        /// On Update, instantiates a projectile if needed
        /// </summary>
        protected virtual void Update()
        {
            if (!AutoSpawn)
            {
                return;
            }

            // we remove destroyed projectiles from the list
            if (_projectiles.Count > 0)
            {
                // Iterating backwards keeps RemoveAt from shifting entries not yet visited.
                // Unity's == null also matches projectiles that were destroyed elsewhere.
                for (int i = _projectiles.Count - 1; i >= 0; i--)
                {
                    if (_projectiles[i] == null)
                    {
                        _projectiles.RemoveAt(i);
                    }
                }
            }

            // A limit of 0 blocks all spawning. At the limit the timer is frozen rather than
            // counting down.
            if ((MaxProjectileLimit < 0) || (_projectiles.Count < MaxProjectileLimit))
            {
                // The timer only drops on frames that do not spawn. With SpawnBurst 3,
                // SpawnInterval 2 and SpawnBurstInterval 5, shots land near t=0, 2 and 4, and the
                // next burst starts near t=11.
                if (AutoSpawn && (_nextSpawnTime <= 0.0f))
                {
                    SpawnProjectile();
                    if (SpawnInBurst)
                    {
                        if (_spawnBurstCount >= SpawnBurst)
                        {
                            _spawnBurstCount = 1;
                            _nextSpawnTime = SpawnInterval + SpawnBurstInterval;
                        }
                        else
                        {
                            _spawnBurstCount++;
                            _nextSpawnTime = SpawnInterval;
                        }
                    }
                    else
                    {
                        _nextSpawnTime = SpawnInterval;
                    }
                }
                else
                {
                    _nextSpawnTime -= Time.deltaTime;
                }
            }
        }

        /// <summary>
        /// Programmatically enables auto spawn
        /// </summary>
        public virtual void ActivateSpawner()
        {
            if (AutoSpawn)
            {
                return;
            }
            // Firing starts on the next Update and skips DelayStart. The burst count is kept, so a
            // resumed burst continues from where it stopped.
            _nextSpawnTime = 0f;
            AutoSpawn = true;
        }

        /// <summary>
        /// Programmatically disables auto spawn
        /// </summary>
        public virtual void DeactivateSpawner()
        {
            if (!AutoSpawn)
            {
                return;
            }
            // Clearing the timer makes the spawner fire at once if AutoSpawn is later set
            // directly.
            _nextSpawnTime = 0f;
            AutoSpawn = false;
        }

        /// <summary>
        /// Spawns a new projectile
        /// </summary>
        public virtual void SpawnProjectile()
        {
            // Each call runs its own coroutine, so calls made within spawnDelay of each other
            // overlap. Deactivating this object during the delay stops the coroutine, so no
            // projectile spawns and the animator bool stays true.
            StartCoroutine(InstantiateProjectileRoutine());
        }

        /// <summary>
        /// Destroys all projectiles that were emitted by this spawner
        /// </summary>
        public virtual void DestroyAllProjectiles()
        {
            // We check our spawned projectile is present
            if (_projectiles != null && _projectiles.Count > 0)
            {
                // We go in reverse orders because we don't want to be impacted if any change happens in the collection
                for (int i = _projectiles.Count - 1; i >= 0; i--)
                {
                    if (_projectiles[i] != null)
                    {
                        // We handle the health to apply the default OnDeath behavior
                        Health healthComponent = _projectiles[i].GetComponent<Health>();
                        if (healthComponent)
                        {
                            healthComponent.Damage(999, this.gameObject, 0f, 0f);
                        }
                        else
                        {
                            Destroy(_projectiles[i].gameObject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Instantiates a projectile and initializes it
        /// </summary>
        /// <returns>The projectil instantiation.</returns>
        protected virtual IEnumerator InstantiateProjectileRoutine()
        {
            PlayAnimation(spawnAnim, true);
            PreSpawnFXPrefab?.PlayFeedbacks(this.transform.position, this.transform.localScale);
            
            yield return new WaitForSeconds(spawnDelay);
            PathedProjectile projectile = Instantiate(ProjectilePrefab, SpawnPoint.position, SpawnPoint.rotation);
            // Scale is multiplied per axis, so a SpawnPoint scaled (-1,1,1) mirrors a (2,1,1)
            // prefab into (-2,1,1). Only the SpawnPoint's local scale is used, not its parents'.
            projectile.transform.localScale = new Vector3(
                projectile.transform.localScale.x * SpawnPoint.transform.localScale.x,
                projectile.transform.localScale.y * SpawnPoint.transform.localScale.y,
                projectile.transform.localScale.z * SpawnPoint.transform.localScale.z
            );
            projectile.Initialize(DestinationPoint.position, ProjectileSpeed);

            // The projectile is listed only after spawnDelay, so projectiles still pending do not
            // count toward MaxProjectileLimit.
            _projectiles.Add(projectile);

            SpawnFxPrefab?.PlayFeedbacks(this.transform.position, this.transform.localScale);
            
            // Waiting one frame lets the animator see the bool as true before it is cleared.
            yield return null;
            PlayAnimation(spawnAnim, false);
        }

        /// <summary>
        /// Sets the given animator bool parameter
        /// </summary>
        public virtual void PlayAnimation(string name, bool play)
        {
            // An empty parameter name skips the animator entirely.
            if (_animator && name != "")
            {
                _animator.SetBool(name, play);
            }
        }

        /// <summary>
        /// Spawns a temporary vfx at the given transform
        /// </summary>
        /// <param name="vfxPrefab">The vfx to instantiate</param>
        /// <param name="spawnTransform">Where to instantiate it</param>
        /// <param name="lifespan">How long it stays before being destroyed</param>
        public virtual void PlayVfx(ParticleSystem vfxPrefab, Transform spawnTransform, float lifespan)
        {
            // The order here must match the casts in InstantiateVfxRoutine. The lifespan is boxed
            // as a float and must be unboxed as float.
            object[] parameters = { vfxPrefab, spawnTransform, lifespan };
            StartCoroutine(InstantiateVfxRoutine(parameters));
        }

        /// <summary>
        /// Instantiates the vfx.
        /// </summary>
        /// <returns>The vfx instantiation.</returns>
        /// <param name="Params">Parameters.</param>
        protected virtual IEnumerator InstantiateVfxRoutine(object[] Params)
        {
            ParticleSystem vfxPrefab = (ParticleSystem)Params[0];
            Transform spawnTransform = (Transform)Params[1];
            float lifespan = (float)Params[2];

            if (vfxPrefab)
            {
                ParticleSystem temporaryVfx = Instantiate(vfxPrefab, spawnTransform.position, spawnTransform.rotation);
                // If this object is deactivated before the lifespan ends, the coroutine stops and
                // the vfx is never destroyed.
                yield return new WaitForSeconds(lifespan);
                Destroy(temporaryVfx.gameObject);
            }
        }
    }
}
