/*
 * Tests for projectile weapons, pooled shots, special projectile kinds, the projectile spawner and
 * ice blocks. Shooter builds an enemy at the origin holding a gun whose pool holds the given shot.
 * Fire holds the trigger for three steps and returns the first Projectile it can find in the
 * scene. Track records a shot's position each step until it is deactivated or the frame limit is
 * reached. Positions are world units checked with tolerances, and a shot from an enemy at the
 * origin appears about 0.5 to the side it faces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using SyviNo;
using Thinksquirrel.CShake;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Jobs C1-C7: weapons, projectiles, the projectile spawner and the ice blocks.</summary>
    public class ProjectileTests : EngineTest
    {
        /// <summary>An enemy holding a projectile weapon whose pooler holds the given projectile.</summary>
        static TCM_EntityAI Shooter(Projectile shot, bool facingRight, Action<TCM_ProjectileWeapon> setup = null)
        {
            // The setup runs before the enemy is built, so the weapon given as InitialWeapon
            // already carries the test's settings.
            TCM_ProjectileWeapon weapon = Scene.Gun(shot);
            setup?.Invoke(weapon);
            TCM_EntityAI enemy = Scene.Enemy<TCM_EntityAI>(Vector2.zero, ai =>
            {
                ai.GetComponent<Character>().InitialFacingDirection = facingRight ? Character.FacingDirections.Right : Character.FacingDirections.Left;
                ai.gameObject.AddComponent<CharacterHandleWeapon>().InitialWeapon = weapon;
            });
            // Two steps let the character equip the weapon before any test fires.
            EngineLoop.Step(2);
            return enemy;
        }

        /// <summary>One pull of the trigger: the shot that leaves the weapon.</summary>
        static Projectile Fire(TCM_EntityAI shooter)
        {
            shooter.StartShoot();
            EngineLoop.Step(3);
            shooter.StopShoot();
            // Takes whichever projectile is found, so each test keeps only one shot in the scene
            // when it fires.
            return UnityEngine.Object.FindObjectOfType<Projectile>();
        }

        static List<Vector3> Track(Component shot, int frames)
        {
            var path = new List<Vector3>();
            // Stops as soon as the shot is deactivated, so the last entry is its last active
            // position. A shot already inactive gives an empty path.
            for (int i = 0; i < frames && shot.gameObject.activeSelf; i++)
            {
                path.Add(shot.transform.position);
                EngineLoop.Step();
            }
            return path;
        }

        [Fact]
        public void EnemyShotFliesTheWayItFacesShakesTheCameraAndHurtsThePlayer()
        {
            Scene.Floor();
            // The player stands 6 to the left of an enemy facing left. The shot is expected near
            // (-0.5, 0.5) at once, past x -2 after 0.2 s, and to have cost the player one health
            // point 0.5 s later.
            Character player = Scene.Player(new Vector2(-6f, 0f));
            // A tagged main camera carrying a CameraShake, whose Shakes list must hold a shake
            // after firing.
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            CameraShake shake = camera.AddComponent<CameraShake>();
            TCM_EntityAI enemy = Shooter(Scene.Shot<TCM_Projectile>(), false, weapon =>
            {
                weapon.ApplyCameraShakeOnShoot = true;
                weapon.CameraShakeOnShoot = ScriptableObject.CreateInstance<TCM_CameraShakeObj>();
            });
            int health = player.GetComponent<Health>().CurrentHealth;

            Projectile shot = Fire(enemy);

            Assert.Equal(-0.5f, shot.transform.position.x, 0.2f);
            Assert.Equal(0.5f, shot.transform.position.y, 0.01f);
            Assert.NotEmpty(shake.Shakes);
            EngineLoop.Run(0.2f);
            Assert.True(shot.transform.position.x < -2f);
            EngineLoop.Run(0.5f);
            Assert.Equal(health - 1, player.GetComponent<Health>().CurrentHealth);
        }

        [Fact]
        public void ShotGoesBackToThePoolWhenItsOwnerIsDeactivatedOrInactive()
        {
            Scene.Floor();
            // The player is placed far to the left, out of the path of these few steps of flight.
            Scene.Player(new Vector2(-20f, 0f));
            TCM_EntityAI enemy = Shooter(Scene.Shot<TCM_Projectile>(20f), false);

            Projectile shot = Fire(enemy);
            EngineLoop.Step();
            Assert.True(shot.gameObject.activeSelf);
            // Both Deactivate and plain SetActive(false) on the owner must take its live shot back
            // within one step.
            enemy.Deactivate();
            EngineLoop.Step();
            Assert.False(shot.gameObject.activeSelf);

            enemy.Activate();
            shot = Fire(enemy);
            Assert.True(shot.gameObject.activeSelf);
            enemy.gameObject.SetActive(false);
            EngineLoop.Step();
            Assert.False(shot.gameObject.activeSelf);
        }

        [Fact]
        public void PoolHandsTheReturnedShotOutAgainFromTheStart()
        {
            Scene.Floor();
            Scene.Player(new Vector2(-20f, 0f));
            // Speed 60, acceleration 300 and a 0.3 s life: the first shot is gone by 0.4 s. The
            // reused shot must be the same object, back at x about 0.5 with speed about 60, not
            // the speed it had reached.
            var prefab = Scene.Shot<TCM_Projectile>(60f);
            prefab.Acceleration = 300f;
            prefab.LifeTime = 0.3f;
            TCM_EntityAI enemy = Shooter(prefab, true);

            Projectile first = Fire(enemy);
            EngineLoop.Run(0.4f);
            Assert.False(first.gameObject.activeSelf);
            EngineLoop.Run(0.3f);
            Projectile second = Fire(enemy);

            Assert.Same(first, second);
            Assert.True(second.gameObject.activeSelf);
            Assert.Equal(0.5f, second.transform.position.x, 0.2f);
            Assert.Equal(60f, second.Speed, 10f);
        }

        [Fact]
        public void ReflectShotFliesAwayFromThePlayerInEachLife()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(-5f, 0f));
            var prefab = Scene.Shot<TCM_ProjectileReflectPlayer>(20f);
            prefab.LifeTime = 0.3f;
            // The enemy faces left toward the player at -5, yet the shot must drift right, away
            // from the player. After the player moves to +5 and the enemy faces right, it must
            // drift left.
            TCM_EntityAI enemy = Shooter(prefab, false);

            List<Vector3> path = Track(Fire(enemy), 30);
            Assert.True(path.Last().x > path.First().x + 0.2f);

            player.transform.position = new Vector3(5f, 0.5f);
            enemy.GetComponent<Character>().Face(Character.FacingDirections.Right);
            EngineLoop.Step();
            path = Track(Fire(enemy), 30);
            Assert.True(path.Last().x < path.First().x - 0.2f);
        }

        [Fact]
        public void BoomerangFliesOutSpinsAndComesBackToItsOwner()
        {
            Scene.Floor();
            Scene.Player(new Vector2(-20f, 0f));
            var boomerang = Scene.Shot<TCM_Boomerang>();
            boomerang.TravelDistance = 4f;
            // Equal minimum and maximum speeds with a linear curve give a steady 100 units per
            // second, so only the 4-unit travel distance limits the outward flight.
            boomerang.MinSpeed = boomerang.MaxSpeed = 100f;
            boomerang.SpinDuration = 0.2f;
            boomerang.SpeedCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            boomerang.WallLayers = Scene.Platforms;
            boomerang.WallCheckDistance = 1f;
            TCM_EntityAI enemy = Shooter(boomerang, true);

            Projectile shot = Fire(enemy);
            List<Vector3> path = Track(shot, 180);

            // Trace: spawn at about x 0.5 plus 4 units of travel gives the expected farthest x,
            // 4.5. The throw then ends inactive within 2.2 units of the enemy.
            Assert.Equal(4.5f, path.Max(p => p.x), 0.1f);
            Assert.False(shot.gameObject.activeSelf);
            Assert.True(Vector2.Distance(path.Last(), enemy.transform.position) < 2.2f);

            // aimed up at 45 degrees, facing its aim or not, it flies along the aim and turns below a ceiling
            Scene.Block(new Vector2(0f, 3.5f), new Vector2(20f, 1f), "Ceiling");
            enemy.GetComponent<CharacterHandleWeapon>().CurrentWeapon.transform.rotation = Quaternion.Euler(0f, 0f, 45f);
            foreach (bool faceDirection in new[] { false, true })
            {
                // shot is the boomerang from the first throw; FaceDirection is set on it before
                // each throw.
                shot.FaceDirection = faceDirection;
                path = Track(Fire(enemy), 180);
                Vector3 top = path.OrderBy(p => p.y).Last();
                Assert.InRange(top.y, 1.5f, 2.5f);
                Assert.True(top.x > 1f);
                Assert.False(shot.gameObject.activeSelf);
            }
        }

        [Fact]
        public void DelayedShotLeavesTheWeaponWhereItIsAndRecoilEndsWhenTheWeaponIsPutAway()
        {
            Scene.Floor();
            Scene.Player(new Vector2(-20f, 0f));
            // Speed 1 keeps the shot close to where it appears, and the 0.2 s spawn delay is the
            // wind-up the enemy is moved during.
            TCM_EntityAI enemy = Shooter(Scene.Shot<TCM_Projectile>(1f), true, weapon =>
            {
                weapon.SpawnDelay = 0.2f;
                weapon.RecoilOnShoot = true;
                weapon.MaxRecoilDistance = 1f;
            });
            var controller = enemy.GetComponent<CorgiController>();
            float slopeAngle = controller.Parameters.MaximumSlopeAngle;

            enemy.StartShoot();
            EngineLoop.Step(3);
            enemy.transform.position += new Vector3(3f, 0f);    // carried on during the wind-up
            EngineLoop.Run(0.25f);
            // The shot appears after the 3-unit move, at 3 + 0.5. This shows the position used is
            // the one at release, not at the trigger press.
            Assert.Equal(3.5f, UnityEngine.Object.FindObjectOfType<Projectile>().transform.position.x, 0.2f);

            // put away in the middle of the recoil: the character falls and takes slopes again
            enemy.GetComponent<CharacterHandleWeapon>().ChangeWeapon(null, null);
            // Lifted 2 units just after the weapon is put away, the enemy must fall back to y 0.5
            // within 1 s and get its original maximum slope angle back.
            enemy.transform.position += new Vector3(0f, 2f);
            EngineLoop.Run(1f);
            Assert.Equal(0.5f, enemy.transform.position.y, 0.05f);
            Assert.Equal(slopeAngle, controller.Parameters.MaximumSlopeAngle);
        }

        [Fact]
        public void PhysicsOverrideLastsItsFullTimeAfterTheLatestShot()
        {
            Scene.Floor();
            Scene.Player(new Vector2(-20f, 0f));
            TCM_EntityAI enemy = Shooter(Scene.Shot<TCM_Projectile>(), true, weapon =>
            {
                weapon.ShouldOverrideParameters = true;
                weapon.OverrideParameters = new CorgiControllerParameters { Gravity = -5f };
                // The override sets gravity to -5 and the shots are 0.2 s apart. The second Fire
                // comes 0.3 s after the first.
                weapon.TimeBetweenUses = 0.2f;
            });
            var controller = enemy.GetComponent<CorgiController>();

            Fire(enemy);
            EngineLoop.Run(0.3f);
            Fire(enemy);
            EngineLoop.Run(0.3f);
            // 0.3 s after the latest shot the override is still on, and 0.6 s after it the default
            // gravity is back. So the time is counted from the latest shot, not the first.
            Assert.Equal(-5f, controller.Parameters.Gravity);
            EngineLoop.Run(0.3f);
            Assert.Equal(controller.DefaultParameters.Gravity, controller.Parameters.Gravity);
        }

        [Fact]
        public void BubbleBobsUpAndDownAndSpeedsUp()
        {
            Scene.Floor();
            Scene.Player(new Vector2(-20f, 0f));
            var bubble = Scene.Shot<TCM_BubbleProjectile>(30f);
            bubble.Acceleration = 60f;
            bubble.YAmplitude = 5f;
            bubble.YSpeed = 10f;
            TCM_EntityAI enemy = Shooter(bubble, true);

            // Each step's change in position: x must rise every step, with the last step more than
            // twice the first, while y moves both up and down.
            List<Vector3> path = Track(Fire(enemy), 60);
            List<Vector3> steps = path.Zip(path.Skip(1), (a, b) => b - a).ToList();

            Assert.All(steps, s => Assert.True(s.x > 0f));
            Assert.True(steps.Last().x > steps.First().x * 2f);
            Assert.Contains(steps, s => s.y > 0.01f);
            Assert.Contains(steps, s => s.y < -0.01f);
        }

        [Fact]
        public void SpawnerKeepsToItsMaximumAndDestroysAllOnDemand()
        {
            PathedProjectile paper = Scene.Prefab("Paper").AddComponent<PathedProjectile>();
            var go = new GameObject("Spawner");
            // The spawner is inactive while it is wired, so it first runs with its prefab, points
            // and limits set.
            go.SetActive(false);
            var spawner = go.AddComponent<TCM_ProjectileSpawner>();
            spawner.ProjectilePrefab = paper;
            spawner.SpawnPoint = Scene.Child(spawner, "Spawn", new Vector2(0f, 2f)).transform;
            spawner.DestinationPoint = Scene.Child(spawner, "Destination", new Vector2(10f, 2f)).transform;
            spawner.SpawnInterval = 0.25f;
            spawner.MaxProjectileLimit = 3;
            spawner.AutoSpawn = true;
            go.SetActive(true);

            // 2 s at one spawn per 0.25 s would allow eight shots, but only three may exist. All
            // fly along y 2, and at least one has passed x 1.5.
            EngineLoop.Run(2f);
            PathedProjectile[] flying = UnityEngine.Object.FindObjectsOfType<PathedProjectile>();
            Assert.Equal(3, flying.Length);
            Assert.All(flying, p => Assert.Equal(2f, p.transform.position.y, 0.01f));
            Assert.True(flying.Max(p => p.transform.position.x) > 1.5f);

            spawner.DeactivateSpawner();
            spawner.DestroyAllProjectiles();
            EngineLoop.Step();
            // Destroyed Unity objects compare equal to null, so this checks that every shot was
            // destroyed.
            Assert.All(flying, p => Assert.True(p.gameObject == null));
        }

        /// <summary>An ice block on the moving platforms layer: its bottom part hurts the player while it falls.</summary>
        static TCM_IceBlock IceBlock(GameObject go, Vector2 position)
        {
            go.layer = IceLayer;
            go.transform.position = position;
            var block = go.AddComponent<TCM_IceBlock>();
            block.GroundedLayerMask = Scene.Platforms;
            block.GroundedRaycastLength = 0.1f;
            GameObject bottom = Scene.Child(block, "Bottom");
            bottom.AddComponent<SpriteRenderer>();
            bottom.AddComponent<BoxCollider2D>().isTrigger = true;
            bottom.AddComponent<DamageOnTouch>().TargetLayerMask = Scene.PlayerMask;
            return block;
        }

        /// <summary>
        /// The walker uses this as its moving-platform layer: 1 &lt;&lt; 10 = 1024.
        /// </summary>
        const int IceLayer = 10;

        [Fact]
        public void IceBlockLandsAndHoldsACharacterAndTheSpawnerCountsPlacedBlocks()
        {
            Scene.Floor();
            var placedObject = new GameObject("Placed Ice Block");
            placedObject.SetActive(false);
            TCM_IceBlock placed = IceBlock(placedObject, new Vector2(-4f, 0.5f));
            placedObject.SetActive(true);
            var go = new GameObject("Ice Spawner");
            go.SetActive(false);
            var spawner = go.AddComponent<TCM_IceBlockSpawner>();
            spawner.ProjectilePrefab = IceBlock(Scene.Prefab("Ice Block"), Vector2.zero).GetComponent<PathedProjectile>();
            // The block placed in the scene is given as an initial block. With a limit of 2, only
            // one more block must spawn in 3 s, even at one every 0.1 s.
            spawner.InitialIceBlocks = new[] { placed.GetComponent<PathedProjectile>() };
            spawner.SpawnPoint = Scene.Child(spawner, "Spawn", new Vector2(2f, 6f)).transform;
            spawner.DestinationPoint = Scene.Child(spawner, "Destination", new Vector2(2f, -10f)).transform;
            spawner.ProjectileSpeed = 6f;
            spawner.SpawnInterval = 0.1f;
            spawner.MaxProjectileLimit = 2;
            spawner.AutoSpawn = true;
            go.SetActive(true);

            EngineLoop.Run(3f);
            TCM_IceBlock[] blocks = UnityEngine.Object.FindObjectsOfType<TCM_IceBlock>();
            Assert.Equal(2, blocks.Length);
            TCM_IceBlock fallen = blocks.Single(b => b != placed);
            // The spawned block falls from y 6 and must stop near y 0.5 on the floor, with its
            // path movement and its bottom's damage turned off.
            Assert.Equal(0.5f, fallen.transform.position.y, 0.12f);
            Assert.False(fallen.GetComponent<PathedProjectile>().enabled);
            Assert.False(fallen.GetComponentInChildren<DamageOnTouch>().enabled);

            // Dropped at (2, 3) above the fallen block, with the ice layer as its moving-platform
            // mask. The walker must come to rest 1 unit above the block's centre.
            GameObject walker = Scene.Character("Walker", new Vector2(2f, 3f), Scene.EnemyLayer, Character.CharacterTypes.AI,
                c => c.GetComponent<CorgiController>().MovingPlatformMask = 1 << IceLayer);
            EngineLoop.Run(1f);
            Assert.Equal(fallen.transform.position.y + 1f, walker.transform.position.y, 0.02f);
        }
    }
}
