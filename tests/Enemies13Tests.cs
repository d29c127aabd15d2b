/*
 * Runs seven enemy AIs through scripted scenes in code. Each test builds a floor, a player and the
 * enemy with the Scene helpers, and sets the AI's tuning fields in the setup callback. It then
 * advances the engine with EngineLoop.Step, EngineLoop.Run or Scene.Until and checks position,
 * Animator parameters, FMOD emitters and player health. The builders ExcelTeam, Judgy, Giant,
 * Digger, Evan and Spawner share one setup across several tests, and Evan also places the floor
 * and player itself. Emitters are indexed by their place in the Scene.Emitters array, and the
 * timeouts given to Scene.Until depend on the short durations set in setup.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using MoreMountains.CorgiEngine;
using SyviNo;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Job K2: enemies 012, 013, 018, 019, 020, 021 and 022, each in a small level as its scene holds it.</summary>
    public class Enemies13Tests : EngineTest
    {
        /// <summary>
        /// Takes the Health from the component's GameObject; Unity's GetComponent gives null when
        /// there is none.
        /// </summary>
        static Health HealthOf(Component c) { return c.GetComponent<Health>(); }

        /// <summary>
        /// The surfing colleague starts at x = 0 with the player 3 to its left, inside the 4-unit
        /// JumpRadius. It surfs toward the player with emitter 2 looping, then switches to the
        /// jump. Emitter 0 plays at take-off and emitter 1 plays later, while the AI is above y =
        /// 1. It then lands back at y = 0.5, leaves one active splash and hurts the player through
        /// its melee.
        /// </summary>
        [Fact]
        public void SurfingColleagueSurfsAtThePlayerJumpsAndStomps()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(-3f, 0f));
            var splash = Scene.Prefab("Splash");
            var ai = Scene.Enemy<TCM_012SurfingColleagueAI>(Vector2.zero, e =>
            {
                e.TargetLayer = Scene.PlayerMask;
                e.groundLayer = Scene.Platforms;
                // A 0.3 s surf is short enough for the jump to start within the 1 s Until below.
                e.SurfDuration = 0.3f;
                e.JumpRadius = 4f;
                e.StompRadius = 0.5f;
                e.SplashEffect = splash;
                e.soundObjects = Scene.Emitters(e, 3);
                // The jump ability and the melee hitbox are added here because the stomp relies on
                // both.
                e.gameObject.AddComponent<CharacterJump>();
                Scene.Melee(e.gameObject, Scene.PlayerMask);
            });
            var animator = ai.GetComponent<Animator>();
            int health = HealthOf(player).CurrentHealth;

            // After 0.2 s the AI is surfing: it is more than 0.1 left of its start and the surf
            // emitter is on.
            EngineLoop.Run(0.2f);
            Assert.True(ai.soundObjects[2].IsPlaying());
            Assert.True(ai.transform.position.x < -0.1f);
            Assert.True(Scene.Until(() => animator.GetBool("Jump"), 1f));
            // Taking off stops the surf loop (emitter 2) and starts emitter 0 in the same check.
            Assert.False(ai.soundObjects[2].IsPlaying());
            Assert.True(ai.soundObjects[0].IsPlaying());
            Assert.True(Scene.Until(() => ai.soundObjects[1].IsPlaying(), 1.5f));
            Assert.True(ai.transform.position.y > 1f);
            Assert.True(Scene.Until(() => !animator.GetBool("Jump"), 1.5f));
            // 0.5 is the resting height of a character on the floor, the same value other tests
            // here use for grounded enemies.
            Assert.Equal(0.5f, ai.transform.position.y, 0.05f);
            // Assert.Single fails on zero or on two active splashes, so landing must spawn exactly
            // one.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("Splash") && t.gameObject.activeInHierarchy);
            Assert.True(HealthOf(player).CurrentHealth < health);
        }

        /// <summary>
        /// StartActivated = false keeps the AI at x = 0 with no surf sound, even with the player in
        /// the scene. After Activate it surfs left toward the wall block centred at x = -2.5, whose
        /// right face is at x = -2. It then turns and surfs back past x = 1, facing right. The 5 s
        /// SurfDuration keeps the surf from ending before the turn.
        /// </summary>
        [Fact]
        public void SurfingColleagueWaitsForItsActivatorThenTurnsBackAtAWall()
        {
            Scene.Floor();
            Scene.Player(new Vector2(-5f, 0f));
            Scene.Block(new Vector2(-2.5f, 1f), new Vector2(1f, 2f), "Wall");
            var ai = Scene.Enemy<TCM_012SurfingColleagueAI>(Vector2.zero, e =>
            {
                e.StartActivated = false;
                e.TargetLayer = Scene.PlayerMask;
                e.SurfDuration = 5f;
                e.soundObjects = Scene.Emitters(e, 3);
            });
            // Half a second of stepping with no activator must leave the AI exactly where it
            // spawned.
            EngineLoop.Run(0.5f);
            Assert.Equal(0f, ai.transform.position.x);
            Assert.False(ai.soundObjects[2].IsPlaying());

            ai.Activate();
            Assert.True(Scene.Until(() => ai.transform.position.x < -1f, 1f));
            Assert.True(ai.soundObjects[2].IsPlaying());
            Assert.True(Scene.Until(() => ai.transform.position.x > 1f, 2f));
            Assert.True(ai.GetComponent<Character>().IsFacingRight);
        }

        /// <summary>
        /// MovementSpeed 0.5 makes the jump fall short of the player at x = -3. The jump still
        /// ends, but emitter 1 never plays and the AI is not left immune to knockback.
        /// </summary>
        [Fact]
        public void SurfingColleagueLandingShortOfItsTargetEndsItsJump()
        {
            Scene.Floor();
            Scene.Player(new Vector2(-3f, 0f));
            var ai = Scene.Enemy<TCM_012SurfingColleagueAI>(Vector2.zero, e =>
            {
                e.TargetLayer = Scene.PlayerMask;
                e.SurfDuration = 0.3f;
                e.JumpRadius = 4f;
                e.soundObjects = Scene.Emitters(e, 3);
                e.gameObject.AddComponent<CharacterJump>();
                // Slowing horizontal movement is what makes this jump fall short.
                e.GetComponent<CharacterHorizontalMovement>().MovementSpeed = 0.5f;
            });
            var animator = ai.GetComponent<Animator>();

            Assert.True(Scene.Until(() => animator.GetBool("Jump"), 1f));
            Assert.True(Scene.Until(() => !animator.GetBool("Jump"), 2f));
            Assert.False(ai.soundObjects[1].IsPlaying());
            // If the short landing skipped its clean-up, ImmuneToKnockback would still be true
            // here.
            Assert.False(HealthOf(ai).ImmuneToKnockback);
        }

        /// <summary>Excel Team hopping between two points on the floor, with a gun.</summary>
        static TCM_021ExcelTeamAI ExcelTeam()
        {
            // Point A is at x = 4 and Point B at x = 0, both at y = 0.5, so the first hop goes
            // from the spawn toward Point A.
            var points = new[] { new GameObject("Point A").transform, new GameObject("Point B").transform };
            points[0].position = new Vector3(4f, 0.5f);
            points[1].position = new Vector3(0f, 0.5f);
            // The AI only shoots through this projectile weapon, which becomes the
            // CharacterHandleWeapon's initial weapon below.
            TCM_ProjectileWeapon gun = Scene.Gun(Scene.Shot<TCM_Projectile>());
            return Scene.Enemy<TCM_021ExcelTeamAI>(Vector2.zero, e =>
            {
                e.TargetLayer = Scene.PlayerMask;
                e.DetectRadius = 12f;
                e.IdleDuration = 0.2f;
                e.JumpPoints = points;
                // The height curve rises linearly from 0 to 1 and the speed curves stay at 1, so
                // the arc climbs steadily to JumpHeight at a constant speed of 10.
                e.JumpHeightCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                e.JumpSpeedCurve = e.LandSpeedCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
                // The landing height curve falls from 1 to 0, taking the AI from the apex back
                // down to the point's height.
                e.LandHeightCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
                e.JumpHeight = 3f;
                e.JumpSpeed = e.LandSpeed = 10f;
                e.ShootDuration = 0.5f;
                e.SoundObjects = Scene.Emitters(e, 3);
                e.gameObject.AddComponent<CharacterHandleWeapon>().InitialWeapon = gun;
            });
        }

        /// <summary>
        /// Reads the FMOD parameter "Airborne" from the emitter's event instance. The FMOD result
        /// code is discarded, so on failure the value is whatever the out parameter holds.
        /// </summary>
        static float Airborne(StudioEventEmitter emitter)
        {
            emitter.EventInstance.getParameterByName("Airborne", out float value);
            return value;
        }

        /// <summary>
        /// The AI hops from x = 0 toward Point A at x = 4. The apex check expects the midpoint x =
        /// (0 + 4) / 2 = 2 and y = 0.5 + JumpHeight 3 = 3.5, timed by emitter 1. It fires within
        /// 0.2 s, lands exactly on (4, 0.5) with Airborne back to 0, and hurts the player at x = -6
        /// within the 12-unit DetectRadius.
        /// </summary>
        [Fact]
        public void ExcelTeamHopsToItsApexShootsAtThePlayerAndLandsOnItsNextPoint()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(-6f, 0f));
            TCM_021ExcelTeamAI ai = ExcelTeam();
            var animator = ai.GetComponent<Animator>();
            int health = HealthOf(player).CurrentHealth;

            Assert.True(Scene.Until(() => animator.GetBool("Jump"), 1f));
            Assert.True(ai.SoundObjects[0].IsPlaying());
            // Airborne = 1 on emitter 0 marks the airborne phase, and it drops to 0 after landing.
            Assert.Equal(1f, Airborne(ai.SoundObjects[0]));
            Assert.True(Scene.Until(() => ai.SoundObjects[1].IsPlaying(), 1f));
            // This exact equality holds only because the shot sound and the apex happen on the
            // same frame.
            Assert.Equal(new Vector3(2f, 3.5f), ai.transform.position);
            Assert.True(Scene.Until(() => UnityEngine.Object.FindObjectOfType<Projectile>() != null, 0.2f));
            Assert.True(Scene.Until(() => !animator.GetBool("Jump"), 2f));
            Assert.Equal(new Vector3(4f, 0.5f), ai.transform.position);
            Assert.Equal(0f, Airborne(ai.SoundObjects[0]));
            // The extra half second lets the projectile travel the 6 units to the player before
            // health is compared.
            EngineLoop.Run(0.5f);
            Assert.True(HealthOf(player).CurrentHealth < health);
        }

        /// <summary>
        /// Damaging the AI once it is above y = 2 cancels the hop. Within two steps emitter 0 stops
        /// and emitter 2 plays. It falls to y = 0.5, no projectile exists, and a new jump begins
        /// within 1 s.
        /// </summary>
        [Fact]
        public void ExcelTeamHitInTheAirFallsAndStartsOverFromTheGround()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(-6f, 0f));
            TCM_021ExcelTeamAI ai = ExcelTeam();
            var animator = ai.GetComponent<Animator>();
            Assert.True(Scene.Until(() => ai.transform.position.y > 2f, 2f));

            HealthOf(ai).Damage(1, player.gameObject, 0f, 0f);
            // Two steps give the hit reaction time to swap the sound cues before they are checked.
            EngineLoop.Step(2);
            Assert.False(ai.SoundObjects[0].IsPlaying());
            Assert.True(ai.SoundObjects[2].IsPlaying());
            Assert.True(Scene.Until(() => !animator.GetBool("Jump"), 2f));
            Assert.Equal(0.5f, ai.transform.position.y, 0.01f);
            Assert.Null(UnityEngine.Object.FindObjectOfType<Projectile>());
            Assert.True(Scene.Until(() => animator.GetBool("Jump"), 1f));
        }

        /// <summary>
        /// The slacking manager at x = 3 faces a player with 100 health. The player starts 6 units
        /// away, inside the 20-unit DetectRadius, and EncounterStart and emitter 7 are on after
        /// three steps. The loop logs each rising edge of the four attack booleans until Panic
        /// appears, or for at most 60 * 14 = 840 steps. The expected log is the fixed order of jump
        /// and side smashes, then ThrowFish and Panic.
        /// </summary>
        [Fact]
        public void SlackingManagerSmashesInItsOrderThenThrowsFishFromTheBasketAndPanics()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(-3f, 0f), go => go.GetComponent<Health>().InitialHealth = 100);
            var baskets = new[] { new GameObject("Basket L").transform, new GameObject("Basket R").transform };
            // The baskets sit high at x = -9 and x = 9, and the test expects the manager to end at
            // the left one, x = -9.
            baskets[0].position = new Vector3(-9f, 4f);
            baskets[1].position = new Vector3(9f, 4f);
            var ai = Scene.Enemy<TCM_022SlackingAccountantManagerAI>(new Vector2(3f, 0f), e =>
            {
                e.TargetLayer = Scene.PlayerMask;
                e.DetectRadius = 20f;
                e.IdleDuration = 0.2f;
                e.MeleeDelay = 0.2f;
                e.SideSmashDuration = e.ThrowFishDuration = e.PanicDuration = 0.3f;
                e.FishBasketPoints = baskets;
                // A height curve that stays at 0 keeps the JumpAttack arc flat, and the
                // CharacterJump's JumpHeight of 1 is set separately.
                e.JumpHeightCurve = AnimationCurve.Linear(0f, 0f, 1f, 0f);
                e.JumpDuration = 0.5f;
                e.SoundObjects = Scene.Emitters(e, 8);
                e.gameObject.AddComponent<CharacterJump>().JumpHeight = 1f;
                Scene.Melee(e.gameObject, Scene.PlayerMask);
            });
            var animator = ai.GetComponent<Animator>();
            EngineLoop.Step(3);
            Assert.True(ai.SoundObjects[7].IsPlaying());
            Assert.True(animator.GetBool("EncounterStart"));

            var moves = new List<string>();
            var was = new Dictionary<string, bool>();
            bool flipped = false;
            // The loop stops as soon as Panic is logged, so the move list never grows past the
            // panic.
            for (int frame = 0; frame < 60 * 14 && !moves.Contains("Panic"); frame++)
            {
                EngineLoop.Step();
                foreach (string move in new[] { "JumpAttack", "SideAttack", "ThrowFish", "Panic" })
                {
                    bool now = animator.GetBool(move);
                    // A move is added only on a false-to-true change, so a boolean held for many
                    // frames counts once, and two separate presses count twice.
                    if (now && !was.GetValueOrDefault(move)) moves.Add(move);
                    was[move] = now;
                }
                // flipX is OR-ed across frames, so a single flipped frame is enough to pass.
                flipped |= ai.GetComponent<SpriteRenderer>().flipX;
            }

            string J = "JumpAttack", S = "SideAttack";
            Assert.Equal(new[] { J, J, J, S, J, J, J, S, J, S, J, "ThrowFish", "Panic" }, moves);
            Assert.True(ai.SoundObjects[3].IsPlaying());
            Assert.True(flipped);
            Assert.Equal(-9f, ai.transform.position.x, 0.1f);
            // Only one of the smashes has to land for the player to drop below 100.
            Assert.True(HealthOf(player).CurrentHealth < 100);
            // The 0.4 s run outlasts the 0.3 s PanicDuration, after which emitter 3 must be
            // silent.
            EngineLoop.Run(0.4f);
            Assert.False(ai.SoundObjects[3].IsPlaying());
        }

        /// <summary>Judgy Accountant facing the player on its left, with its ice wall prefab.</summary>
        static TCM_020JudgyAccountantAI Judgy()
        {
            // The ice wall prefab swaps its circle collider for a trigger box. The launch test
            // checks that box being disabled while the wall is cast and enabled once it is
            // launched.
            var wall = Scene.Shot<Projectile>(40f);
            UnityEngine.Object.DestroyImmediate(wall.GetComponent<CircleCollider2D>());
            wall.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
            return Scene.Enemy<TCM_020JudgyAccountantAI>(Vector2.zero, e =>
            {
                e.TargetLayer = Scene.PlayerMask;
                e.ObstacleLayer = Scene.Platforms;
                e.DetectRadius = 9f;
                e.IdleDuration = 0.2f;
                e.PatrolDuration = 0.3f;
                e.CastDuration = 0.3f;
                e.LaunchDelay = 0.2f;
                // The spawn point sits 1 unit in front of the AI in local space, and the wall is
                // expected to appear at its x.
                e.SpawnPoint = Scene.Child(e, "Spawn", new Vector2(1f, 0f)).transform;
                e.IceWallPrefab = wall;
                e.SoundObjects = Scene.Emitters(e, 3);
                e.GetComponent<CharacterHorizontalMovement>().MovementSpeed = 3f;
            });
        }

        /// <summary>
        /// The player at x = -8 is inside the 9-unit DetectRadius. The AI patrols left at speed 3
        /// and casts while facing left, with emitter 0 on. The wall first stays at the spawn
        /// point's x with its box disabled. After Launch it has its box enabled, moves more than
        /// 0.3 left of the spawn and hurts the player within 2 s.
        /// </summary>
        [Fact]
        public void JudgyAccountantPatrolsCastsAnIceWallAndLaunchesItAtThePlayer()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(-8f, 0f));
            TCM_020JudgyAccountantAI ai = Judgy();
            var animator = ai.GetComponent<Animator>();
            int health = HealthOf(player).CurrentHealth;

            Assert.True(Scene.Until(() => animator.GetBool("Cast"), 2f));
            Assert.True(ai.transform.position.x < -0.3f);
            Assert.False(ai.GetComponent<Character>().IsFacingRight);
            Assert.True(ai.SoundObjects[0].IsPlaying());
            // Two steps let the cast spawn the wall before it is looked up.
            EngineLoop.Step(2);
            Projectile wall = UnityEngine.Object.FindObjectOfType<Projectile>();
            EngineLoop.Run(0.2f);
            Vector3 spawn = ai.SpawnPoint.position;
            Assert.Equal(spawn.x, wall.transform.position.x, 0.05f);
            Assert.False(wall.GetComponent<BoxCollider2D>().enabled);
            Assert.True(Scene.Until(() => animator.GetBool("Launch"), 0.3f));
            EngineLoop.Run(0.3f);
            Assert.True(wall.GetComponent<BoxCollider2D>().enabled);
            Assert.True(wall.transform.position.x < spawn.x - 0.3f);
            Assert.True(Scene.Until(() => HealthOf(player).CurrentHealth < health, 2f));
        }

        /// <summary>
        /// A wall block centred at x = -3 lies between the AI and the player at x = -6. The AI
        /// turns around and patrols right past x = 1, and never casts or spawns a wall within 2 s,
        /// because the obstacle blocks it.
        /// </summary>
        [Fact]
        public void JudgyAccountantTurnsAtAWallAndCastsNothingAtAPlayerBehindIt()
        {
            Scene.Floor();
            Scene.Player(new Vector2(-6f, 0f));
            Scene.Block(new Vector2(-3f, 1f), new Vector2(1f, 2f), "Wall");
            TCM_020JudgyAccountantAI ai = Judgy();
            var animator = ai.GetComponent<Animator>();

            Assert.True(Scene.Until(() => ai.GetComponent<Character>().IsFacingRight && ai.transform.position.x > 1f, 2f));
            Assert.False(Scene.Until(() => animator.GetBool("Cast"), 2f));
            Assert.Null(UnityEngine.Object.FindObjectOfType<Projectile>());
        }

        static TCM_019GiantAccountantAI Giant()
        {
            return Scene.Enemy<TCM_019GiantAccountantAI>(Vector2.zero, e =>
            {
                e.GetComponent<Character>().InitialFacingDirection = Character.FacingDirections.Left;
                e.playerLayer = Scene.PlayerMask;
                // The mask 1 << 14 matches the ice block that the charge test places on layer 14.
                e.IceBlockLayer = 1 << 14;
                e.DetectRadius = 6f;
                e.IdleDuration = 0.2f;
                // WalkFrontSpeed drives the charge, during which the FrontBack animator float is
                // 1, and HoleDetectDistance is the look-ahead used for the hole test.
                e.WalkFrontSpeed = 4f;
                e.HoleDetectDistance = 1f;
                e.MeleeRadius = 1.5f;
                e.MeleeDuration = e.StuckDuration = 0.3f;
                e.SoundObjects = Scene.Emitters(e, 4);
                Scene.Melee(e.gameObject, Scene.PlayerMask);
            });
        }

        /// <summary>
        /// The giant faces left toward the player at x = -5, inside its 6-unit DetectRadius. It
        /// charges, destroys the ice block at x = -2.5 and hurts the player. It becomes Stuck past
        /// x = -3, with emitter 1 carrying the "019_Stuck" parameter at 2. It then walks home and
        /// settles within 0.3 right of x = 0, with emitter 1 silent.
        /// </summary>
        [Fact]
        public void GiantAccountantChargesBreakingIceHitsGetsStuckThenWalksHome()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(-5f, 0f));
            GameObject ice = Scene.Block(new Vector2(-2.5f, 0.5f), Vector2.one, "Ice Block");
            ice.layer = 14;
            // A TCM_Health on the block is what lets the charge break it, and the test expects it
            // to go inactive.
            ice.AddComponent<TCM_Health>();
            TCM_019GiantAccountantAI ai = Giant();
            var animator = ai.GetComponent<Animator>();
            int health = HealthOf(player).CurrentHealth;

            // FrontBack reaching 1 marks the start of the charge.
            Assert.True(Scene.Until(() => animator.GetFloat("FrontBack") == 1f, 1f));
            Assert.True(Scene.Until(() => animator.GetBool("Stuck"), 2f));
            Assert.False(ice.activeSelf);
            Assert.True(ai.SoundObjects[0].IsPlaying());
            Assert.True(ai.transform.position.x < -3f);
            Assert.True(Scene.Until(() => ai.SoundObjects[1].IsPlaying(), 1f));
            ai.SoundObjects[1].EventInstance.getParameterByName("019_Stuck", out float stuck);
            Assert.Equal(2f, stuck);
            Assert.True(HealthOf(player).CurrentHealth < health);
            Assert.True(Scene.Until(() => !animator.GetBool("Stuck"), 1f));
            // The walk home is split into two checks: first reaching x = 0, then staying within
            // 0.3 of it after one more second.
            Assert.True(Scene.Until(() => ai.transform.position.x >= 0f, 3f));
            EngineLoop.Run(1f);
            Assert.InRange(ai.transform.position.x, 0f, 0.3f);
            Assert.False(ai.SoundObjects[1].IsPlaying());
        }

        /// <summary>
        /// With the floor built from 14f, as the test name puts it, a hole lies ahead. The giant
        /// must not get Stuck within 3 s, must stay within 0.5 of home, and the player at x = -4
        /// must keep full health.
        /// </summary>
        [Fact]
        public void GiantAccountantDoesNotChargeTowardAHoleAndStaysHome()
        {
            Scene.Floor(14f);
            Character player = Scene.Player(new Vector2(-4f, 0f));
            TCM_019GiantAccountantAI ai = Giant();

            Assert.False(Scene.Until(() => ai.GetComponent<Animator>().GetBool("Stuck"), 3f));
            Assert.InRange(ai.transform.position.x, -0.5f, 0.5f);
            Assert.Equal(HealthOf(player).InitialHealth, HealthOf(player).CurrentHealth);
        }

        /// <summary>
        /// The player starts 20 away, outside the 6-unit DetectRadius, and moves to x = -5 only
        /// after Deactivate. For 1 s FrontBack stays 0 and the giant stays at x = 0. Activate alone
        /// then starts the charge within 1 s.
        /// </summary>
        [Fact]
        public void GiantAccountantDeactivatedDoesNotChargeUntilActivated()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(-20f, 0f));
            TCM_019GiantAccountantAI ai = Giant();
            var animator = ai.GetComponent<Animator>();
            EngineLoop.Step(2);
            ai.Deactivate();
            player.transform.position = new Vector3(-5f, 0.5f);
            EngineLoop.Run(1f);
            Assert.Equal(0f, animator.GetFloat("FrontBack"));
            Assert.Equal(0f, ai.transform.position.x, 0.01f);

            ai.Activate();
            Assert.True(Scene.Until(() => animator.GetFloat("FrontBack") == 1f, 1f));
        }

        /// <summary>An Accounts Digger clinging under a ceiling whose bottom is at y = 6, between its patrol points.</summary>
        static TCM_018AccountsDiggerAI Digger()
        {
            // The ceiling block is centred at y = 6.5 and is 1 thick, so its bottom is at 6. The
            // digger spawned at y = 5 is expected to hang at y = 5.5.
            Scene.Block(new Vector2(0f, 6.5f), new Vector2(60f, 1f), "Ceiling");
            return Scene.Enemy<TCM_018AccountsDiggerAI>(new Vector2(0f, 5f), e =>
            {
                e.TargetLayer = Scene.PlayerMask;
                e.ObstacleLayer = Scene.Platforms;
                // The patrol points are children placed 5 either side of the digger, at local x =
                // -5 and x = 5.
                e.LeftPoint = Scene.Child(e, "Left", new Vector2(-5f, 0f)).transform;
                e.RightPoint = Scene.Child(e, "Right", new Vector2(5f, 0f)).transform;
                e.IdleDuration = e.DashSlashStartDelay = e.DashSlashEndDelay = 0.2f;
                e.f_LungeDelay = 0.2f;
                e.SoundObjects = Scene.Emitters(e, 5);
                e.gameObject.AddComponent<CharacterDash>();
                Scene.Melee(e.gameObject, Scene.PlayerMask);
            });
        }

        /// <summary>
        /// The player at x = -0.9 is almost under the digger. It starts climbing, then drops, with
        /// Airborne going to 1 and Climbing to false. It lands at y = 0.5, where emitter 3 plays
        /// and StartDash is set. It dash-slashes past x = -2.5 and hurts the player, then climbs
        /// back, with ClimbValue 2 and Climbing true, above y = 4.8.
        /// </summary>
        [Fact]
        public void AccountsDiggerDropsOnThePlayerDashSlashesThenClimbsBackToTheCeiling()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(-0.9f, 0f));
            TCM_018AccountsDiggerAI ai = Digger();
            var animator = ai.GetComponent<Animator>();
            int health = HealthOf(player).CurrentHealth;

            EngineLoop.Step(2);
            Assert.True(animator.GetBool("Climbing"));
            // Airborne on emitter 0 going to 1 is how the test detects the drop leaving the
            // ceiling.
            Assert.True(Scene.Until(() => Airborne(ai.SoundObjects[0]) == 1f, 1f));
            Assert.False(animator.GetBool("Climbing"));
            Assert.True(Scene.Until(() => ai.SoundObjects[3].IsPlaying(), 2f));
            Assert.Equal(0.5f, ai.transform.position.y, 0.01f);
            Assert.Equal(0f, Airborne(ai.SoundObjects[0]));
            Assert.True(animator.GetBool("StartDash"));
            Assert.True(Scene.Until(() => ai.transform.position.x < -2.5f, 1f));
            Assert.True(HealthOf(player).CurrentHealth < health);
            Assert.True(Scene.Until(() => animator.GetFloat("ClimbValue") == 2f, 2f));
            Assert.True(animator.GetBool("Climbing"));
            Assert.True(Scene.Until(() => ai.transform.position.y > 4.8f, 2f));
            // the climb animation's step events carry it along the ceiling until the player is below it
            for (int step = 0; step < 10 && Airborne(ai.SoundObjects[0]) != 1f; step++)
            {
                // StepMovement is called directly here, and the loop is capped at 10 steps of 0.3
                // s so a digger that never drops fails the assert.
                ai.StepMovement();
                EngineLoop.Run(0.3f);
            }
            Assert.Equal(1f, Airborne(ai.SoundObjects[0]));
        }

        /// <summary>
        /// With DetectRadius 10, the player at x = 15 is out of range, and after 1 s the digger
        /// still hangs at y = 5.5 with ClimbValue 0. At x = 6 the player is in range and ClimbValue
        /// goes to 1. A hit then plays emitter 4 and drops the digger below y = 4. ClimbValue goes
        /// to 2 and back to 1 as it returns above y = 4.8, and Airborne stays 0, so this fall is
        /// not its attack drop.
        /// </summary>
        [Fact]
        public void AccountsDiggerWaitsForThePlayerInRangeAndAHitOnTheCeilingDropsItUntilItClimbsBack()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(15f, 0f));
            TCM_018AccountsDiggerAI ai = Digger();
            // These fields are set after spawning, so they take effect from the first step onward.
            ai.DetectRadius = 10f;
            ai.ClimbGetHitRecoverDuration = 0.4f;
            var animator = ai.GetComponent<Animator>();
            EngineLoop.Run(1f);
            Assert.Equal(5.5f, ai.transform.position.y, 0.05f);
            Assert.Equal(0f, animator.GetFloat("ClimbValue"));

            player.transform.position = new Vector3(6f, 0.5f);
            Assert.True(Scene.Until(() => animator.GetFloat("ClimbValue") == 1f, 0.5f));
            // Zero invincibility and flicker times let this single hit register at once.
            HealthOf(ai).Damage(1, player.gameObject, 0f, 0f);
            Assert.True(ai.SoundObjects[4].IsPlaying());
            Assert.True(Scene.Until(() => ai.transform.position.y < 4f, 1f));
            Assert.True(Scene.Until(() => animator.GetFloat("ClimbValue") == 2f, 1f));
            Assert.True(Scene.Until(() => animator.GetFloat("ClimbValue") == 1f, 1f));
            Assert.True(ai.transform.position.y > 4.8f);
            Assert.Equal(0f, Airborne(ai.SoundObjects[0]));
        }

        /// <summary>
        /// The digger is activated after two steps and deactivated after half a second. The player
        /// is then placed straight below it. Two seconds later the digger must still hang at y =
        /// 5.5 and the player must have full health.
        /// </summary>
        [Fact]
        public void AccountsDiggerDeactivatedStaysOnTheCeiling()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(15f, 0f));
            TCM_018AccountsDiggerAI ai = Digger();
            // StartActivated is set after the enemy is built, which is why the explicit Activate
            // two steps later is needed.
            ai.StartActivated = false;
            ai.DetectRadius = 10f;
            EngineLoop.Step(2);
            ai.Activate();
            EngineLoop.Run(0.5f);
            ai.Deactivate();
            // The player lines up with the digger's current x, so only the deactivation keeps it
            // from dropping.
            player.transform.position = new Vector3(ai.transform.position.x, 0.5f);
            EngineLoop.Run(2f);
            Assert.Equal(5.5f, ai.transform.position.y, 0.05f);
            Assert.Equal(HealthOf(player).InitialHealth, HealthOf(player).CurrentHealth);
        }

        /// <summary>
        /// Builds a boulder spawner 10 units up at the given x, whose Destination child sits 10
        /// below it, at ground height. A boulder from it is therefore expected to fall straight
        /// down and keep its spawner's x, which is what the boss test collects.
        /// </summary>
        static TCM_ProjectileSpawner Spawner(float x)
        {
            var spawner = new GameObject("Spawner").AddComponent<TCM_ProjectileSpawner>();
            spawner.transform.position = new Vector3(x, 10f);
            spawner.ProjectilePrefab = Scene.Prefab("Boulder").AddComponent<PathedProjectile>();
            spawner.SpawnPoint = spawner.transform;
            spawner.DestinationPoint = Scene.Child(spawner, "Destination", new Vector2(0f, -10f)).transform;
            return spawner;
        }

        /// <summary>Boss Evan in its arena: the paper pile on the left, boulder spawners above, the orchestra's spawner far right,
        /// the moving platform and its two ends; the player (with 100 health) at x = -4. It waits for Activate().</summary>
        static TCM_013BossEvanAI Evan()
        {
            Scene.Floor();
            Scene.Player(new Vector2(-4f, 0f), go => go.GetComponent<Health>().InitialHealth = 100);
            // The tag is set on the block itself, so it is a tagged object in the scene for the
            // boss's dash to hit.
            Scene.Block(new Vector2(-12f, 1f), new Vector2(1f, 2f), "Paper Pile").tag = "Paper Pile";
            // Element 0 is the platform and elements 1 and 2 are its ends at x = 60 and x = 80,
            // both at y = 25, so the order of the list matters.
            var platforms = new List<GameObject> { new GameObject("Platform"), Scene.Point(60f, 25f).gameObject, Scene.Point(80f, 25f).gameObject };
            TCM_ProjectileSpawner orchestra = Spawner(20f);
            return Scene.Enemy<TCM_013BossEvanAI>(new Vector2(0f, 0f), e =>
            {
                e.StartActivated = false;
                e.PlatformList = platforms;
                e.IdleDuration = 0.3f;
                // The teleport points at (-10, 3) and (10, 3) are the only spots listed; the
                // defeat test expects the boss to finish at x = 10.
                e.TeleportPoints = new List<Transform> { Scene.Point(-10f, 3f), Scene.Point(10f, 3f) };
                e.TeleportDisappearDelay = e.TeleportWaitDelay = e.TeleportAppearDelay = 0.1f;
                e.TeleportFxPrefab = e.SplashFxPrefab = e.SplashWarningPrefab = Scene.Prefab("Fx");
                e.LoosePaperEffect = Scene.Child(e, "Paper").AddComponent<ParticleSystem>();
                // Four boulder spawners sit at x = -6, -2, 2 and 12, and the orchestra's spawner
                // is separate at x = 20.
                e.BoulderSpawners = new List<TCM_ProjectileSpawner> { Spawner(-6f), Spawner(-2f), Spawner(2f), Spawner(12f) };
                e.SummonAmount = 3;
                e.SummonInterval = 0.1f;
                e.FindGroundMask = Scene.Platforms;
                e.DiveStartPoint = Scene.Point(0f, 8f);
                e.DiveDownDelay = e.DiveSwimDuration = e.DiveJumpDelay = e.DiveCooldown = 0.1f;
                e.DiveJumpAmount = 1;
                e.DiveJumpSpeed = e.FinalDiveUpSpeed = 50f;
                e.FinalDiveUpHeight = 10f;
                e.Diving = Scene.Child(e, "Diving").AddComponent<Cinemachine.CinemachineImpulseSource>();
                e.Splash = Scene.Child(e, "Splash").AddComponent<Cinemachine.CinemachineImpulseSource>();
                e.DashStartPoint = Scene.Point(8f, 0.5f);
                e.EnterExitPipeDelay = e.DashCooldown = 0.1f;
                e.DashVFX = Scene.Child(e, "Dash Vfx");
                // After three actions the orchestra wave starts, firing its single spawner after
                // 0.1 s.
                e.ActionsCountToTriggerOrchestra = 3;
                e.OrchestraStartDelay = e.OrchestraCooldown = 0.1f;
                e.OrchestraStandPoint = Scene.Point(0f, 6f);
                e.OrchestraEventSequence.Add(new TCM_013BossEvanAI.OrchestraWaveInfo { Spawners = new[] { orchestra }, SpawnDelays = new[] { 0.1f } });
                e.SummonAnim = "Summon";
                e.DiveAnim = "Dive";
                e.DashAnim = "Dash";
                e.OrchestraAnim = "Orchestra";
                e.SoundObjects = Scene.Emitters(e, 8);
            });
        }

        /// <summary>
        /// Before Activate the boss's sprite is hidden and TornadoState is 2. The loop then runs
        /// for up to 2400 steps, until all five behaviours have been seen and an orchestra boulder
        /// has appeared at x = 20. Every boulder must have an x among -6, -2, 2 and 20, so the
        /// spawner at x = 12 is expected never to fire in this run. The camera impulses, the dash
        /// VFX, platform movement and player damage must all have happened.
        /// </summary>
        [Fact]
        public void BossEvanTeleportsSummonsBouldersDivesDashesIntoThePaperPileAndPlaysTheOrchestra()
        {
            TCM_013BossEvanAI ai = Evan();
            Character player = LevelManager.Instance.Players[0];
            List<GameObject> platforms = ai.PlatformList;
            var animator = ai.GetComponent<Animator>();
            EngineLoop.Run(0.5f);
            Assert.False(ai.GetComponent<SpriteRenderer>().enabled);
            Assert.Equal(2, animator.GetInteger("TornadoState"));

            ai.Activate();
            var boulderXs = new HashSet<float>();
            var seen = new HashSet<string>();
            bool dashVfx = false, platformMoved = false;
            for (int frame = 0; frame < 60 * 40 && (seen.Count < 5 || !boulderXs.Contains(20f)); frame++)
            {
                EngineLoop.Step();
                // Positions are collected every frame, so a boulder anywhere on its straight fall
                // adds its spawner's x.
                foreach (PathedProjectile boulder in UnityEngine.Object.FindObjectsOfType<PathedProjectile>()) boulderXs.Add(boulder.transform.position.x);
                foreach (string move in new[] { "Summon", "Dive", "Dash", "Orchestra" }) if (animator.GetBool(move)) seen.Add(move);
                // Stuck counts only while emitter 6 is also playing, which separates it from other
                // uses of that animator flag.
                if (animator.GetBool("Stuck") && ai.SoundObjects[6].IsPlaying()) seen.Add("Stuck");
                dashVfx |= ai.DashVFX.activeSelf;
                // 70 is the midpoint between the platform's two ends at 60 and 80.
                platformMoved |= platforms[0].transform.position != new Vector3(70f, 25f);
            }

            Assert.Equal(5, seen.Count);
            Assert.Subset(new HashSet<float> { -6f, -2f, 2f, 20f }, boulderXs);
            Assert.Contains(20f, boulderXs);
            Assert.NotEmpty(ai.Diving.GeneratedImpulses);
            Assert.NotEmpty(ai.Splash.GeneratedImpulses);
            Assert.True(dashVfx);
            Assert.True(platformMoved);
            Assert.True(HealthOf(player).CurrentHealth < 100);
        }

        /// <summary>
        /// Death clean-up is turned off so the boss object survives the 1000 damage. The hit,
        /// during a dash, silences emitter 0 and turns off the paper emission and the dash VFX in
        /// the same frame. After that the boss's x stays fixed. Calling TCM_TeleportEnd then leads
        /// to DeathStuck at (10, 0.5): the teleport point at (10, 3) brought down to floor height.
        /// </summary>
        [Fact]
        public void BossEvanDefeatedStopsItsDashAndItsEndingDropsItOnTheGround()
        {
            TCM_013BossEvanAI ai = Evan();
            Health health = HealthOf(ai);
            health.DestroyOnDeath = health.CollisionsOffOnDeath = false;
            EngineLoop.Step(2);
            ai.Activate();
            Assert.True(Scene.Until(() => ai.DashVFX.activeSelf, 3f));
            // The dash is checked through its sound, the loose-paper emission and the VFX, which
            // the defeat must all switch off.
            Assert.True(ai.SoundObjects[0].IsPlaying() && ai.LoosePaperEffect.emission.enabled);

            health.Damage(1000, LevelManager.Instance.Players[0].gameObject, 0f, 0f);
            Assert.False(ai.SoundObjects[0].IsPlaying() || ai.LoosePaperEffect.emission.enabled || ai.DashVFX.activeSelf);
            EngineLoop.Run(1f);
            // The first second lets any leftover motion settle, and the second must leave x
            // unchanged to the last bit.
            float x = ai.transform.position.x;
            EngineLoop.Run(1f);
            Assert.Equal(x, ai.transform.position.x);

            // TCM_TeleportEnd is called directly, as an animation event would call it, to start
            // the defeated ending.
            ai.TCM_TeleportEnd();
            Assert.True(Scene.Until(() => ai.GetComponent<Animator>().GetBool("DeathStuck"), 3f));
            Assert.Equal(new Vector3(10f, 0.5f), ai.transform.position);
        }
    }
}
