/*
 * Tests a further batch of enemy AIs by stepping EngineLoop and checking positions, animator
 * flags, health, pooled objects, emitters and FMOD events. Foe wraps Scene.Enemy so that every AI
 * gets the player as target and a wake radius before its own setup runs, and Pool fills an object
 * pooler that the AIs draw from. Active finds live objects by name prefix and is how the tests
 * count blocks, shots, wolves, arms and spawned effects. The Francis tests register an
 * FmodAudioEvent listener that collects event names and unregister it at the end.
 */
using System;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using SyviNo;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Enemies, fifth batch (K5): 037 vampire and its sword, 038 block spawner, 039 teleporting shooter,
    /// 041 boss William and his rocket arms, 047 boss Francis, 048 corporate machine, 050 Jim's brother.</summary>
    public class Enemies16Tests : EngineTest
    {
        /// <summary>An enemy of this batch that wakes when the player is within the radius.</summary>
        static T Foe<T>(Vector2 at, float radius, Action<T> setup) where T : TCM_EntityAI
        {
            // TargetLayer and DetectRadius are set by name through Scene.Set, so the helper works
            // for any TCM_EntityAI; setup runs last and can override them.
            return Scene.Enemy<T>(at, ai =>
            {
                Scene.Set(ai, "TargetLayer", Scene.PlayerMask);
                Scene.Set(ai, "DetectRadius", radius);
                setup(ai);
            });
        }

        static Health HealthOf(Component c) { return c.GetComponent<Health>(); }

        /// <summary>The active objects whose name starts so (pooled clones are named after their prefab).</summary>
        static GameObject[] Active(string name)
        {
            // FindObjectsOfType skips inactive objects, so pooled objects waiting in their pool
            // are not counted. Prefixes must be chosen with care: "Arm-" matches the pooled arm
            // clones but not "Arm Smoke" objects.
            return UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.name.StartsWith(name)).ToArray();
        }

        /// <summary>A pool of clones of the prefab, or of an empty prefab of that name.</summary>
        static MMSimpleObjectPooler Pool(string name, GameObject prefab = null)
        {
            // Two objects are made up front by FillObjectPool, one for each block, wolf or arm the
            // tests expect at once.
            var pool = new GameObject("Pool of " + name).AddComponent<MMSimpleObjectPooler>();
            pool.GameObjectToPool = prefab ?? Scene.Prefab(name);
            pool.PoolSize = 2;
            pool.FillObjectPool();
            return pool;
        }

        /// <summary>Plays frames until the condition holds, for at most the given seconds; says whether it held.</summary>

        static AnimationCurve Flat(float value) { return AnimationCurve.Linear(0f, value, 1f, value); }


        [Fact]
        public void JimsBrotherWakesRunsToThePlayerAndHitsHim()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(8f, 0f));
            var brother = Foe<TCM_050JimsBrotherAI>(Vector2.zero, 6f, ai =>
            {
                ai.IdleDuration = 0.2f;
                ai.MeleeRadius = 1.5f;
                ai.soundObjects = Scene.Emitters(ai, 2);
                Scene.Melee(ai.gameObject, Scene.PlayerMask);
            });
            var animator = brother.GetComponent<Animator>();
            int health = HealthOf(player).CurrentHealth;

            // With the player 8 units away, beyond the wake radius 6, he stays at x 0 with touch
            // damage off.
            EngineLoop.Run(1f);
            Assert.Equal(0f, brother.transform.position.x, 2);
            Assert.False(brother.GetComponent<TCM_DamageOnTouch>().enabled);

            // At 5 units the player is inside the radius, so he wakes, turns and his touch damage
            // comes on.
            player.transform.position = new Vector3(5f, 0.5f);
            EngineLoop.Run(0.3f);
            Assert.True(brother.GetComponent<TCM_DamageOnTouch>().enabled);
            Assert.True(animator.GetBool("Turn"));
            // Within 1.2 s he runs past x 2, plays his run sound, swings his melee and hurts the
            // player.
            EngineLoop.Run(1.2f);
            Assert.True(brother.transform.position.x > 2f);
            Assert.True(brother.soundObjects[0].IsPlaying());
            Assert.True(animator.GetBool("Melee"));
            Assert.True(HealthOf(player).CurrentHealth < health);

            // The wall spans x -0.5 to 0.5 and separates him from the player moved to -1.5; he
            // turns to face the player, turns back, stands near x 1 (rounded to one decimal) and
            // then walks right again.
            Scene.Block(new Vector2(0f, 1f), new Vector2(1f, 2f), "Wall");
            player.transform.position = new Vector3(-1.5f, 0.5f);
            var character = brother.GetComponent<Character>();
            Assert.True(Scene.Until(() => !character.IsFacingRight, 3f));
            Assert.True(Scene.Until(() => character.IsFacingRight, 3f));
            Assert.Equal(1f, brother.transform.position.x, 1);
            EngineLoop.Run(0.3f);
            Assert.True(brother.transform.position.x > 1.5f);
        }

        [Fact]
        public void BlockSpawnerRaisesBlocksUnderThePlayerThenJumpsToItsNextPoint()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(4f, 0f));
            var spawner = Foe<TCM_038BlockSpawnerAI>(Vector2.zero, 6f, ai =>
            {
                ai.IdleDuration = 0.2f;
                ai.AttackCount = 2;
                ai.SpawnDelay = 0.1f;
                ai.AttackCooldown = 0.2f;
                ai.JumpDelay = 0.1f;
                ai.JumpSpeed = 20f;
                ai.JumpHeight = 3f;
                ai.BlockObjectPooler = Pool("Block");
                ai.GroundLayer = Scene.Platforms;
                ai.JumpPoints = new[] { Scene.Point(-6f, 0.5f), Scene.Point(0f, 0.5f) };
                ai.JumpHeightCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                ai.LandHeightCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
                ai.JumpSpeedCurve = ai.LandSpeedCurve = Flat(1f);
                ai.SoundObjects = Scene.Emitters(ai, 3);
            });

            // Within a second the player at x 4 is in range, and both pooled blocks are placed 5
            // units under the player at (4, -5).
            EngineLoop.Run(1f);
            Assert.True(spawner.GetComponent<Animator>().GetBool("Attack"));
            Assert.Equal(2, Active("Block").Length);
            Assert.All(Active("Block"), b => Assert.Equal(new Vector3(4f, -5f), b.transform.position));
            float top = 0f;
            // Over one second of frames the highest point is tracked, and Airborne must be 1 on
            // every frame he is above y 1.
            for (int frame = 0; frame < 60; frame++)
            {
                EngineLoop.Step();
                top = Mathf.Max(top, spawner.transform.position.y);
                if (spawner.transform.position.y > 1f) Assert.Equal(1f, Scene.Param(spawner.SoundObjects[2], "Airborne"));
            }
            // He peaks above JumpHeight 3, lands exactly on the first jump point (-6, 0.5) with
            // Airborne back to 0, and a block stands at x 0.
            Assert.True(top > 3f);
            Assert.True(HealthOf(spawner).ImmuneToKnockback);
            Assert.Equal(new Vector3(-6f, 0.5f), spawner.transform.position);
            Assert.Equal(0f, Scene.Param(spawner.SoundObjects[2], "Airborne"));
            Assert.True(spawner.SoundObjects[2].IsPlaying());
            Assert.Contains(Active("Block"), b => b.transform.position.x == 0f);

            // Respawning the player takes every block away.
            player.RespawnAt(player.transform, Character.FacingDirections.Right);
            Assert.Empty(Active("Block"));

            // At x -3 the player is within 6 units of the spawner at -6, so blocks rise again;
            // moving the player away sends the spawner back to its point at 0 and leaves blocks at
            // -6 and -3.
            player.transform.position = new Vector3(-3f, 0.5f);
            Assert.True(Scene.Until(() => Active("Block").Any(), 2f));
            player.transform.position = new Vector3(20f, 0.5f);
            Assert.True(Scene.Until(() => spawner.transform.position.x == 0f, 3f));
            Assert.Equal(new[] { -6f, -3f }, Active("Block").Select(b => b.transform.position.x).OrderBy(x => x));
        }

        [Fact]
        public void TeleportingShooterOpensItsSuitcaseShootsLaunchesItselfAndRisesAgain()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(6f, 0f));
            GameObject briefcase = Scene.Prefab("Briefcase");
            TCM_ProjectileWeapon gun = Scene.Gun(Scene.Shot<TCM_Projectile>());
            var shooter = Foe<TCM_039TeleportingShooterAI>(new Vector2(0f, 2f), 8f, ai =>
            {
                ai.IdleDuration = 0.2f;
                ai.SuitcaseDuration = 0.2f;
                ai.ShootCount = 2;
                ai.ShootDuration = 0.3f;
                ai.ShootSelfDuration = 0.5f;
                ai.RotationSpeed = 720f;
                ai.IdleHeight = 4f;
                ai.WaitExplosionBeforeMove = 0.2f;
                ai.GroundLayer = Scene.Platforms;
                ai.BreifCase = briefcase;
                ai.SoundObjects = Scene.Emitters(ai, 5);
                ai.gameObject.AddComponent<CharacterHandleWeapon>().InitialWeapon = gun;
            });
            var animator = shooter.GetComponent<Animator>();
            int health = HealthOf(player).CurrentHealth;

            // After 0.6 s the suitcase is open, its sound plays, it is scaled to 2 and tilted:
            // eulerAngles.z lies in 0 to 360, so a small clockwise tilt reads above 300.
            EngineLoop.Run(0.6f);
            Assert.True(animator.GetBool("Suitcase"));
            Assert.True(shooter.SoundObjects[0].IsPlaying());
            Assert.Equal(2f, shooter.transform.localScale.x);
            Assert.True(shooter.transform.rotation.eulerAngles.z > 300f);
            // Two shots take exactly 2 health, one briefcase clone is left behind, and the scale
            // is back to 1.
            EngineLoop.Run(1.7f);
            Assert.True(animator.GetBool("Shoot"));
            Assert.Equal(health - 2, HealthOf(player).CurrentHealth);
            Assert.Single(Active("Briefcase(Clone)"));
            Assert.False(animator.GetBool("Suitcase"));
            Assert.Equal(1f, shooter.transform.localScale.x);
            // It has launched itself right past x 2, shows its end effect, plays emitter [4] and
            // stands upright again.
            EngineLoop.Run(0.6f);
            Assert.True(shooter.transform.position.x > 2f);
            Assert.True(animator.GetBool("EndVFX"));
            Assert.True(shooter.SoundObjects[4].IsPlaying());
            Assert.Equal(Quaternion.identity, shooter.transform.rotation);
            float y = shooter.transform.position.y;
            EngineLoop.Run(1.2f);
            // It then rises more than 3.5 units in 1.2 s, toward IdleHeight 4.
            Assert.True(shooter.transform.position.y > y + 3.5f);

            // Once the suitcase scale of 2 returns, turning the object off and on again brings its
            // scale back to one within two steps.
            Assert.True(Scene.Until(() => shooter.transform.localScale.x == 2f, 2f));
            shooter.gameObject.SetActive(false);
            shooter.gameObject.SetActive(true);
            EngineLoop.Step(2);
            Assert.Equal(Vector3.one, shooter.transform.localScale);
        }

        [Fact]
        public void VampireFliesAboveThePlayerThrowsItsSwordAndPicksItUpWhereItFell()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(4f, 0f));
            var sword = Scene.Shot<TCM_037VampireSword>(60f);
            // The sword lives 3 s, and its Health does not destroy it on death, so the vampire can
            // find it where it fell.
            sword.LifeTime = 3f;
            sword.gameObject.AddComponent<Health>().DestroyOnDeath = false;
            var vampire = Foe<TCM_037VampireAI>(Vector2.zero, 30f, ai =>
            {
                ai.IdleDuration = 0.2f;
                ai.FlyDuration = 0.5f;
                ai.StayAwayDistance = 3f;
                ai.FlyHeight = 2f;
                ai.SteerMagnitude = 2f;
                ai.OffsetAim = new Vector3(3f, 4f);
                ai.PhaseOutColor = new Color(1f, 1f, 1f, 0.2f);
                ai.ShootDuration = 0.2f;
                ai.ShootCooldown = 0.3f;
                ai.GroundLayer = Scene.Platforms;
                ai.SoundObjects = Scene.Emitters(ai, 5);
                ai.gameObject.AddComponent<CharacterFly>();
                ai.gameObject.AddComponent<CharacterHandleWeapon>().InitialWeapon = Scene.Gun(sword);
            });
            var animator = vampire.GetComponent<Animator>();
            int health = HealthOf(player).CurrentHealth;
            // The thrown sword is the first active object whose name starts with "Shot".
            Func<GameObject> thrown = () => Active("Shot").FirstOrDefault();

            // While phased out the sprite alpha is 0.2, matching PhaseOutColor, and Visibility is
            // 0.
            EngineLoop.Run(0.5f);
            Assert.Equal(0.2f, vampire.GetComponent<SpriteRenderer>().color.a, 2);
            Assert.Equal(0f, Scene.Param(vampire.SoundObjects[0], "Visibility"));
            Assert.True(Scene.Until(() => thrown() != null, 3f));
            // It throws from above the player: higher than 4.5 and within 3 units of the player's
            // x.
            Assert.True(vampire.transform.position.y > 4.5f && Mathf.Abs(vampire.transform.position.x - 4f) < 3f);
            Assert.False(animator.GetBool("HasSword"));
            Assert.True(vampire.SoundObjects[1].IsPlaying() && vampire.SoundObjects[4].IsPlaying());
            Assert.Equal(1f, Scene.Param(vampire.SoundObjects[0], "Visibility"));

            GameObject first = thrown();
            EngineLoop.Step(3);
            // Damaging the sword three frames into its flight stops it, and it stays where it fell
            // while the vampire still holds it as its VampireSword.
            first.GetComponent<Health>().Damage(10, player.gameObject, 0f, 0f);
            Vector3 fell = first.transform.position;
            EngineLoop.Step(3);
            Assert.Equal(fell, first.transform.position);
            Assert.Same(first.GetComponent<TCM_037VampireSword>(), vampire.VampireSword);
            // Within 0.6 s the vampire picks the sword up: the sword is deactivated, the reference
            // cleared and HasSword set again.
            EngineLoop.Run(0.6f);
            Assert.False(first.activeSelf);
            Assert.Null(vampire.VampireSword);
            Assert.True(vampire.SoundObjects[2].IsPlaying());
            Assert.True(animator.GetBool("HasSword"));

            Assert.True(Scene.Until(() => thrown() != null, 4f));
            EngineLoop.Run(1f);
            Assert.True(HealthOf(player).CurrentHealth < health);
            GameObject second = thrown();
            // Killing the sword does not deactivate it, but killing the vampire does.
            second.GetComponent<Health>().Kill();
            Assert.True(second.activeSelf);
            HealthOf(vampire).Kill();
            Assert.False(second.activeSelf);
        }

        /// <summary>Boss William with what his fields name: walls to hang on, pools of wolves, tombstones, rocket arms and smoke.</summary>
        static TCM_041BossWilliamAI William(Vector2 at)
        {
            var arm = Scene.Shot<TCM_041RocketArm>(5f);
            // Destroy only takes effect at the end of the frame, so the new trigger box is added
            // while the circle collider is still there.
            UnityEngine.Object.Destroy(arm.GetComponent<CircleCollider2D>());
            arm.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
            arm.gameObject.AddComponent<Health>().DestroyOnDeath = false;
            arm.RotationSpeed = 360f;
            arm.MaxRotation = 36f;
            // The prefab name "Arm" gives pooled clones names that Active("Arm-") can find.
            arm.name = "Arm";
            return Foe<TCM_041BossWilliamAI>(at, 20f, ai =>
            {
                // DelayStartAI, TeleportDuration and IdleDuration are all 0.2 s.
                ai.DelayStartAI = ai.TeleportDuration = ai.IdleDuration = 0.2f;
                ai.AttackCount = 1;
                ai.AttackDuration = 0.3f;
                ai.AttackEndDuration = 0.1f;
                ai.AttackDistance = 2f;
                ai.LeftWallHang1 = Scene.Point(-8f, 6f);
                ai.LeftWallHang2 = Scene.Point(-8f, 2f);
                ai.RightWallHang1 = Scene.Point(8f, 6f);
                ai.RightWallHang2 = Scene.Point(8f, 2f);
                ai.WallHangDuration = 0.6f;
                ai.WolvesPool = Pool("Wolf");
                ai.WaitBeforeSpawn = ai.WaitAfterSpawn = ai.IntervalSpawn = 0.1f;
                ai.WolvesCount = 2;
                ai.FlyPoints = new[] { Scene.Point(-5f, 6f), Scene.Point(5f, 6f) };
                ai.takeOffSmoke = Scene.Prefab("Take-off Smoke");
                ai.BlockPoints = new[] { Scene.Point(-3f, 0f), Scene.Point(3f, 0f) };
                ai.BlockPool = Pool("Tombstone");
                ai.FlyStartTime = 0.1f;
                ai.LevitateDuration = 0.3f;
                ai.FlySpeed = 10f;
                // Arm launch points sit one unit left and right of William.
                ai.LeftArmPoint = Scene.Child(ai, "Left Arm", new Vector2(-1f, 0f)).transform;
                ai.RightArmPoint = Scene.Child(ai, "Right Arm", new Vector2(1f, 0f)).transform;
                ai.RocketPool = Pool("Arm", arm.gameObject);
                ai.RocketDuration = 1.5f;
                ai.WaitArmLaunch = 0.2f;
                ai.GroupCam = new GameObject("Target Group").AddComponent<Cinemachine.CinemachineTargetGroup>();
                ai.SoundObjects = Scene.Emitters(ai, 6);
                ai.KillAllProj = new GameObject("Kill All Projectiles");
                ai.SmokeArm = Pool("Arm Smoke");
                ai.DeathObject = new GameObject("Death");
                ai.gameObject.AddComponent<CharacterFly>();
                ai.gameObject.AddComponent<CharacterHandleWeapon>().InitialWeapon = Scene.Gun(Scene.Shot<TCM_Projectile>(60f));
                // The melee damage area is widened to 3 by 6 so his back stab reaches the player.
                Scene.Melee(ai.gameObject, Scene.PlayerMask).DamageArea.GetComponent<BoxCollider2D>().size = new Vector2(3f, 6f);
            });
        }

        [Fact]
        public void WilliamBackStabsHangsOnAWallSummonsWolvesAndTombstonesThenLaunchesHisArms()
        {
            TCM_Player kid = LevelTests.Kid(Vector2.zero);
            var william = William(new Vector2(-6f, 0f));
            var animator = william.GetComponent<Animator>();
            int health = HealthOf(kid).CurrentHealth;

            // He hits within two seconds from behind: left of the player, facing right, with his
            // sound [2] playing.
            Assert.True(Scene.Until(() => HealthOf(kid).CurrentHealth < health, 2f));
            Assert.True(william.transform.position.x < kid.transform.position.x && william.GetComponent<Character>().IsFacingRight);
            Assert.True(william.SoundObjects[2].IsPlaying());
            // By the time a shot appears he hangs on a wall 8 units out, with WallHang set and
            // Airborne 1.
            Assert.True(Scene.Until(() => Active("Shot").Any(), 3f));
            Assert.Equal(8f, Mathf.Abs(william.transform.position.x));
            Assert.True(animator.GetBool("WallHang"));
            Assert.Equal(1f, Scene.Param(william.SoundObjects[5], "Airborne"));
            // While he levitates, both wolves are within 2 units of the centre.
            Assert.True(Scene.Until(() => animator.GetBool("Levitate"), 3f));
            Assert.Equal(2, Active("Wolf").Length);
            Assert.All(Active("Wolf"), w => Assert.True(Mathf.Abs(w.transform.position.x) <= 2f));
            // Both arms fly while one take-off smoke, tombstones at -3 and 3, and two camera
            // targets are in place.
            Assert.True(Scene.Until(() => Active("Arm-").Length == 2, 3f));
            Assert.Single(Active("Take-off Smoke"));
            Assert.Equal(new[] { -3f, 3f }, Active("Tombstone").Select(t => t.transform.position.x).OrderBy(x => x));
            Assert.Equal(2, william.GroupCam.m_Targets.Count);
            // The arms hurt the player within RocketDuration, then levitation ends, the arms and
            // camera targets are gone, and four smoke objects remain.
            health = HealthOf(kid).CurrentHealth;
            Assert.True(Scene.Until(() => HealthOf(kid).CurrentHealth < health, 1.6f));
            Assert.True(Scene.Until(() => !animator.GetBool("Levitate"), 1f));
            Assert.Empty(Active("Arm-"));
            Assert.Empty(william.GroupCam.m_Targets);
            Assert.Equal(4, Active("Arm Smoke").Length);
            Assert.False(william.SoundObjects[3].IsPlaying());
        }

        /// <summary>Feedbacks that play an FMOD event, as the scene's feedback objects do.</summary>
        static MMFeedbacks Feedback(string fmodEvent)
        {
            // Unlike Puff, no sound manager is added; these tests hear the events through an
            // FmodAudioEvent listener.
            var go = new GameObject(fmodEvent);
            go.AddComponent<TCM_FeedbackFmod>().Event = fmodEvent;
            return go.AddComponent<MMFeedbacks>();
        }

        static TCM_047BossFrancisAI Francis(Character player)
        {
            return Foe<TCM_047BossFrancisAI>(new Vector2(6f, 0f), 20f, ai =>
            {
                ai.IdleDuration = 0.3f;
                // Three health fractions at which his further attacks unlock.
                ai.AbilityUnlock = new[] { 0.8f, 0.6f, 0.4f };
                ai.TeleportDuration = ai.HideDuration = 0.1f;
                ai.AirSlashHeight = 5f;
                ai.PauseBeforeAirSlash = ai.PauseBeforeDashSlash = ai.DelayCombo = ai.DelayAfterFirstHit = 0.2f;
                ai.DashSlashDistance = 6f;
                ai.DashMidPoint = Scene.Point(0f, 0.5f);
                // Email barrages start from two high points, and melee combos from either side of
                // the arena.
                ai.EmailBarragePoints = new[] { Scene.Point(-8f, 6f), Scene.Point(8f, 6f) };
                ai.MeleeComboSide = new[] { Scene.Point(-6f, 0.5f), Scene.Point(6f, 0.5f) };
                ai.endPoint = Scene.Point(0f, 0.5f);
                ai.MeleeGroundFeedback = Feedback("event:/Slam");
                ai.MeleeComboGroundFeedback = Feedback("event:/Combo");
                ai.AfterBetrayalFeedback = Feedback("event:/Betrayal");
                ai.KillBossFeedback = Feedback("event:/Kill");
                ai.SoundObjects = Scene.Emitters(ai, 2);
                ai.gameObject.AddComponent<CharacterJump>();
                ai.gameObject.AddComponent<CharacterHandleWeapon>().InitialWeapon = Scene.Gun(Scene.Shot<TCM_Projectile>(60f));
            });
        }

        [Fact]
        public void FrancisAirSlashesAtFullHealthAndUnlocksHisOtherAttacksAsHisHealthDrops()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(-2f, 0f));
            // Every FMOD event played is collected by name until the listener is unregistered at
            // the end of the test.
            var played = new System.Collections.Generic.List<string>();
            FmodAudioEvent.Delegate listen = (e, at, delay) => played.Add(e);
            FmodAudioEvent.Register(listen);
            var francis = Francis(player);
            var animator = francis.GetComponent<Animator>();
            string[] attacks = { "AirSlash", "DashSlash", "MeleeCombo", "EmailBarrage" };
            var seen = new System.Collections.Generic.HashSet<string>();
            bool shot = false;
            // Steps frames for the given seconds of game time, collecting every attack flag that
            // is true and whether any shot is active.
            Action<float> play = seconds =>
            {
                for (float end = Time.time + seconds; Time.time < end; EngineLoop.Step())
                {
                    seen.UnionWith(attacks.Where(animator.GetBool));
                    shot |= Active("Shot").Any();
                }
            };

            // After one second he is still hidden, then appears over the player at x -2,
            // AirSlashHeight 5 above the floor at y 0.5.
            EngineLoop.Run(1f);
            Assert.False(francis.GetComponent<SpriteRenderer>().enabled);
            Assert.True(Scene.Until(() => animator.GetBool("AirSlash"), 1f));
            Assert.True(francis.GetComponent<SpriteRenderer>().enabled && animator.GetBool("TeleportAppear"));
            Assert.Equal(-2f, francis.transform.position.x);
            Assert.Equal(5.5f, francis.transform.position.y, 1);
            // The slam sound marks his landing back at floor height, by which time the player has
            // been hit.
            Assert.True(Scene.Until(() => played.Contains("event:/Slam"), 1f));
            Assert.Equal(0.5f, francis.transform.position.y, 2);
            Assert.True(HealthOf(player).CurrentHealth < 10);
            // At full health three more seconds show only the air slash.
            play(3f);
            Assert.Equal(new[] { "AirSlash" }, seen);

            // After 7 damage, twelve seconds show all four attacks, a shot and a combo sound.
            HealthOf(francis).Damage(7, player.gameObject, 0f, 0f);
            play(12f);
            Assert.Equal(attacks.Length, seen.Count);
            Assert.True(shot);
            Assert.Contains("event:/Combo", played);
            FmodAudioEvent.Unregister(listen);
        }

        /// <summary>A projectile spawner whose pathed shots (trigger boxes that hurt the player) fly from one point to another.</summary>
        static TCM_ProjectileSpawner Spawner(string name, Vector2 from, Vector2 to)
        {
            // The spawner is set up while inactive and activated at the end, so its components
            // start with every field set.
            var go = new GameObject(name + " Spawner");
            go.SetActive(false);
            var spawner = go.AddComponent<TCM_ProjectileSpawner>();
            GameObject shot = Scene.Prefab(name);
            // Each shot is a trigger box that takes 1 health from the player and moves along a
            // path.
            shot.AddComponent<BoxCollider2D>().isTrigger = true;
            var touch = shot.AddComponent<DamageOnTouch>();
            touch.TargetLayerMask = Scene.PlayerMask;
            touch.DamageCaused = 1;
            spawner.ProjectilePrefab = shot.AddComponent<PathedProjectile>();
            spawner.SpawnPoint = Scene.Child(spawner, "Spawn", from).transform;
            spawner.DestinationPoint = Scene.Child(spawner, "Destination", to).transform;
            // Shots move at 20 units per second, one every 0.2 s.
            spawner.ProjectileSpeed = 20f;
            spawner.SpawnInterval = 0.2f;
            go.SetActive(true);
            return spawner;
        }

        [Fact]
        public void CorporateMachineLasersSlamsIceWavesSpawnsInternsAndLaunchesInfluencers()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(-5f, 0f));
            Transform influencer = null, laser = null;
            var machine = Foe<TCM_048_CoperateMachineAI>(new Vector2(0f, 8f), 20f, ai =>
            {
                ai.IdleDuration = 0.3f;
                ai.DeadZone = 2f;
                ai.MoveSpeed = ai.SpeedtoFly = 20f;
                ai.FlyingPoints = new System.Collections.Generic.List<Transform> { Scene.Point(-10f, 8f), Scene.Point(0f, 2f), Scene.Point(10f, 8f), Scene.Point(5f, 2f) };
                ai.ShootAnim = "Shoot";
                ai.SlamAnim = "Slam";
                ai.InfluencerAnim = "Influencer";
                ai.LaserTimes = 2;
                ai.LaserDelayStart = ai.LaserRestInterval = ai.DelaySlam = 0.2f;
                ai.LaserDuration = ai.StuckDuration = 0.3f;
                ai.laserStart = Scene.Child(ai, "Laser Start").transform;
                laser = Scene.Child(ai.laserStart, "Laser").transform;
                ai.SlamCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                ai.ArmCollider = Scene.Child(ai, "Arm Collider");
                ai.PlatformCollider = Scene.Child(ai, "Platform Collider");
                ai.IceWaveSpawners = new System.Collections.Generic.List<TCM_ProjectileSpawner> { Spawner("Wave", new Vector2(0f, 0.5f), new Vector2(-20f, 0.5f)) };
                ai.InternSpawner = Spawner("Intern", new Vector2(0f, 10f), new Vector2(0f, -1f)).gameObject;
                ai.ShootDelay = 0.1f;
                ai.ShootAnimDuration = ai.ShootingDuration = 0.6f;
                ai.ShootIntervals = 0.1f;
                ai.Influencer = influencer = new GameObject("Influencers").transform;
                // Eight influencer children, laid out by the machine when it starts.
                for (int i = 0; i < 8; i++) Scene.Child(influencer, "Influencer " + i);
                ai.InfluencerDelayLoweringInfluencers = ai.AfterLaunchDuration = 0.2f;
                ai.InfluencerDelayStart = 0.05f;
                ai.LaunchDuration = 0.1f;
                ai.InfluencerBodyCollider = Scene.Child(ai, "Body Collider");
                ai.InfluencerBodyDamage = Scene.Child(ai, "Body Damage");
                ai.SoundObjects = Scene.Emitters(ai, 3);
                ai.gameObject.AddComponent<CharacterFly>();
            });
            var animator = machine.GetComponent<Animator>();
            Func<Vector3> at = () => machine.transform.position;

            // Within 0.3 s it heads left past x -2 toward the first flying point.
            EngineLoop.Run(0.3f);
            Assert.True(at().x < -2f);
            // Children are spread 10 units apart, alternating sides, from ±40 inward to ±10.
            Assert.Equal(new[] { 40f, -40f, 30f, -30f, 20f, -20f, 10f, -10f }, influencer.Cast<Transform>().Select(c => c.localPosition.x));
            Assert.False(influencer.gameObject.activeSelf || laser.gameObject.activeSelf || machine.ArmCollider.activeSelf);
            Assert.True(Scene.Until(() => laser.gameObject.activeSelf, 1f));
            Vector2 aim = player.transform.position - machine.laserStart.position;
            // The laser points at the player below, which gives a negative Atan2 angle; adding 360
            // matches eulerAngles.z in 0 to 360, compared rounded to whole degrees.
            Assert.Equal(Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg + 360f, machine.laserStart.rotation.eulerAngles.z, 0);
            Assert.True(animator.GetBool("Shoot"));
            Assert.True(Scene.Until(() => !laser.gameObject.activeSelf, 1f));
            // The slam sends an ice wave once the machine stands at the second point (0, 2) with
            // its arm and platform colliders on.
            Assert.True(Scene.Until(() => Active("Wave(Clone)").Any(), 3f));
            Assert.Equal(new Vector3(0f, 2f), at());
            Assert.True(animator.GetBool("Slam") && animator.GetBool("ReachSmash") && machine.ArmCollider.activeSelf && machine.PlatformCollider.activeSelf);
            Assert.True(Scene.Until(() => Active("Intern(Clone)").Any(), 2f));
            Assert.True(machine.SoundObjects[0].IsPlaying());
            Assert.True(HealthOf(player).CurrentHealth < 10);
            // The influencer attack runs from the fourth point (5, 2): every influencer is
            // launched and deactivated, the holder ends at y 22 and the machine flies back to
            // height 8.
            Assert.True(Scene.Until(() => influencer.gameObject.activeSelf, 3f));
            Assert.Equal(new Vector3(5f, 2f), at());
            Assert.True(machine.InfluencerBodyCollider.activeSelf && animator.GetBool("Influencer"));
            Assert.True(Scene.Until(() => influencer.Cast<Transform>().All(c => !c.gameObject.activeSelf), 3f));
            Assert.Equal(22f, influencer.position.y);
            Assert.True(Scene.Until(() => at().y == 8f, 2f));
            Assert.False(machine.InfluencerBodyCollider.activeSelf);

            Assert.True(Scene.Until(() => machine.ArmCollider.activeSelf, 4f));
            // Respawning the player during the next slam turns off both colliders, and killing the
            // machine hides the influencers.
            player.RespawnAt(player.transform, Character.FacingDirections.Right);
            Assert.False(machine.ArmCollider.activeSelf || machine.PlatformCollider.activeSelf);
            HealthOf(machine).Kill();
            Assert.False(influencer.gameObject.activeSelf);
        }

        [Fact]
        public void WilliamDropsWhenHitInFlightAndOnDeathClearsHisTombstonesAndArms()
        {
            TCM_Player kid = LevelTests.Kid(Vector2.zero);
            var william = William(new Vector2(-6f, 0f));
            // The tombstones show that his flight phase has begun, and the hit that follows drops
            // him.
            Assert.True(Scene.Until(() => Active("Tombstone").Any(), 6f));
            HealthOf(william).Damage(1, kid.gameObject, 0f, 0f);
            Assert.True(Scene.Until(() => william.GetComponent<CorgiController>().Speed.y < -1f, 0.4f));
            Assert.True(Scene.Until(() => Active("Arm-").Length == 2, 3f));
            // the player revives while the arms fly: they go, and William's flight still ends
            HealthOf(kid).Revive();
            Assert.Empty(Active("Arm-"));
            Assert.True(Scene.Until(() => !william.GetComponent<Animator>().GetBool("Levitate"), 2f));

            // Killing him clears tombstones and arms, sets off KillAllProj and deactivates him.
            HealthOf(william).Kill();
            Assert.Empty(Active("Tombstone"));
            Assert.Empty(Active("Arm-"));
            Assert.True(william.KillAllProj.activeSelf);
            Assert.False(william.gameObject.activeSelf);
        }

        [Fact]
        public void FrancisBetrayalKneelsAtTheEndWithHisHealthResetThenHeLeaves()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(-2f, 0f));
            var played = new System.Collections.Generic.List<string>();
            FmodAudioEvent.Delegate listen = (e, at, delay) => played.Add(e);
            FmodAudioEvent.Register(listen);
            var francis = Francis(player);
            Assert.True(Scene.Until(() => played.Contains("event:/Slam"), 3f));

            // Each DeathBetrayal call moves on to the next stage: first he kneels at endPoint with
            // health back at 20 and touch damage off.
            francis.DeathBetrayal();
            EngineLoop.Run(1f);
            Assert.Equal(francis.endPoint.position, francis.transform.position);
            Assert.True(francis.GetComponent<Animator>().GetBool("KneelDown"));
            Assert.Equal(20, HealthOf(francis).CurrentHealth);
            Assert.False(francis.GetComponent<TCM_DamageOnTouch>().enabled);
            EngineLoop.Run(2f);
            Assert.Equal(francis.endPoint.position, francis.transform.position);
            // The second call plays the betrayal feedback; the third makes him leave, hidden
            // within 3 s after the kill feedback.
            francis.DeathBetrayal();
            Assert.Contains("event:/Betrayal", played);
            francis.DeathBetrayal();
            EngineLoop.Run(3f);
            Assert.False(francis.GetComponent<SpriteRenderer>().enabled);
            Assert.Contains("event:/Kill", played);
            FmodAudioEvent.Unregister(listen);
        }
    }
}
