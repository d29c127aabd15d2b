/*
 * Tests for several enemy and boss AI components, each run in a small scene. Each test builds its
 * floor, blocks and player, spawns one enemy whose fields are set in a callback, then advances the
 * engine loop and checks animator booleans, positions, rotations, sound emitters, feedback play
 * counts and spawned clones. The shared helpers attach a gun, count feedback plays, build
 * projectile spawners, count clones and check distances. Two builders set up the boss scenes
 * shared by their pair of tests. The waits inside each test are chained, so each assertion depends
 * on the state the previous wait reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using SyviNo;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Enemies, third batch: 023 boss Nadia, 024 Factory Worker, 025 Mechanic, 026 Fart Colleague,
    /// 027 Mad Scientist, 029 boss Boba, 030 Centaur.</summary>
    public class Enemies14Tests : EngineTest
    {
        /// <summary>
        /// Arms the AI with a weapon that fires TCM_Projectile shots. Tests that assert a
        /// Projectile exists rely on it, and the enemies built without it never shoot.
        /// </summary>
        static void Gun(Component ai)
        {
            ai.gameObject.AddComponent<CharacterHandleWeapon>().InitialWeapon = Scene.Gun(Scene.Shot<TCM_Projectile>());
        }

        /// <summary>An MMFeedbacks on its own object whose one entry counts its plays.</summary>
        static MMFeedbacks Feedback(Component owner, string name)
        {
            GameObject go = Scene.Child(owner, name);
            // The counting entry sits on the same object as the MMFeedbacks, which is where Plays
            // later finds it with GetComponent.
            go.AddComponent<Counted>();
            return go.AddComponent<MMFeedbacks>();
        }

        /// <summary>
        /// Feedback entry that only increments Plays each time it plays. The count is never reset,
        /// so a test reads running totals, such as the Mechanic's launches reaching 1, 2, 3 and
        /// then 4.
        /// </summary>
        class Counted : MMFeedback
        {
            public int Plays;
            protected override void CustomPlayFeedback(Vector3 position, Vector3 scaling, float attenuation = 1f) { Plays++; }
        }

        /// <summary>
        /// Only works on feedbacks built by Feedback; on any other MMFeedbacks, GetComponent
        /// returns null and reading Plays throws.
        /// </summary>
        static int Plays(MMFeedbacks feedbacks) { return feedbacks.GetComponent<Counted>().Plays; }

        /// <summary>A projectile spawner on a child of the owner, shooting from and toward points given from the owner.</summary>
        static TCM_ProjectileSpawner Spawner(Component owner, string name, PathedProjectile prefab, Vector2 from, Vector2 to, float speed = 10f)
        {
            var spawner = Scene.Child(owner, name).AddComponent<TCM_ProjectileSpawner>();
            spawner.ProjectilePrefab = prefab;
            // The spawn and destination points are children of the spawner, so each spawner's from
            // and to vectors sit relative to the spawner object rather than to world space.
            spawner.SpawnPoint = Scene.Child(spawner, "Spawn", from).transform;
            spawner.DestinationPoint = Scene.Child(spawner, "Destination", to).transform;
            spawner.ProjectileSpeed = speed;
            // Every spawner built here fires at the same 0.2 s interval; only its speed varies.
            spawner.SpawnInterval = 0.2f;
            return spawner;
        }

        static PathedProjectile Pathed(string name) { return Scene.Prefab(name).AddComponent<PathedProjectile>(); }

        /// <summary>
        /// Unity names instantiated copies with a "(Clone)" suffix, so the prefab itself is never
        /// counted. For example, Count("Shard") counts only the fired "Shard(Clone)" objects.
        /// Inactive objects are also left out, because the plain FindObjectsOfType call skips them.
        /// </summary>
        static int Count(string name) { return UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == name + "(Clone)"); }

        static void Near(Vector2 expected, Component c, float tolerance = 0.3f)
        {
            // The comparison is 2D and strict, so z is ignored and a distance equal to the
            // tolerance fails. The message reports where the object actually was.
            Assert.True(Vector2.Distance(expected, c.transform.position) < tolerance, $"{c.name} at {c.transform.position}, not {expected}");
        }

        static Animator Anim(Component c) { return c.GetComponent<Animator>(); }


        [Fact]
        public void FactoryWorkerRunsThrowsABottleReloadsAndTeleportsAwayFromThePlayer()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(10f, 0f));
            // The player stands at x = 10 within DetectRadius 15 of the worker at 0, so the worker
            // engages at once. ShootDistance 4 makes it stop to throw about 4 units short, which
            // is the 5.5–7 range checked below.
            var worker = Scene.Enemy<TCM_024FactoryWorkerAI>(Vector2.zero, ai =>
            {
                ai.TargetLayer = Scene.PlayerMask;
                ai.DetectRadius = 15f;
                ai.IdleDuration = 0.5f;
                ai.ShootDistance = 4f;
                // Chained assignment gives ReloadDuration and DelayBeforeTeleport the same 0.5 s.
                ai.ReloadDuration = ai.DelayBeforeTeleport = 0.5f;
                ai.TeleportDuration = 0.3f;
                ai.HideDuration = 0.5f;
                ai.TeleportPoints = new[] { Scene.Point(-12f, 0.5f), Scene.Point(25f, 0.5f) };
                ai.SoundObjects = Scene.Emitters(ai, 1);
                Gun(ai);
            });
            int health = player.GetComponent<Health>().CurrentHealth;

            Assert.True(Scene.Until(() => Anim(worker).GetBool("ThrowBottle")));
            Assert.InRange(worker.transform.position.x, 5.5f, 7f);
            // The throw is triggered by calling ShootBottle directly once the animation flag is
            // set. After half a second the worker must have moved back more than 0.5 units and the
            // player must have lost exactly one health.
            worker.ShootBottle();
            float x = worker.transform.position.x;
            EngineLoop.Run(0.5f);
            Assert.True(worker.transform.position.x < x - 0.5f);
            Assert.Equal(health - 1, player.GetComponent<Health>().CurrentHealth);

            Assert.True(Scene.Until(() => Anim(worker).GetBool("Reload")));
            Assert.True(worker.SoundObjects[0].IsPlaying());
            Assert.True(Scene.Until(() => Anim(worker).GetBool("Teleport")));
            Assert.True(Scene.Until(() => !worker.GetComponent<SpriteRenderer>().enabled, 1f));
            Assert.True(Scene.Until(() => worker.GetComponent<SpriteRenderer>().enabled, 1f));
            // Of the two teleport points, -12 is 22 units from the player and 25 is 15 units away,
            // so the worker lands at the farther one.
            Assert.Equal(-12f, worker.transform.position.x, 0.1f);
        }

        [Fact]
        public void FactoryWorkerStaysPutWhileDeactivatedAndTeleportsAtALedgeInsteadOfFalling()
        {
            // Two 10-wide floor blocks span x -5..5 and 15..25, leaving a gap from 5 to 15 between
            // the worker at 0 and the player at 18.
            Scene.Block(new Vector2(0f, -0.5f), new Vector2(10f, 1f));
            Scene.Block(new Vector2(20f, -0.5f), new Vector2(10f, 1f));
            Scene.Player(new Vector2(18f, 0f));
            var worker = Scene.Enemy<TCM_024FactoryWorkerAI>(Vector2.zero, ai =>
            {
                ai.TargetLayer = Scene.PlayerMask;
                ai.DetectRadius = 25f;
                ai.IdleDuration = 0f;
                ai.ShootDistance = 4f;
                ai.TeleportPoints = new[] { Scene.Point(-3f, 0.5f), Scene.Point(16f, 0.5f) };
                ai.SoundObjects = Scene.Emitters(ai, 1);
            });
            EngineLoop.Step(2);
            // Deactivating after two steps must freeze the worker for a full second at its start x
            // of 0.
            worker.Deactivate();
            EngineLoop.Run(1f);
            Assert.Equal(0f, worker.transform.position.x, 0.01f);

            worker.Activate();
            Assert.True(Scene.Until(() => Anim(worker).GetBool("Teleport"), 2f));
            // The teleport must start at x 2–4.5, before the ledge at x = 5, rather than the
            // worker running off it. It then ends past x = -2, near the -3 point, which lies 21
            // units from the player, while the point at 16 lies only 2 away.
            Assert.InRange(worker.transform.position.x, 2f, 4.5f);
            Assert.True(Scene.Until(() => worker.transform.position.x < -2f));
            Assert.Equal(0.5f, worker.transform.position.y, 0.05f);
        }

        [Fact]
        public void CentaurRunsAwayShootingThenJumpsAtThePlayer()
        {
            Scene.Floor();
            Scene.Player(Vector2.zero);
            // The centaur starts 3 units right of the player, inside DetectPlayerRadius 10, so it
            // engages without idling (IdleDuration 0).
            var centaur = Scene.Enemy<TCM_030CentaurAI>(new Vector2(3f, 0f), ai =>
            {
                ai.TargetLayer = Scene.PlayerMask;
                ai.DetectPlayerRadius = 10f;
                ai.IdleDuration = 0f;
                ai.WalkFrontSpeed = 6f;
                ai.DistanceFromPlayerTrigger = 8f;
                ai.DurationInBetweenShots = 0.5f;
                ai.ShootDuration = 0.3f;
                ai.JumpDelay = 0.3f;
                ai.JumpSpeed = 10f;
                ai.SoundObjects = Scene.Emitters(ai, 5);
                ai.gameObject.AddComponent<CharacterJump>();
                Gun(ai);
            });

            // While fleeing, the centaur must shoot with TurnForward set, be past x = 4 and have
            // emitter 4 playing. A few steps later, a fired Projectile must exist.
            Assert.True(Scene.Until(() => Anim(centaur).GetBool("Shoot")));
            Assert.True(Anim(centaur).GetBool("TurnForward"));
            Assert.True(centaur.transform.position.x > 4f);
            Assert.True(centaur.SoundObjects[4].IsPlaying());
            EngineLoop.Step(3);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<Projectile>());

            // Emitter 1's "Airborne" parameter flags the jump. The jump must begin past
            // DistanceFromPlayerTrigger 8, with the centaur facing left toward the player.
            Assert.True(Scene.Until(() => Scene.Param(centaur.SoundObjects[1], "Airborne") == 1f));
            float x = centaur.transform.position.x;
            Assert.True(x > 8f && Anim(centaur).GetBool("Jump"));
            Assert.False(centaur.GetComponent<Character>().IsFacingRight);
            EngineLoop.Step(10);
            Assert.True(centaur.transform.position.y > 1f);
            Assert.True(Scene.Until(() => Scene.Param(centaur.SoundObjects[1], "Airborne") == 0f));
            // After landing, the centaur must have travelled more than 2 units back toward the
            // player and then play TurnBack.
            Assert.True(centaur.transform.position.x < x - 2f);
            Assert.True(Scene.Until(() => Anim(centaur).GetBool("TurnBack"), 1f));
        }

        [Fact]
        public void CentaurSleepsWhileThePlayerIsFarAndJumpsBackBeforeAWallAhead()
        {
            Scene.Floor();
            // This 1-wide wall centred at x = 9 has its near face at 8.5.
            Scene.Block(new Vector2(9f, 2f), new Vector2(1f, 4f), "Wall");
            // The player at -20 is 23 units from the centaur, beyond DetectPlayerRadius 10. The
            // centaur therefore stays exactly at x = 3 for the first second.
            Character player = Scene.Player(new Vector2(-20f, 0f));
            var centaur = Scene.Enemy<TCM_030CentaurAI>(new Vector2(3f, 0f), ai =>
            {
                ai.TargetLayer = Scene.PlayerMask;
                ai.DetectPlayerRadius = 10f;
                ai.IdleDuration = 0f;
                ai.WallHoleDetectDistance = 1f;
                ai.WalkFrontSpeed = 6f;
                ai.DurationInBetweenShots = 5f;
                ai.JumpSpeed = 10f;
                ai.SoundObjects = Scene.Emitters(ai, 5);
                ai.gameObject.AddComponent<CharacterJump>();
            });
            EngineLoop.Run(1f);
            Assert.Equal(3f, centaur.transform.position.x, 0.01f);

            player.transform.position = new Vector3(0f, 0.5f);
            // Once the player is moved 3 units away, the centaur runs right and jumps at x
            // 6.5–7.5, short of the wall face. It lands back below x = 2.
            Assert.True(Scene.Until(() => Anim(centaur).GetBool("Jump")));
            Assert.InRange(centaur.transform.position.x, 6.5f, 7.5f);
            Assert.True(Scene.Until(() => Scene.Param(centaur.SoundObjects[1], "Airborne") == 1f, 1f));
            Assert.True(Scene.Until(() => Scene.Param(centaur.SoundObjects[1], "Airborne") == 0f));
            Assert.True(centaur.transform.position.x < 2f);
        }

        [Fact]
        public void MadScientistFliesItsRouteDropsAPotionOnThePlayerThenLandsAndGoesDown()
        {
            Scene.Floor();
            Scene.Player(Vector2.zero);
            var scientist = Scene.Enemy<TCM_027MadScientistAI>(new Vector2(-6f, 4.5f), ai =>
            {
                ai.TargetLayer = Scene.PlayerMask;
                ai.DetectRadius = 10f;
                // The flight route runs from x -6 to 6 at height 5, which passes directly over the
                // player at x = 0.
                ai.FlightPoints = new[] { Scene.Point(-6f, 5f), Scene.Point(6f, 5f) };
                ai.FlightDuration = 4f;
                ai.ShootCD = 0.5f;
                ai.HoldAfterShootDuration = 0.3f;
                ai.TurnDuration = 0.2f;
                // The field name landingPoints is lower-case here, unlike the other fields.
                ai.landingPoints = new[] { Scene.Point(3f, 3f) };
                ai.SoundObjects = Scene.Emitters(ai, 5);
                ai.gameObject.AddComponent<CharacterFly>().AlwaysFlying = true;
                Gun(ai);
            });

            // The potion is fired when the scientist is within 0.6 of x = 0, above the player,
            // with emitters 1 and 4 both playing.
            Assert.True(Scene.Until(() => Anim(scientist).GetBool("Shoot")));
            Assert.Equal(0f, scientist.transform.position.x, 0.6f);
            Assert.True(scientist.SoundObjects[1].IsPlaying() && scientist.SoundObjects[4].IsPlaying());
            EngineLoop.Step(3);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<Projectile>());

            // The turn happens at the far end of the route, x = 6, with emitter 2 playing.
            Assert.True(Scene.Until(() => Anim(scientist).GetBool("Turn")));
            Assert.Equal(6f, scientist.transform.position.x, 0.6f);
            Assert.True(scientist.SoundObjects[2].IsPlaying());

            // On descent, emitter 1 has stopped and emitter 0 is playing at the single landing
            // point, x = 3. Within 0.6 s it must reach floor height 0.5.
            Assert.True(Scene.Until(() => Anim(scientist).GetBool("Down")));
            Assert.False(scientist.SoundObjects[1].IsPlaying());
            Assert.True(scientist.SoundObjects[0].IsPlaying());
            Assert.Equal(3f, scientist.transform.position.x, 0.1f);
            EngineLoop.Run(0.6f);
            Assert.Equal(0.5f, scientist.transform.position.y, 0.05f);
        }

        [Fact]
        public void FartColleagueFartsAlongTheFloorAndCrawlsUpOverAndDownAWall()
        {
            Scene.Floor();
            // The wall spans x 3..5 and y 0..4, so the climb path is known: the near face at x 3,
            // the top at y 4 and the far face at x 5.
            Scene.Block(new Vector2(4f, 2f), new Vector2(2f, 4f), "Wall");
            Scene.Player(new Vector2(-3f, 0f));
            var colleague = Scene.Enemy<TCM_026FartColleagueAI>(Vector2.zero, ai =>
            {
                ai.TargetLayer = Scene.PlayerMask;
                ai.GroundLayer = Scene.Platforms;
                ai.CornerRaycastDistance = 0.5f;
                ai.DownFrontRaycastDistance = 1f;
                // The underscore-named field is set directly to 20 s for this test.
                ai._ridingDuration = 20f;
                ai.SoundObjects = Scene.Emitters(ai, 2);
                ai.gameObject.AddComponent<CharacterFly>();
                Gun(ai);
            });
            FMODUnity.StudioEventEmitter fart = colleague.SoundObjects[1];

            Assert.True(Scene.Until(() => Anim(colleague).GetBool("Turn")));
            // The colleague turns at x = 2.5, which is CornerRaycastDistance 0.5 short of the wall
            // face at x = 3. The fart emitter's "Turning" parameter is 1 during the turn and
            // returns to 0 once the 90° rotation is done.
            Assert.Equal(2.5f, colleague.transform.position.x, 0.05f);
            Assert.Equal(1f, Scene.Param(fart, "Turning"));
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<Projectile>());
            Assert.True(Scene.Until(() => !Anim(colleague).GetBool("Turn"), 1f));
            Assert.Equal(90f, colleague.transform.eulerAngles.z, 0.5f);
            Assert.True(fart.IsPlaying() && Scene.Param(fart, "Turning") == 0f);

            // it climbs the wall's face: x held there while y rises, not lifted onto the top
            Assert.True(Scene.Until(() => colleague.transform.position.y > 2f, 1f));
            Assert.InRange(colleague.transform.position.y, 2f, 2.2f);
            Assert.Equal(2.5f, colleague.transform.position.x, 0.05f);
            // The rotation goes back to about 0° at the top, y 4.4–5, just above the wall top at
            // 4. The colleague stays at x 2.5 until then, and the test checks that it holds this
            // height while crossing to x > 4.5.
            Assert.True(Scene.Until(() => colleague.transform.eulerAngles.z < 1f));
            Assert.Equal(2.5f, colleague.transform.position.x, 0.05f);
            Assert.InRange(colleague.transform.position.y, 4.4f, 5f);
            Assert.True(Scene.Until(() => colleague.transform.position.x > 4.5f, 1f));
            Assert.InRange(colleague.transform.position.y, 4.4f, 5f);
            // The rotation reaches 270° just past the far face, x 5.4–5.8. The colleague then
            // descends that face with x unchanged and turns again on reaching the floor at y 0.5.
            Assert.True(Scene.Until(() => Mathf.Abs(colleague.transform.eulerAngles.z - 270f) < 0.5f));
            Assert.InRange(colleague.transform.position.x, 5.4f, 5.8f);
            EngineLoop.Run(0.5f);
            Assert.InRange(colleague.transform.position.x, 5.4f, 5.8f);
            Assert.True(colleague.transform.position.y < 3.5f);
            Assert.True(Scene.Until(() => Anim(colleague).GetBool("Turn"), 1f));
            Assert.Equal(0.5f, colleague.transform.position.y, 0.05f);
        }

        [Fact]
        public void MechanicFliesUpAboveThePlayerDiveKicksItAndLandsAfterItsKicks()
        {
            Scene.Floor();
            Character player = Scene.Player(Vector2.zero);
            // The mechanic starts 5 units left of the player and within DetectRadius 12.
            // NumbersOfKick 2 limits it to two dives on the player before it heads to the single
            // LandingLocale at x = -10.
            var mechanic = Scene.Enemy<TCM_025MechanicAI>(new Vector2(-5f, 0f), ai =>
            {
                ai.TargetLayer = Scene.PlayerMask;
                ai.GroundLayer = Scene.Platforms;
                ai.DetectRadius = 12f;
                ai.OffsetPlayerTarget = new Vector3(0f, 6f);
                ai.DetectOffset = new Vector2(1.5f, 3f);
                ai.FlyHeight = 3f;
                ai.IdleDuration = 0.5f;
                ai.SteerInfluence = 30f;
                ai.NumbersOfKick = 2;
                ai.LandingLocale = new[] { Scene.Point(-10f, 0.5f) };
                ai.LaunchFeedback = Feedback(ai, "Launch");
                ai.LandingFeedback = Feedback(ai, "Landing");
                ai.SoundObjects = Scene.Emitters(ai, 2);
                ai.gameObject.AddComponent<CharacterFly>();
                TCM_CharacterMeleeAttack kick = Scene.Melee(ai.gameObject, Scene.PlayerMask);
                // The damage area sits 0.8 below the body and stays active for 2 s, so the dive
                // itself carries the hit down onto the player.
                kick.DamageArea.transform.localPosition = new Vector2(0f, -0.8f);
                kick.ActiveDuration = 2f;
            });
            FMODUnity.StudioEventEmitter engine = mechanic.SoundObjects[0];
            int health = player.GetComponent<Health>().CurrentHealth;

            Assert.True(Scene.Until(() => Plays(mechanic.LaunchFeedback) == 1));
            // During the climb, the engine emitter's "Airborne" and "Charging" parameters are both
            // 1. "Airborne" drops to 0 once the body tilts for the dive. "Charging" drops to 0
            // after the landing that hurts the player.
            Assert.True(engine.IsPlaying() && Scene.Param(engine, "Airborne") == 1f && Scene.Param(engine, "Charging") == 1f);
            Assert.True(Scene.Until(() => Anim(mechanic).GetBool("KickStart")));
            Assert.Equal(0f, mechanic.transform.position.x, 1.5f);
            Assert.True(mechanic.transform.position.y > 3.5f);
            Assert.True(Scene.Until(() => mechanic.transform.eulerAngles.z != 0f, 1f));
            Assert.Equal(0f, Scene.Param(engine, "Airborne"));
            Assert.True(Scene.Until(() => Plays(mechanic.LandingFeedback) == 1, 2f));
            Assert.Equal(0f, mechanic.transform.position.x, 0.8f);
            Assert.True(player.GetComponent<Health>().CurrentHealth < health);
            Assert.Equal(0f, Scene.Param(engine, "Charging"));

            // The second launch starts upright from where it landed, near x = 0.
            Assert.True(Scene.Until(() => Plays(mechanic.LaunchFeedback) == 2));
            Assert.Equal(0f, mechanic.transform.eulerAngles.z);
            // it relaunches back up the way it dived
            Assert.True(Scene.Until(() => mechanic.transform.position.y > 1.5f, 1f));
            Assert.Equal(0f, mechanic.transform.position.x, 0.5f);
            Assert.True(Scene.Until(() => Plays(mechanic.LandingFeedback) == 2));
            // The third launch follows the two landings and is the trip to the landing point. It
            // must kick near x = -10 and settle there grounded and upright.
            Assert.True(Scene.Until(() => Plays(mechanic.LaunchFeedback) == 3));
            Assert.True(Scene.Until(() => Anim(mechanic).GetBool("KickStart") && mechanic.transform.position.x < -8.5f));
            Assert.True(Scene.Until(() => mechanic.IsGrounded() && mechanic.transform.eulerAngles.z == 0f));
            Assert.Equal(-10f, mechanic.transform.position.x, 1.5f);

            // deactivated in flight, it comes down and launches no more
            player.transform.position = new Vector3(-6f, 0.5f);
            Assert.True(Scene.Until(() => Plays(mechanic.LaunchFeedback) == 4 && mechanic.transform.position.y > 2f));
            mechanic.Deactivate();
            EngineLoop.Run(2f);
            Assert.True(mechanic.IsGrounded());
            Assert.Equal(4, Plays(mechanic.LaunchFeedback));
        }

        /// <summary>
        /// Ice blocks and the second test's extra weight share this layer, and it is the only layer
        /// in the scales' WeightLayer mask: 1 &lt;&lt; 10 = 1024.
        /// </summary>
        const int IceLayer = 10;

        /// <summary>Boss Nadia over a floor, with weighing scales of two pans (at x = -6 and 6) and the story ice.</summary>
        static TCM_023BossNadiaAI Nadia(out TCM_WeighingScalesPlatform scales)
        {
            Scene.Floor();
            var scalesObject = new GameObject("Weighing Scales");
            // The out parameter cannot be used inside the configuration lambda, so the scales are
            // also kept in a local that the lambda captures.
            var weighing = scales = scalesObject.AddComponent<TCM_WeighingScalesPlatform>();
            // Each pan is 3 wide and 0.5 tall, centred at y = 1, so its top surface is at y =
            // 1.25.
            weighing.LeftPan = Scene.Block(new Vector2(-6f, 1f), new Vector2(3f, 0.5f), "Left Pan").GetComponent<BoxCollider2D>();
            weighing.RightPan = Scene.Block(new Vector2(6f, 1f), new Vector2(3f, 0.5f), "Right Pan").GetComponent<BoxCollider2D>();
            weighing.WeightLayer = 1 << IceLayer;
            GameObject ice = Scene.Prefab("Ice Block");
            ice.layer = IceLayer;
            Scene.Child(ice.transform, "Bottom");
            ice.AddComponent<TCM_IceBlock>().GroundedLayerMask = Scene.Platforms;
            ice.GetComponent<TCM_IceBlock>().GroundedRaycastLength = 0.1f;

            return Scene.Enemy<TCM_023BossNadiaAI>(new Vector2(0f, 6f), ai =>
            {
                // With StartActivated off, the boss waits for an explicit Activate call. The tests
                // first step a few frames, then call it.
                ai.StartActivated = false;
                ai.TargetLayer = Scene.PlayerMask;
                ai.PlatformLayer = Scene.Platforms;
                ai.CenterPoint = Scene.Point(0f, 6f);
                ai.LeftPoint = Scene.Point(-8f, 6f);
                ai.RightPoint = Scene.Point(8f, 6f);
                ai.MaximumHeightPoint = Scene.Point(0f, 10f);
                ai.IdleDuration = 0.5f;
                ai.SocialDistanceRange = 7f;
                ai.SideDetectionRange = 2f;
                ai.BackawaySpeed = ai.ForwardSpeed = 10f;
                ai.WeighingScales = weighing;
                ai.LeftIceBlockSpawnPoint = Scene.Point(-6f, 6f);
                ai.RightIceBlockSpawnPoint = Scene.Point(6f, 6f);
                ai.ShootIceBlockCooldown = 0.5f;
                // The ice block drops straight down from 1.5 below the hand at speed 3.
                ai.IceBlockSpawner = Spawner(ai, "Ice Hand", ice.GetComponent<PathedProjectile>(), new Vector2(0f, -1.5f), new Vector2(0f, -30f), 3f);
                GameObject gunHand = Scene.Child(ai, "Gun Hand");
                // The shard and wave guns share the "Gun Hand" child, whose rotation the first
                // boss test watches while shots are fired.
                ai.IceShardSpawner = Spawner(gunHand.transform, "Shard Gun", Pathed("Shard"), Vector2.right, new Vector2(30f, 0f));
                ai.IceWaveSpawner = Spawner(gunHand.transform, "Wave Gun", Pathed("Wave"), Vector2.right, new Vector2(30f, 0f));
                ai.ShootIceShardDuration = 1f;
                ai.ShootRotationSpeed = 90f;
                ai.ShootRotationWaveSpeed = 120f;
                ai.JumpToDiveSmashDelay = ai.DiveSmashCooldown = 0.3f;
                ai.LeftShockwaveSpawner = Spawner(ai, "Left Shockwave", Pathed("Shockwave"), new Vector2(0f, -0.3f), new Vector2(-30f, -0.3f));
                ai.RightShockwaveSpawner = Spawner(ai, "Right Shockwave", Pathed("Shockwave"), new Vector2(0f, -0.3f), new Vector2(30f, -0.3f));
                ai.IceShards = Scene.Prefab("Ice Shards");
                ai.EffectDive = Scene.Child(ai, "Dive Effect");
                ai.StuckDuration = 0.5f;
                ai.SoundObjects = Scene.Emitters(ai, 5);
                // These two story ice blocks at x ±12 are expected to be deactivated by the first
                // dive smash.
                ai.DestroyStoryIce = new List<GameObject> { Scene.Block(new Vector2(-12f, 1f), Vector2.one, "Story Ice"), Scene.Block(new Vector2(12f, 1f), Vector2.one, "Story Ice") };
                ai.gameObject.AddComponent<CharacterFly>().AlwaysFlying = true;
                ai.gameObject.AddComponent<CharacterJump>();
                Scene.Melee(ai.gameObject, Scene.PlayerMask);
            });
        }

        [Fact]
        public void NadiaComesDownDiveSmashesThenDropsAnIceBlockOnTheEmptyPanShootsShardsAndAWave()
        {
            TCM_023BossNadiaAI nadia = Nadia(out TCM_WeighingScalesPlatform scales);
            Scene.Player(new Vector2(4f, 0f));
            // Emitters are indexed by casting AISFX values, so the five emitters created in the
            // builder must cover every index used here.
            List<FMODUnity.StudioEventEmitter> sounds = nadia.SoundObjects;
            Transform gunHand = nadia.IceShardSpawner.transform.parent;
            // Before Activate, the Move sound must stay silent. Two steps after, it plays and the
            // boss is far above, at y > 50, before descending to the centre height of 6.
            EngineLoop.Step(3);
            Assert.False(sounds[(int)AISFX.Move].IsPlaying());
            nadia.Activate();
            EngineLoop.Step(2);
            Assert.True(sounds[(int)AISFX.Move].IsPlaying() && nadia.transform.position.y > 50f);
            Assert.True(Scene.Until(() => nadia.transform.position.y < 6.01f, 4f));

            Assert.True(Scene.Until(() => Anim(nadia).GetBool("Dive")));
            Near(new Vector2(0f, 6f), nadia);
            Assert.True(sounds[(int)AISFX.Smash].IsPlaying() && !sounds[(int)AISFX.Move].IsPlaying());
            Assert.True(Scene.Until(() => Anim(nadia).GetBool("Stuck"), 2f));
            Assert.Equal(0.5f, nadia.transform.position.y, 0.05f);
            EngineLoop.Step();
            // One step after landing stuck at floor height, the smash has produced one shockwave
            // per side, one ice-shards effect, and inactive story ice. The story ice is found even
            // while inactive because FindObjectsOfType is given true.
            Assert.Equal(2, Count("Shockwave"));
            Assert.Equal(1, Count("Ice Shards"));
            Assert.All(GameObject.FindObjectsOfType<BoxCollider2D>(true).Where(b => b.name == "Story Ice"), b => Assert.False(b.gameObject.activeSelf));
            Assert.True(Scene.Until(() => !Anim(nadia).GetBool("Stuck") && !Anim(nadia).GetBool("Dive"), 5f));
            Assert.True(nadia.transform.position.y >= 6f && sounds[(int)AISFX.Move].IsPlaying());

            // With both pans empty, the first ice block is dropped from the right point (6, 6),
            // and only the right pan gains a weight.
            Assert.True(Scene.Until(() => Anim(nadia).GetBool("IceBlock")));
            Near(new Vector2(6f, 6f), nadia);
            Assert.True(sounds[(int)AISFX.Block].IsPlaying());
            Assert.True(Scene.Until(() => scales.GetWeights(TCM_WeighingScalesPlatform.PlatformType.Right).Count == 1, 3f));
            Assert.Empty(scales.GetWeights(TCM_WeighingScalesPlatform.PlatformType.Left));

            Assert.True(Scene.Until(() => Anim(nadia).GetBool("Shoot")));
            // The gun hand must start rotating within 0.2 s of Shoot and be back at 0° when
            // shooting ends, within ShootIceShardDuration 1 s plus a margin. More than two shards
            // must have been fired in that time.
            Assert.True(Scene.Until(() => gunHand.eulerAngles.z != 0f, 0.2f));
            Assert.True(Scene.Until(() => !Anim(nadia).GetBool("Shoot"), 1.1f));
            Assert.Equal(0f, gunHand.eulerAngles.z);
            Assert.True(Count("Shard") > 2);

            // The wave attack is fired from the right point (8, 6).
            Assert.True(Scene.Until(() => Anim(nadia).GetBool("Shoot")));
            Near(new Vector2(8f, 6f), nadia);
            Assert.True(Scene.Until(() => Count("Wave") > 2, 1f));

            Assert.True(Scene.Until(() => Anim(nadia).GetBool("Stuck")));
            EngineLoop.Step();
            // One step after the next stuck landing, the right pan holds no weight.
            Assert.Empty(scales.GetWeights(TCM_WeighingScalesPlatform.PlatformType.Right));
        }

        [Fact]
        public void NadiaLoadsTheLeftPanWhenTheRightIsFullBacksAwayFromAPlayerTooCloseAndRisesAwayAtTheEnd()
        {
            TCM_023BossNadiaAI nadia = Nadia(out TCM_WeighingScalesPlatform scales);
            // The longer idle gives the weight time to register on the pan before the first ice
            // block.
            nadia.IdleDuration = 3f;
            Character player = Scene.Player(new Vector2(4f, 0f));
            // The 1-tall weight centred at y = 1.75 rests with its bottom on the right pan's top
            // at 1.25. On the ice layer, it counts as a load, so the boss drops its block on the
            // left pan from (-6, 6).
            var weight = Scene.Block(new Vector2(6f, 1.75f), Vector2.one, "Weight");
            weight.layer = IceLayer;
            EngineLoop.Step(3);
            nadia.Activate();

            Assert.True(Scene.Until(() => Anim(nadia).GetBool("IceBlock"), 20f));
            Near(new Vector2(-6f, 6f), nadia);
            Assert.True(Scene.Until(() => scales.GetWeights(TCM_WeighingScalesPlatform.PlatformType.Left).Count == 1, 3f));
            // Placing the player 3 below the boss puts it well inside SocialDistanceRange 7.
            // Within a second, the boss must back off to more than 6 away and rise above y = 6.5.
            player.transform.position = new Vector3(-6f, 3f);
            EngineLoop.Step();
            Assert.True(Vector2.Distance(nadia.transform.position, player.transform.position) < 5f);
            EngineLoop.Run(1f);
            Assert.True(Vector2.Distance(nadia.transform.position, player.transform.position) > 6f && nadia.transform.position.y > 6.5f);

            // When RunDisappear is called, the dive effect is already off. Within 3.1 s the boss
            // object becomes inactive with its Move sound stopped.
            nadia.TCM_RunDisappear();
            Assert.False(nadia.EffectDive.activeSelf);
            EngineLoop.Run(3.1f);
            Assert.False(nadia.gameObject.activeSelf);
            Assert.False(nadia.SoundObjects[(int)AISFX.Move].IsPlaying());
        }

        /// <summary>Boss Boba on his glider, over a floor with acid pools at its ends; the player stands in the middle.</summary>
        static TCM_029BossBobaAI Boba(out Character player)
        {
            Scene.Floor(40f);
            player = Scene.Player(Vector2.zero);
            return Scene.Enemy<TCM_029BossBobaAI>(new Vector2(-10f, 8f), ai =>
            {
                ai.GliderObj = Scene.Child(ai, "Glider");
                ai.GliderObj.AddComponent<Animator>();
                ai.KillProjectileBox = Scene.Child(ai, "Kill Projectile Box");
                ai.TargetLayer = Scene.PlayerMask;
                ai.ObstacleLayer = Scene.Platforms;
                ai.IdleDuration = ai.TurnDelay = ai.LaserShootDuration = 0.3f;
                ai.ThrowBombPoint = new[] { Scene.Point(-10f, 8f), Scene.Point(10f, 8f) };
                ai.BombSpawner = Spawner(ai, "Bomb Spawner", Pathed("Bomb"), Vector2.down, new Vector2(0f, -30f));
                ai.LaserWeapon = Scene.Gun(Scene.Shot<TCM_Projectile>());
                ai.PlungerWeapon = Scene.Gun(Scene.Shot<TCM_Projectile>());
                // Both weapons attach to the boss's own transform.
                ai.LaserAttachment = ai.PlungerAttachment = ai.transform;
                ai.TurretObj = Scene.Prefab("Turret");
                ai.TurretObj.AddComponent<TCM_EnvironmentRotateTowardsPlayer>();
                ai.SummonPoint = new[] { Scene.Point(-6f, 5f), Scene.Point(6f, 5f) };
                // The health fractions include 0.5, which the turret test's damage is meant to
                // pass below.
                ai.HealthPercent = new[] { 0.5f, 0.25f };
                ai.SpawnTurretHeight = 2f;
                ai.TurretMoveSpeed = 10f;
                ai.AcidPool = new[] { Scene.Point(-16f, 0.8f), Scene.Point(16f, 0.8f) };
                ai.PlungerLandingPoint = new[] { Scene.Point(-8f, 0.5f), Scene.Point(8f, 0.5f) };
                ai.JumpDuration = 0.4f;
                // The jump height curve rises from 0 to 1 at mid-jump and back to 0, over
                // JumpDuration 0.4 s.
                ai.JumpHeightCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
                ai.LandingDuration = ai.AfterShootDelay = ai.DisappearDuration = 0.2f;
                ai.SoundObjects = Scene.Emitters(ai, 7);
                ai.gameObject.AddComponent<CharacterFly>().AlwaysFlying = true;
                ai.gameObject.AddComponent<CharacterHandleWeapon>();
            });
        }

        [Fact]
        public void BobaFliesInOnHisGliderThenBombsLasersAndThrowsPlungersEachOnceInTurn()
        {
            TCM_029BossBobaAI boba = Boba(out Character player);
            Animator glider = boba.GliderObj.GetComponent<Animator>();
            int health = player.GetComponent<Health>().CurrentHealth;
            Assert.True(Scene.Until(() => glider.GetBool("Flying"), 0.1f));
            // The boss must first appear far off to the left, at x < -35, and reach its first bomb
            // point at exactly x = -10 within 1.1 s.
            Assert.True(boba.transform.position.x < -35f);
            Assert.True(Scene.Until(() => boba.transform.position.x == -10f, 1.1f));

            var attacks = new List<string>();
            bool bombs = false, plungerLanded = false;
            // The loop is capped at 2400 steps. It stops once three attacks have been seen and the
            // last recorded label is null, meaning the third attack has ended. For example, the
            // sequence null, bombs, null, laser, null, plunger, null stops the loop.
            for (int i = 0; i < 40 * 60 && (attacks.Count(a => a != null) < 3 || attacks.Last() != null); i++)
            {
                EngineLoop.Step();
                // The labels are checked in priority order: the glider's ThrowBomb, then
                // PrepareLaser, then Jump. Null means no attack flag is set.
                string attack = glider.GetBool("ThrowBomb") ? "bombs" : Anim(boba).GetBool("PrepareLaser") ? "laser" : Anim(boba).GetBool("Jump") ? "plunger" : null;
                // Only changes are recorded, so one attack held over many steps counts once.
                if (attacks.LastOrDefault() != attack) attacks.Add(attack);
                bombs |= Count("Bomb") > 0;
                // The plunger counts as landed only if the glider is detached (no parent) and
                // Landed is set at the same step.
                plungerLanded |= attack == "plunger" && boba.GliderObj.transform.parent == null && Anim(boba).GetBool("Landed");
            }
            attacks.RemoveAll(a => a == null);
            // With the nulls removed and the list sorted, equality to these three labels means
            // each attack occurred exactly once, in any order.
            Assert.Equal(new[] { "bombs", "laser", "plunger" }, attacks.OrderBy(a => a));
            Assert.True(bombs && plungerLanded && Anim(boba).GetBool("ThrowPlunger") && Anim(boba).GetBool("FireLaser"));
            Assert.True(player.GetComponent<Health>().CurrentHealth < health);
            // By the end, the glider is parented to the boss again.
            Assert.Same(boba.transform, boba.GliderObj.transform.parent);
        }

        [Fact]
        public void BobaBelowHalfHealthSummonsATurretThatAimsAtThePlayerOncePlacedAndRisesAwayAtTheEnd()
        {
            TCM_029BossBobaAI boba = Boba(out Character player);
            EngineLoop.Step(2);
            // The 6 damage must take the boss below the 0.5 health fraction, which triggers a
            // turret summon within 2 s.
            boba.GetComponent<Health>().Damage(6, player.gameObject, 0f, 0f);

            Assert.True(Scene.Until(() => Anim(boba).GetBool("SummonTurret"), 2f));
            var turret = UnityEngine.Object.FindObjectOfType<TCM_EnvironmentRotateTowardsPlayer>();
            // The turret does not aim (DetectionRadius 0) while being carried, and emitter 2
            // plays. Once placed exactly at the first summon point, one step later, the radius is
            // 100 and the turret's right axis points at the player within 1°.
            Assert.Equal(0f, turret.DetectionRadius);
            Assert.True(boba.SoundObjects[2].IsPlaying());
            Assert.True(Scene.Until(() => !Anim(boba).GetBool("SummonTurret"), 3f));
            Near(new Vector2(-6f, 5f), turret, 0.01f);
            EngineLoop.Step();
            Assert.Equal(100f, turret.DetectionRadius);
            Assert.True(Vector2.Angle(turret.transform.right, player.transform.position - turret.transform.position) < 1f);

            boba.TCM_RunDisappear();
            EngineLoop.Step();
            // Unity's overloaded == reports the destroyed turret as null one step after
            // RunDisappear, while the projectile-clearing box is active. The boss itself is
            // inactive after 1.6 s.
            Assert.True(boba.KillProjectileBox.activeSelf && turret == null);
            EngineLoop.Run(1.6f);
            Assert.False(boba.gameObject.activeSelf);
        }
    }
}
