/*
 * Places each enemy AI on a floor near a player and follows its behaviour through animator
 * booleans, sprite and collider state, positions, the player's health and which sound emitters are
 * playing. Foe is the shared factory: it creates the enemy, points a public TargetLayer field at
 * the player's layer when the class has one, and fills the emitter array under whichever field
 * name the class uses, all before the test's own setup. At and Scene.Until wait on game time, and
 * Sfx with Heard checks FMOD one-shots played by feedbacks. Pond builds the lake scene shared by
 * the swimmer tests.
 */
using System;
using System.Linq;
using FMODUnity;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using SyviNo;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Job K1: enemies 005A, 005B, 006, 007, 008, 009, 010 and 011, each on a floor beside the player.</summary>
    public class Enemies12Tests : EngineTest
    {
        /// <summary>An enemy that targets the player's layer, with its sound emitters.</summary>
        static T Foe<T>(float x, int sounds, Action<T> setup = null) where T : TCM_EntityAI
        {
            return Scene.Enemy<T>(new Vector2(x, 0f), ai =>
            {
                // GetField without binding flags finds only public instance fields and returns
                // null when there is none, so ?. skips classes without TargetLayer.
                typeof(T).GetField("TargetLayer")?.SetValue(ai, Scene.PlayerMask);
                // Some AI classes name the emitter array soundObjects and others SoundObjects. The
                // sounds count must cover the highest index a test reads, for example 7 for Craig,
                // whose index 6 is checked.
                Scene.Set(ai, typeof(T).GetField("soundObjects") != null ? "soundObjects" : "SoundObjects", Scene.Emitters(ai, sounds));
                setup?.Invoke(ai);
            });
        }

        static int Health(Component c) { return c.GetComponent<Health>().CurrentHealth; }
        static float X(Component c) { return c.transform.position.x; }
        static float Y(Component c) { return c.transform.position.y; }
        static bool Bool(Component c, string parameter) { return c.GetComponent<Animator>().GetBool(parameter); }
        static bool Shown(Component c) { return c.GetComponent<SpriteRenderer>().enabled; }
        static bool FacingRight(Component c) { return c.GetComponent<Character>().IsFacingRight; }


        /// <summary>
        /// Times passed in are absolute game times, not offsets from now. The 1 ms slack keeps
        /// float step rounding from overshooting a frame, and the wait gives up after 60 s.
        /// </summary>
        static void At(float time) { Scene.Until(() => Time.time >= time - 0.001f, 60f); }

        /// <summary>Feedbacks that play one FMOD event, heard through the sound manager.</summary>
        static MMFeedbacks Sfx(Component owner, string fmodEvent)
        {
            // The child is named after the event. Heard later finds a played one-shot whose path
            // equals the event string.
            GameObject go = Scene.Child(owner, fmodEvent);
            go.AddComponent<TCM_FeedbackFmod>().Event = fmodEvent;
            return go.AddComponent<MMFeedbacks>();
        }

        /// <summary>
        /// Only exact path matches count.
        /// </summary>
        static bool Heard(string fmodEvent) { return RuntimeManager.PlayedOneShots.Any(s => s.path == fmodEvent); }

        [Fact]
        public void TwinAWaitsHiddenDropsInNoticesChargesToTheWallAndTires()
        {
            Scene.Floor();
            // The wall spans x -9 to -8. With AttackDistanceFromWall 2, the charge is expected to
            // stop near -6, checked at 392 as -6.5 to -6.
            Scene.Block(new Vector2(-8.5f, 1f), new Vector2(1f, 2f), "Wall");
            Character player = Scene.Player(new Vector2(-6f, 0f));
            var twin = Foe<TCM_005ATwinSlaveMasterAI>(2f, 6, ai =>
            {
                ai.IntroBool = true;
                ai.GroundLayer = Scene.Platforms;
                ai.AppearDisappearHeight = 5f;
                ai.AppearDisappearSpeed = 10f;
                ai.AttackDistanceFromWall = 2f;
                Scene.Melee(ai.gameObject, Scene.PlayerMask);
            });
            int health = Health(player);

            EngineLoop.Run(0.5f);
            Assert.False(Shown(twin) || twin.GetComponent<BoxCollider2D>().enabled);
            // Moving the player from 8 units away to 4 units away is what makes the hidden twin
            // appear. After 0.2 s it is shown and still mid-drop between y 2 and 5.
            player.transform.position = new Vector3(-2f, 0.5f);
            EngineLoop.Run(0.2f);
            Assert.True(Shown(twin) && Bool(twin, "Appear"));
            Assert.InRange(Y(twin), 2f, 5f);

            Assert.True(Scene.Until(() => Bool(twin, "Notice")));
            // y 0.5 is standing height on Scene.Floor in every test here.
            Assert.Equal(0.5f, Y(twin), 0.01f);
            Assert.True(twin.soundObjects[0].IsPlaying() && twin.soundObjects[4].IsPlaying());
            // The player at -2 is left of the twin, so it must face left.
            Assert.False(Bool(twin, "Appear") || FacingRight(twin));

            Assert.True(Scene.Until(() => Bool(twin, "Tired")));
            Assert.InRange(X(twin), -6.5f, -6f);
            Assert.True(Health(player) < health);
            Assert.True(twin.soundObjects[2].IsPlaying());
            // After tiring, the twin notices again from near the wall with the player to its
            // right, so it now faces right and the tired sound has stopped.
            Assert.True(Scene.Until(() => Bool(twin, "Notice")));
            Assert.False(Bool(twin, "Tired") || twin.soundObjects[2].IsPlaying());
            Assert.True(FacingRight(twin));
        }

        [Fact]
        public void TwinBVanishesReappearsBesideThePlayerWhipsAndTires()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(-2f, 0f));
            var twin = Foe<TCM_005BTwinSlaveMasterAI>(3f, 6, ai =>
            {
                ai.GroundLayer = Scene.Platforms;
                ai.AppearDisappearHeight = 5f;
                ai.AppearDisappearSpeed = 10f;
                // All four phase durations are 1 s, so each phase of the cycle is reached within
                // the default waits.
                ai.IdleDuration = ai.HideDuration = ai.AttackDuration = ai.TiredDuration = 1f;
                GameObject whip = Scene.Melee(ai.gameObject, Scene.PlayerMask).DamageArea;
                // The whip is 4 wide and centred 2 ahead, so it covers from the body to 4 units in
                // front, enough to reach a player the twin lands beside.
                whip.GetComponent<BoxCollider2D>().size = new Vector2(4f, 1f);
                whip.transform.localPosition = new Vector3(2f, 0f);
            });

            Assert.True(Scene.Until(() => Bool(twin, "Disappear")));
            Assert.True(twin.soundObjects[1].IsPlaying());
            Assert.True(Scene.Until(() => !Shown(twin)));
            // Hidden height is the 0.5 standing height plus AppearDisappearHeight 5.
            Assert.Equal(5.5f, Y(twin), 0.01f);

            Assert.True(Scene.Until(() => Bool(twin, "Warning")));
            // It reappears within 2.5 units of the player, on the floor, and faces the player.
            Assert.InRange(X(twin) - X(player), -2.5f, 2.5f);
            Assert.Equal(0.5f, Y(twin), 0.01f);
            Assert.True(twin.soundObjects[0].IsPlaying() && twin.soundObjects[4].IsPlaying());
            Assert.Equal(X(player) > X(twin), FacingRight(twin));

            Assert.True(Scene.Until(() => Bool(twin, "AttackOverride")));
            int health = Health(player);
            // The whip must hurt the player within 1 s of the attack starting.
            Assert.True(Scene.Until(() => Health(player) < health, 1f));
            Assert.True(Scene.Until(() => Bool(twin, "Tired")));
            Assert.False(Bool(twin, "AttackOverride"));
            Assert.True(twin.soundObjects[2].IsPlaying());
        }

        [Fact]
        public void TwinsLeaveAndTireOnTheirCues()
        {
            Scene.Floor();
            Scene.Player(new Vector2(-2f, 0f));
            var a = Foe<TCM_005ATwinSlaveMasterAI>(2f, 6, ai => ai.AppearDisappearSpeed = 10f);
            var b = Foe<TCM_005BTwinSlaveMasterAI>(-5f, 6);
            EngineLoop.Run(0.5f);

            // The cues are called directly. A leaves, and B tires in place.
            a.TCM_RunDisappear();
            b.TCM_Tired();
            Assert.True(Bool(a, "Disappear") && a.soundObjects[1].IsPlaying());
            Assert.True(Scene.Until(() => !a.gameObject.activeSelf));
            Assert.Equal(30.5f, Y(a), 0.01f);

            Assert.True(Bool(b, "Tired") && b.soundObjects[2].IsPlaying());
            // Tiring B also switches its AI off, without moving it or starting a disappearance.
            Assert.False(b.IsActivated());
            Assert.False(Bool(b, "Disappear"));
            Assert.Equal(-5f, X(b), 0.01f);
        }

        [Fact]
        public void ExplosiveCoworkerTurnsToThePlayerBurnsItsFuseAndExplodes()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(-4f, 0f));
            var coworker = Foe<TCM_006ExplosiveCoworkerAI>(0f, 3, ai =>
            {
                // Emission of the two fire systems marks the fuse: bottom first, then top as well,
                // and both stop at the explosion.
                ai.TopFireFx = Scene.Child(ai, "Top Fire").AddComponent<ParticleSystem>();
                ai.BottomFireFx = Scene.Child(ai, "Bottom Fire").AddComponent<ParticleSystem>();
                // The blast starts inactive and is a trigger circle of radius 3 that deals 3
                // damage to the player layer.
                GameObject blast = Scene.Child(ai, "Explosion");
                blast.SetActive(false);
                var area = blast.AddComponent<CircleCollider2D>();
                area.radius = 3f;
                area.isTrigger = true;
                ai.Explosion = blast.AddComponent<DamageOnTouch>();
                ai.Explosion.TargetLayerMask = Scene.PlayerMask;
                ai.Explosion.DamageCaused = 3;
                // The coworker waits 0.3 s and turns for 0.2 s, then walks 1.5 s at 1.5 units per
                // second, so the checks below fall into each phase.
                ai.TurnDelay = 0.3f;
                ai.TurnDuration = 0.2f;
                ai.WalkDuration = 1.5f;
                ai.GetComponent<CharacterHorizontalMovement>().MovementSpeed = 1.5f;
            });
            int health = Health(player);

            // At 0.45 s the turn is under way and the coworker faces left toward the player at -4.
            At(0.45f);
            Assert.True(Bool(coworker, "Turn") && coworker.soundObjects[1].IsPlaying());
            Assert.False(FacingRight(coworker));
            At(0.8f);
            Assert.True(X(coworker) < -0.1f);
            Assert.True(coworker.BottomFireFx.emission.enabled);
            Assert.False(coworker.TopFireFx.emission.enabled);
            // At 1.2 s the top fire has joined the bottom one.
            At(1.2f);
            Assert.True(coworker.TopFireFx.emission.enabled);

            At(1.8f);
            Assert.True(Bool(coworker, "Explode") && coworker.soundObjects[0].IsPlaying());
            Assert.False(coworker.soundObjects[1].IsPlaying() || coworker.TopFireFx.emission.enabled || coworker.BottomFireFx.emission.enabled);
            // The explosion starts at 1.8 s but damage lands only by 2.4 s. Having walked left
            // roughly 2 units by then, the coworker is within the blast's radius of 3 from the
            // player at -4, and the loss is exactly the 3 set above.
            Assert.Equal(health, Health(player));
            At(2.4f);
            Assert.Equal(health - 3, Health(player));
            // By 4.8 s the blast object is off again and the Explode flag is cleared.
            At(4.8f);
            Assert.False(coworker.Explosion.gameObject.activeSelf || Bool(coworker, "Explode"));
        }

        [Fact]
        public void ExplosiveCoworkerTurnsBackAtAWallTowardThePlayerBehindIt()
        {
            Scene.Floor();
            // The wall spans x 4 to 5. The coworker is expected to turn at 3.5, half a unit short
            // of its left face.
            Scene.Block(new Vector2(4.5f, 1f), new Vector2(1f, 2f), "Wall");
            Character player = Scene.Player(new Vector2(2f, 0f));
            var coworker = Foe<TCM_006ExplosiveCoworkerAI>(0f, 3, ai =>
            {
                ai.TopFireFx = Scene.Child(ai, "Top Fire").AddComponent<ParticleSystem>();
                ai.BottomFireFx = Scene.Child(ai, "Bottom Fire").AddComponent<ParticleSystem>();
                // A 10 s walk keeps the walk from ending on time before the wall is reached.
                ai.WalkDuration = 10f;
            });
            EngineLoop.Run(0.3f);
            // The player starts to the right so the coworker walks that way, then is moved behind
            // it. At the wall it must turn left toward the player and be back below x 2.5 a second
            // later.
            player.transform.position = new Vector3(-0.5f, 0.5f);

            Assert.True(Scene.Until(() => Bool(coworker, "Turn"), 3f));
            Assert.Equal(3.5f, X(coworker), 0.05f);
            Assert.False(FacingRight(coworker));
            EngineLoop.Run(1f);
            Assert.True(X(coworker) < 2.5f);
        }

        [Fact]
        public void ExplosiveCoworkerDeactivatedStandsSilentUntilActivated()
        {
            Scene.Floor();
            // At -20 the player is out of reach. Two steps let the AI start before it is
            // deactivated.
            Character player = Scene.Player(new Vector2(-20f, 0f));
            var coworker = Foe<TCM_006ExplosiveCoworkerAI>(0f, 3, ai =>
            {
                ai.TopFireFx = Scene.Child(ai, "Top Fire").AddComponent<ParticleSystem>();
                ai.BottomFireFx = Scene.Child(ai, "Bottom Fire").AddComponent<ParticleSystem>();
            });
            EngineLoop.Step(2);
            coworker.Deactivate();
            // -4 is where the first coworker test's player started, which has it turning and
            // walking within half a second. While deactivated it must neither sound nor move.
            player.transform.position = new Vector3(-4f, 0.5f);
            EngineLoop.Run(1f);
            Assert.False(coworker.soundObjects[1].IsPlaying());
            Assert.Equal(0f, X(coworker), 0.01f);

            coworker.Activate();
            // Activation alone, with the player still in place, must start the turning sound
            // within 0.5 s.
            Assert.True(Scene.Until(() => coworker.soundObjects[1].IsPlaying(), 0.5f));
        }

        [Fact]
        public void BossCraigChargesKicksFliesRainsInternsThenSingsExplodesAndTires()
        {
            Scene.Floor();
            new GameObject("Sound Manager").AddComponent<TCM_SoundManager>();
            Character player = Scene.Player(new Vector2(-3f, 0f));
            GameObject blast = Scene.Prefab("Explosion");
            // Three floor points at -6, 0 and 6, which the charge and landing positions below are
            // checked against.
            Transform[] points = { Scene.Point(-6f), Scene.Point(0f), Scene.Point(6f) };
            var craig = Foe<TCM_007BossCraigAI>(3f, 7, ai =>
            {
                ai.AttackPoints = points;
                // Start delay, idle and charge-up wait are all 0.2 s, to keep the fight short.
                ai.DelayStartAI = ai.IdleDuration = ai.ChargeUpDelay = 0.2f;
                ai.FlyHeight = 8f;
                ai.FlySpeed = 20f;
                ai.FlyWaitDuration = 0.5f;
                ai.FlyAnim = "Fly"; ai.MeteorInternAnim = "MeteorIntern"; ai.SingAnim = "Sing"; ai.TiredAnim = "Tired";
                ai.TakeOffEffect = Sfx(ai, "event:/TakeOff");
                ai.LandingEffect = Sfx(ai, "event:/Landing");
                ai.MeteorInternPrefab = Scene.Prefab("Intern").AddComponent<PathedProjectile>();
                ai.MeteorInternSpawnLocation = Scene.Point(0f, 8f);
                ai.MeteorInternSpawnMin = 3;
                ai.MeteorInternSpawnInterval = 0.2f;
                ai.MeteorInternFallSpeed = 10f;
                ai.ExplosionPrefab = blast;
                Scene.Melee(ai.gameObject, Scene.PlayerMask);
                ai.gameObject.AddComponent<CharacterHandleWeapon>().InitialWeapon = Scene.Gun(Scene.Shot<TCM_Projectile>());
            });
            int health = Health(player);

            Assert.True(Scene.Until(() => Bool(craig, "ChargeUp")));
            // Emitter 0 reads parameter Charging as 1 during the charge-up and 0 after it.
            Assert.Equal(1f, Scene.Param(craig.SoundObjects[0], "Charging"));
            Assert.True(Scene.Until(() => !Bool(craig, "ChargeUp")));
            // The charge ends on the -6 point, passing the player at -3 on the way.
            Assert.Equal(-6f, X(craig), 0.01f);
            Assert.Equal(0f, Scene.Param(craig.SoundObjects[0], "Charging"));

            // The gun's projectile appears while emitter 1 plays, and the player must lose health.
            Assert.True(Scene.Until(() => UnityEngine.Object.FindObjectOfType<Projectile>() != null));
            Assert.True(craig.SoundObjects[1].IsPlaying());
            Assert.True(Scene.Until(() => Health(player) < health));

            // The flight must climb above y 4 within 10 s, with the take-off one-shot heard and
            // emitter 2 playing.
            Assert.True(Scene.Until(() => Bool(craig, "Fly") && Y(craig) > 4f, 10f));
            Assert.True(Heard("event:/TakeOff") && craig.SoundObjects[2].IsPlaying());
            Assert.True(Scene.Until(() => !Shown(craig)));
            Assert.True(Scene.Until(() => Shown(craig) && !Bool(craig, "Fly")));
            // The landing must be exactly on the 6 point at standing height, with the landing
            // one-shot heard within 0.1 s.
            Assert.Equal(new Vector3(6f, 0.5f), craig.transform.position);
            Assert.True(Scene.Until(() => Heard("event:/Landing"), 0.1f));
            Assert.Equal(1f, Scene.Param(craig.SoundObjects[2], "Airborne"));

            Assert.True(Scene.Until(() => Bool(craig, "MeteorIntern")));
            Assert.True(craig.SoundObjects[6].IsPlaying());
            // Spawn minimum is 3 interns at 0.2 s intervals from (0, 8).
            Assert.True(Scene.Until(() => UnityEngine.Object.FindObjectsOfType<PathedProjectile>().Length >= 3));
            PathedProjectile intern = UnityEngine.Object.FindObjectOfType<PathedProjectile>();
            float top = Y(intern);
            EngineLoop.Run(0.3f);
            // At fall speed 10, 0.3 s should drop an intern about 3 units, checked as 2 to 4. It
            // must stay within 2.5 of the spawn x.
            Assert.InRange(top - Y(intern), 2f, 4f);
            Assert.InRange(X(intern), -2.5f, 2.5f);

            Assert.True(Scene.Until(() => Bool(craig, "Sing"), 20f));
            Assert.True(craig.SoundObjects[3].IsPlaying());
            // Unity names an instance of the Explosion prefab Explosion(Clone). It must spawn at
            // Craig's position.
            Assert.True(Scene.Until(() => GameObject.Find("Explosion(Clone)") != null));
            Assert.Equal(craig.transform.position, GameObject.Find("Explosion(Clone)").transform.position);
            Assert.True(Scene.Until(() => Bool(craig, "Tired")));
            Assert.False(Bool(craig, "Sing"));
        }

        [Fact]
        public void CraigWaitsHiddenForHisEntranceAndLeavesTheFightWhenDeactivated()
        {
            Scene.Floor();
            new GameObject("Sound Manager").AddComponent<TCM_SoundManager>();
            Scene.Player(new Vector2(-3f, 0f));
            var craig = Foe<TCM_007BossCraigAI>(3f, 7, ai =>
            {
                // Not activated at start, with an intro, he must stay hidden until TCM_RunAppear
                // shows him flying in and landing on the intro point at x 1.
                ai.StartActivated = false;
                ai.IntroAnim = true;
                ai.IntroPoints = Scene.Point(1f);
                ai.AttackPoints = new[] { Scene.Point(-6f), Scene.Point(0f), Scene.Point(6f) };
                ai.FlyHeight = 8f;
                ai.FlySpeed = 20f;
                ai.FlyAnim = "Fly";
                ai.LandingEffect = Sfx(ai, "event:/Landing");
                Scene.Melee(ai.gameObject, Scene.PlayerMask);
            });
            EngineLoop.Run(1f);
            Assert.False(Shown(craig));

            craig.TCM_RunAppear();
            Assert.True(Shown(craig) && Bool(craig, "Fly"));
            Assert.True(Scene.Until(() => Heard("event:/Landing")));
            Assert.Equal(new Vector3(1f, 0.5f), craig.transform.position);
            Assert.False(Bool(craig, "Fly"));

            craig.Activate();
            Assert.True(Scene.Until(() => Bool(craig, "ChargeUp")));
            // Deactivating mid charge-up hides him and silences emitter 0. He then holds his
            // position and stays hidden for 3 s.
            craig.Deactivate();
            Assert.True(Scene.Until(() => !Shown(craig)));
            Assert.False(craig.SoundObjects[0].IsPlaying());
            Vector3 left = craig.transform.position;
            EngineLoop.Run(3f);
            Assert.Equal(left, craig.transform.position);
            Assert.False(Shown(craig));
        }

        /// <summary>A pond of paper from x = 2 to 12, a bank left of it, the player at 4.5 with an uppercut, a fish at 2.8.</summary>
        static TCM_008PaperSwimmerDiverAI Pond(out Character player)
        {
            // The pond block spans x 2 to 12 and the bank x -18 to 2, both with their top at y 0.
            Scene.Block(new Vector2(7f, -0.5f), new Vector2(10f, 1f), "Pond");
            Scene.Block(new Vector2(-8f, -0.5f), new Vector2(20f, 1f), "Bank");
            player = Scene.Player(new Vector2(4.5f, 0f));
            // The uppercut area sits 0.8 ahead of and 3 above the player, so it reaches the fish
            // at the top of its jump. Its knockback throws the fish, which the stranded tests
            // expect to land left of x 2, on the bank.
            GameObject uppercut = Scene.Melee(player.gameObject, Scene.EnemyMask).DamageArea;
            uppercut.transform.localPosition = new Vector3(0.8f, 3f);
            uppercut.GetComponent<DamageOnTouch>().DamageCausedKnockbackForce = new Vector2(15f, 5f);
            player.Face(Character.FacingDirections.Left);
            return Foe<TCM_008PaperSwimmerDiverAI>(2.8f, 5, ai =>
            {
                ai.LayerBlockCheck = Scene.Platforms;
                ai.OffsetFromSideOfPond = 0.5f;
                // With jump height 3 the top of a leap is 0.5 + 3 = 3.5, the height the tests wait
                // for.
                ai.JumpHeight = 3f;
                ai.JumpUpSpeed = ai.JumpDownSpeed = 6f;
                ai.JumpHangTime = 1f;
                ai.IdleDuration = ai.DeathDelay = 0.5f;
                ai.ExtendedJumpBox = Scene.Child(ai, "Jump Box");
            });
        }

        [Fact]
        public void PaperSwimmerSwimsUnderThePlayerLeapsAtItAndSinksBack()
        {
            var fish = Pond(out Character player);
            int health = Health(player);

            // After 0.3 s the fish has swum right toward the player at 4.5. It stays at y 0.5 with
            // its collider off and invulnerable, with swim sound 3 playing.
            EngineLoop.Run(0.3f);
            Assert.True(X(fish) > 3f);
            Assert.Equal(0.5f, Y(fish), 0.01f);
            Assert.False(fish.GetComponent<BoxCollider2D>().enabled);
            Assert.True(fish.GetComponent<Health>().Invulnerable && fish.soundObjects[3].IsPlaying());

            // At the top of its leap the fish is under the player, between x 4 and 5, with the
            // flop and jump box on and its collider on. It can now be hurt and has already hurt
            // the player.
            Assert.True(Scene.Until(() => Y(fish) >= 3.5f));
            Assert.InRange(X(fish), 4f, 5f);
            Assert.True(Bool(fish, "Flop") && fish.ExtendedJumpBox.activeSelf && fish.GetComponent<BoxCollider2D>().enabled);
            Assert.False(fish.GetComponent<Health>().Invulnerable);
            Assert.Equal(1f, Scene.Param(fish.soundObjects[0], "Airborne"));
            Assert.True(Health(player) < health);

            // Once the flop ends the fish is back at 0.5, invulnerable again, with the jump box
            // off and Airborne back to 0.
            Assert.True(Scene.Until(() => !Bool(fish, "Flop")));
            Assert.Equal(0.5f, Y(fish), 0.01f);
            Assert.True(fish.GetComponent<Health>().Invulnerable);
            Assert.False(fish.ExtendedJumpBox.activeSelf);
            Assert.Equal(0f, Scene.Param(fish.soundObjects[0], "Airborne"));
        }

        [Fact]
        public void PaperSwimmerHitInTheAirIsStrandedOnTheBankFlopsAndDies()
        {
            var fish = Pond(out Character player);
            Assert.True(Scene.Until(() => Y(fish) >= 3.5f));

            // The uppercut lands at the top of the leap and hit sound 4 plays. The fish must come
            // down grounded on the bank left of x 2.
            player.GetComponent<TCM_CharacterMeleeAttack>().StartMeleeAttack();
            EngineLoop.Step(2);
            Assert.True(fish.soundObjects[4].IsPlaying());
            Assert.True(Scene.Until(() => fish.GetComponent<CorgiController>().State.IsGrounded));
            Assert.True(X(fish) < 2f);
            // Within 0.1 s of landing it turns invulnerable. Within 1 s it is switched off with
            // Death set, which fits DeathDelay 0.5.
            Assert.True(Scene.Until(() => fish.GetComponent<Health>().Invulnerable, 0.1f));
            Assert.True(Scene.Until(() => !fish.gameObject.activeSelf, 1f));
            Assert.True(Bool(fish, "Death"));
        }

        [Fact]
        public void PaperSwimmerStrandedOnTheBankWhileDeactivatedFlopsAndDiesOnceActivated()
        {
            var fish = Pond(out Character player);
            Assert.True(Scene.Until(() => Y(fish) >= 3.5f));
            player.GetComponent<TCM_CharacterMeleeAttack>().StartMeleeAttack();
            EngineLoop.Step(2);
            // Deactivated right after the hit, it still falls onto the bank. It stays alive there
            // for a full second, and dies only once activated.
            fish.Deactivate();
            Assert.True(Scene.Until(() => fish.GetComponent<CorgiController>().State.IsGrounded));
            EngineLoop.Run(1f);
            Assert.True(fish.gameObject.activeSelf && X(fish) < 2f);

            fish.Activate();
            Assert.True(Scene.Until(() => !fish.gameObject.activeSelf, 1.5f));
        }

        [Fact]
        public void PaperSwimmerDeactivatedStaysThenSwimsLeftFacingLeftAndHangsForItsHangTime()
        {
            var fish = Pond(out Character player);
            // The fish starts at 8 with the player far away, is deactivated after two steps, and
            // only then does the player come back to 4.5.
            fish.transform.position = new Vector3(8f, 0.5f);
            fish.JumpHangTime = 2f;
            player.transform.position = new Vector3(-15f, 0.5f);
            EngineLoop.Step(2);
            fish.Deactivate();
            player.transform.position = new Vector3(4.5f, 0.5f);
            EngineLoop.Run(1f);
            Assert.Equal(8f, X(fish), 0.01f);
            Assert.False(fish.soundObjects[1].IsPlaying() || fish.soundObjects[3].IsPlaying());

            fish.Activate();
            // With the player to its left the fish swims left and faces left.
            Assert.True(Scene.Until(() => X(fish) < 7.5f, 1f));
            Assert.False(FacingRight(fish));
            Assert.True(Scene.Until(() => Y(fish) >= 3.5f));
            float top = Time.time;
            Assert.True(Scene.Until(() => Y(fish) < 3.3f));
            // Falling from 3.5 to below 3.3 at 6 units per second takes about 0.03 s, so the
            // measured time is mostly the 2 s hang, checked as 1.9 to 2.2.
            Assert.InRange(Time.time - top, 1.9f, 2.2f);
        }

        [Fact]
        public void ChoppingColleagueWalksUpChopsThenDodgesBack()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(-4f, 0f));
            var chopper = Foe<TCM_009ChoppingColleagueAI>(0f, 4, ai =>
            {
                ai.IdleDuration = 0.2f;
                ai.MeleeRadius = 1.5f;
                ai.DodgeAnimation = "Dodge";
                ai.DodgeForce = 8f;
                // The third argument is the melee damage of 2, which the health check below
                // expects at least.
                Scene.Melee(ai.gameObject, Scene.PlayerMask, 2);
            });
            int health = Health(player);

            Assert.True(Scene.Until(() => Bool(chopper, "DashAttack"), 2f));
            // Before the dash attack the chopper has walked left more than 1.5 units toward the
            // player at -4 and faces left.
            Assert.True(X(chopper) < -1.5f);
            Assert.False(FacingRight(chopper));
            Assert.True(chopper.soundObjects[0].IsPlaying());
            Assert.True(Scene.Until(() => Bool(chopper, "Dodge"), 2f));
            Assert.False(Bool(chopper, "DashAttack"));
            Assert.True(chopper.soundObjects[2].IsPlaying());
            Assert.True(Health(player) <= health - 2);
            float x = X(chopper);
            // DodgeForce 8 must carry it back right more than a unit in 0.4 s.
            EngineLoop.Run(0.4f);
            Assert.True(X(chopper) > x + 1f);
            Assert.True(Scene.Until(() => !Bool(chopper, "Dodge"), 1f));
        }

        [Fact]
        public void PaperpileRunnerWakesRunsTurnsAtTheWallAndRunsIntoThePlayer()
        {
            Scene.Floor();
            Scene.Block(new Vector2(4.5f, 1f), new Vector2(1f, 2f), "Wall");
            Character player = Scene.Player(new Vector2(-9f, 0f));
            // The player at -9 is outside the DetectRadius of 4, and the runner does not move. At
            // -3.5 the player is inside it.
            var runner = Foe<TCM_010PaperpileRunnerAI>(0f, 2, ai => ai.DetectRadius = 4f);
            int health = Health(player);

            EngineLoop.Run(1f);
            Assert.Equal(0f, X(runner), 0.01f);
            player.transform.position = new Vector3(-3.5f, 0.5f);
            EngineLoop.Run(0.7f);
            // The runner runs right, away from the player, and stops at 3.5, half a unit short of
            // the wall's left face at 4. It then turns and runs left into the player.
            Assert.Equal(3.5f, X(runner), 0.01f);
            EngineLoop.Run(1.2f);
            Assert.False(FacingRight(runner));
            Assert.True(Health(player) < health);
        }

        [Fact]
        public void PaperThrowerAimsAtThePlayerShootsAndStopsWhenHit()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(-4f, 0f));
            var thrower = Foe<TCM_011PaperThrowerAdminAI>(0f, 3, ai =>
            {
                ai.IdleDuration = 0.5f;
                ai.ShootDuration = 2f;
                // The thrower gets its player layer set directly, since Foe only sets a field
                // named TargetLayer.
                ai.playerLayer = Scene.PlayerMask;
                ai.gameObject.AddComponent<CharacterHandleWeapon>().InitialWeapon = Scene.Gun(Scene.Shot<TCM_Projectile>());
            });
            int health = Health(player);

            // After the 0.5 s idle it shoots facing left by 0.8 s, and by 1.3 s the player has
            // been hit.
            EngineLoop.Run(0.8f);
            Assert.True(Bool(thrower, "Shoot") && thrower.soundObjects[0].IsPlaying());
            Assert.False(FacingRight(thrower));
            EngineLoop.Run(0.5f);
            Assert.True(Health(player) < health);

            // One point of damage with zero flicker and invincibility times. Within two steps
            // shooting and its sound stop and hurt sound 2 plays.
            thrower.GetComponent<Health>().Damage(1, player.gameObject, 0f, 0f);
            EngineLoop.Step(2);
            Assert.False(Bool(thrower, "Shoot") || thrower.soundObjects[0].IsPlaying());
            Assert.True(thrower.soundObjects[2].IsPlaying());
        }

        [Fact]
        public void IdleEnemiesWaitForThePlayerAndStopWhenDeactivatedTheThrowerBackAtItsPost()
        {
            Scene.Floor();
            // The player at -20 is out of every enemy's reach. The chopper stays at 0, while the
            // runner with JustRun runs past x 8 within a second.
            Scene.Player(new Vector2(-20f, 0f));
            var chopper = Foe<TCM_009ChoppingColleagueAI>(0f, 4, ai => ai.IdleDuration = 0f);
            var runner = Foe<TCM_010PaperpileRunnerAI>(5f, 2, ai => ai.JustRun = true);
            var thrower = Foe<TCM_011PaperThrowerAdminAI>(10f, 3, ai => ai.IdleDuration = 0f);
            EngineLoop.Run(1f);
            Assert.Equal(0f, X(chopper), 0.01f);
            Assert.True(X(runner) > 8f);

            runner.Deactivate();
            // Two steps let the deactivation settle. The runner may then drift no more than 0.3 in
            // half a second.
            EngineLoop.Step(2);
            float x = X(runner);
            EngineLoop.Run(0.5f);
            Assert.Equal(x, X(runner), 0.3f);

            // Moved while switched off, the thrower is back at its starting x 10 within 0.2 s of
            // being re-enabled.
            thrower.gameObject.SetActive(false);
            thrower.transform.position = new Vector3(14f, 0.5f);
            thrower.gameObject.SetActive(true);
            EngineLoop.Run(0.2f);
            Assert.Equal(10f, X(thrower), 0.01f);
        }
    }
}
