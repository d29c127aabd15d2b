/*
 * Drives enemy AIs frame by frame through EngineLoop and checks their positions, animator
 * parameters, health, emitters and recorded FMOD one-shots. Shared helpers build feedbacks that
 * play an FMOD event (Puff), read back where an event was heard (Heard), read an emitter
 * parameter, step until a condition holds (Until) or record the run of phases an enemy goes
 * through (Phases). Each enemy group has a builder that configures its AI inside the setup
 * callback given to Scene.Enemy, and the tests then run it. Until and Phases count 60 frames per
 * simulated second, so 3 seconds means at most 180 steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using SyviNo;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>Jobs K4: 031 Lion Dancer and Drummer, 032 Dear Warrior, 033 Yoga Shooter, 034 boss Francesca,
    /// 035 boss Barrett, 036 Werewolf.</summary>
    public class Enemies15Tests : EngineTest
    {
        /// <summary>A feedback that plays an FMOD event where it is played, heard through the sound manager.</summary>
        static MMFeedbacks Puff(string fmodEvent)
        {
            // A sound manager is added only when the scene has none, so several Puff calls in one
            // test share the same manager.
            if (!Object.FindObjectOfType<TCM_SoundManager>()) new GameObject("Sound Manager").AddComponent<TCM_SoundManager>();
            var go = new GameObject(fmodEvent);
            // The object stays inactive while its components are added and filled in, so their
            // Awake and OnEnable run only at the SetActive(true) below, after Event and
            // spawnAtFeedbackPosition are already set.
            go.SetActive(false);
            var fmod = go.AddComponent<TCM_FeedbackFmod>();
            fmod.Event = fmodEvent;
            fmod.spawnAtFeedbackPosition = false;
            var feedbacks = go.AddComponent<MMFeedbacks>();
            go.SetActive(true);
            return feedbacks;
        }

        /// <summary>
        /// Returns the position of every recorded one-shot whose path matches exactly, in the order
        /// they were played, so Count is the number of plays, Single() asserts exactly one play and
        /// [1] is the second play.
        /// </summary>
        static List<Vector3> Heard(string fmodEvent)
        {
            return RuntimeManager.PlayedOneShots.Where(s => s.path == fmodEvent).Select(s => s.position).ToList();
        }

        static float Parameter(StudioEventEmitter emitter, string name)
        {
            // The FMOD result code is discarded, and only the out value is returned.
            emitter.EventInstance.getParameterByName(name, out float value);
            return value;
        }

        /// <summary>Plays frames until the condition holds (at most the given seconds), then checks it.</summary>
        static void Until(Func<bool> condition, float seconds = 10f, Action eachFrame = null)
        {
            // The condition is tested before each step, so a condition that already holds costs no
            // frame; for example, seconds 0.5 allows at most 30 steps. eachFrame runs after every
            // step, which lets a test act out animation events.
            for (int frame = 0; frame < seconds * 60f && !condition(); frame++)
            {
                EngineLoop.Step();
                eachFrame?.Invoke();
            }
            // Checked once more after the loop, so running out of frames fails the test instead of
            // returning quietly.
            Assert.True(condition());
        }

        /// <summary>The phases seen over the given time, in order, each once per stretch.</summary>
        static List<string> Phases(float seconds, Func<string> phase)
        {
            // Records a phase only when it is non-null and differs from the last recorded one, so
            // null frames do not split a stretch: frames fly, fly, null, fly, smash, smash, fly
            // give fly, smash, fly.
            var seen = new List<string>();
            for (int frame = 0; frame < seconds * 60f; frame++)
            {
                EngineLoop.Step();
                string now = phase();
                if (now != null && (seen.Count == 0 || seen[seen.Count - 1] != now)) seen.Add(now);
            }
            return seen;
        }

        static Health HealthOf(Component c) { return c.GetComponent<Health>(); }

        // ---- 031 Lion Dancer and Lion Drummer ----

        /// <summary>The drum animation as the animator plays it: each Drum trigger sounds the drum and beats once.</summary>
        static Action Drum(TCM_031LionDrummerAI drummer)
        {
            // The returned closure stands in for the animation event of the drum clip, and the
            // tests pass it to Until as eachFrame.
            Animator animator = drummer.GetComponent<Animator>();
            return () =>
            {
                // A trigger reads as true through GetBool until it is reset or consumed, so this
                // sees a pending Drum trigger.
                if (!animator.GetBool(drummer.DrumAnim)) return;
                // Resetting the trigger first makes each Drum trigger sound and beat exactly once;
                // without it the closure would beat on every frame.
                animator.ResetTrigger(drummer.DrumAnim);
                drummer.TCM_DrumSound();
                drummer.TCM_DrumEvent();
            };
        }

        /// <summary>
        /// Builds a floor, a player at x 3, leap points at x -6 and 6, a dancer at -6 that can
        /// jump, and a drummer at -12 whose only active dancer is that dancer.
        /// </summary>
        static (TCM_031LionDancerAI, TCM_031LionDrummerAI, Character) LionDance()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(3f, 0f));
            Transform[] points = { Scene.Point(-6f), Scene.Point(6f) };
            var dancer = Scene.Enemy<TCM_031LionDancerAI>(new Vector2(-6f, 0f), ai =>
            {
                ai.gameObject.AddComponent<CharacterJump>();
                ai.TargetLayer = Scene.PlayerMask;
                ai.DetectRadius = 10f;
                ai.LeapPoints = points;
                // Two emitters: the tests use [0] as the dancer's loop sound and [1] for its
                // Airborne parameter.
                ai.SoundObjects = Scene.Emitters(ai, 2);
                ai.AppearDisappearFeedback = Puff("event:/Lion/Appear");
            });
            var drummer = Scene.Enemy<TCM_031LionDrummerAI>(new Vector2(-12f, 0f), ai =>
            {
                // A drummer idle of 1 second is why the second test sees the Drum trigger set
                // after 2 seconds.
                ai.IdleDuration = 1f;
                ai.ActiveDancers = new List<TCM_031LionDancerAI> { dancer };
                ai.SoundObjects = Scene.Emitters(ai, 2);
            });
            return (dancer, drummer, player);
        }

        [Fact]
        public void LionDancerAppearsThenHopsAcrossOnTheDrummersBeatsAndHides()
        {
            var (dancer, drummer, player) = LionDance();
            SpriteRenderer sprite = dancer.GetComponent<SpriteRenderer>();
            Action drum = Drum(drummer);

            // After half a second the dancer is shown, its appear feedback has played once at its
            // own x of -6, and its loop emitter is playing.
            EngineLoop.Run(0.5f);
            Assert.True(sprite.enabled);
            Assert.Equal(-6f, Heard("event:/Lion/Appear").Single().x);
            Assert.True(dancer.SoundObjects[0].IsPlaying());

            // Beats happen only through the drum closure, so the dancer rises above 1.5 only when
            // the drummer's beats are acted out; its loop sound stops while it leaps.
            Until(() => dancer.transform.position.y > 1.5f, 3f, drum);
            Assert.True(drummer.SoundObjects[0].IsPlaying());
            Assert.False(dancer.SoundObjects[0].IsPlaying());
            Assert.True(dancer.GetComponent<Animator>().GetBool("Leap"));
            Assert.Equal(1f, Parameter(dancer.SoundObjects[1], "Airborne"));

            // The player starts at 10 health, as the warrior test asserts, so any hit drops it
            // below 10.
            Until(() => HealthOf(player).CurrentHealth < 10, 6f, drum);
            // At x 25 the player is 19 units from the far leap point, beyond DetectRadius 10, so
            // the dancer has no target and hides.
            player.transform.position = new Vector3(25f, 0.5f);
            Until(() => !sprite.enabled, 4f, drum);
            // The second appear or disappear feedback plays where the dancer hid, at or past the
            // right leap point at 6.
            Assert.True(Heard("event:/Lion/Appear")[1].x >= 6f);
            Assert.False(dancer.GetComponent<BoxCollider2D>().enabled);
            Assert.Equal(0f, Parameter(dancer.SoundObjects[1], "Airborne"));
            // Two more seconds without a player in range leave it hidden, with no third feedback.
            EngineLoop.Run(2f);
            Assert.False(sprite.enabled);
            Assert.Equal(2, Heard("event:/Lion/Appear").Count);
        }

        [Fact]
        public void LionDancerWaitsForTheBeatAndFallsWithItsDrummer()
        {
            var (dancer, drummer, player) = LionDance();

            // No drum closure runs here, so the Drum trigger stays set and never beats; the dancer
            // stays at -6 with its loop sound playing.
            EngineLoop.Run(2f);
            Assert.True(drummer.GetComponent<Animator>().GetBool("Drum"));
            Assert.Equal(-6f, dancer.transform.position.x);
            Assert.True(dancer.SoundObjects[0].IsPlaying());

            // Killing the drummer takes the dancer down within the same call: no frame is stepped
            // before the asserts.
            HealthOf(drummer).Damage(100, player.gameObject, 0f, 0f);
            Assert.True(dancer.GetComponent<Animator>().GetBool("Death"));
            Assert.False(dancer.gameObject.activeSelf);
        }

        // ---- 032 Dear Warrior ----

        static TCM_032DearWarriorAI Warrior(float x)
        {
            // Five emitters: the tests read [0] as the charge sound with its Charging parameter
            // and [4] as the turn sound.
            return Scene.Enemy<TCM_032DearWarriorAI>(new Vector2(x, 0f), ai =>
            {
                Scene.Melee(ai.gameObject, Scene.PlayerMask);
                ai.TargetLayer = Scene.PlayerMask;
                ai.ObstacleLayer = Scene.Platforms;
                ai.DetectRadius = 10f;
                ai.CloseDetectRadius = 1f;
                ai.PatrolSpeed = 3f;
                ai.ChargeSpeed = 16f;
                // WallHoleDetectDistance and HoleOffsetCheck are what the ledge test relies on to
                // turn the warrior before it walks off the floor.
                ai.WallHoleDetectDistance = 1f;
                ai.HoleOffsetCheck = 0.5f;
                ai.TurnDuration = 0.3f;
                ai.CloseAttackDuration = 0.4f;
                ai.CloseAttackInterval = 0.2f;
                ai.SoundObjects = Scene.Emitters(ai, 5);
            });
        }

        [Fact]
        public void DearWarriorChargesThroughThePlayerThenTurnsAndStrikesUpClose()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(-6f, 0f));
            TCM_032DearWarriorAI warrior = Warrior(0f);
            Animator animator = warrior.GetComponent<Animator>();

            // With the player 6 units to its left, inside DetectRadius 10, the charge starts
            // within half a second, facing left, with Charging at 1.
            Until(() => animator.GetBool("ChargeAttack"), 0.5f);
            Assert.False(warrior.GetComponent<Character>().IsFacingRight);
            Assert.True(warrior.SoundObjects[0].IsPlaying());
            Assert.Equal(1f, Parameter(warrior.SoundObjects[0], "Charging"));

            // At ChargeSpeed 16 the 6 units to the player take about 0.375 s, and the warrior ends
            // past x -5, through the player.
            Until(() => !animator.GetBool("ChargeAttack"), 1.5f);
            Assert.True(warrior.transform.position.x < -5f);
            Assert.Equal(0f, Parameter(warrior.SoundObjects[0], "Charging"));
            // Health after the charge is kept so the close attack can be shown to take off more.
            int afterCharge = HealthOf(player).CurrentHealth;
            Assert.True(afterCharge < 10);

            Until(() => animator.GetBool("CloseAttack"), 2f);
            Assert.True(warrior.GetComponent<TCM_CharacterMeleeAttack>().DamageArea.activeSelf);
            Until(() => HealthOf(player).CurrentHealth < afterCharge, 2f);
        }

        [Fact]
        public void DearWarriorTurnsAtLedgesWithItsSoundAndDoesNotChargeAPlayerBehindAWall()
        {
            // The floor spans x -4 to 4 at y -0.5, the ledge spans -11 to -7, and the wall spans x
            // -6.5 to -5.5 from y 0 to 4, standing between the gap and the player on the ledge at
            // -9.
            Scene.Block(Vector2.down / 2f, new Vector2(8f, 1f));
            Scene.Block(new Vector2(-9f, -0.5f), new Vector2(4f, 1f), "Ledge");
            Scene.Block(new Vector2(-6f, 2f), new Vector2(1f, 4f), "Wall");
            Character player = Scene.Player(new Vector2(-9f, 0f));
            TCM_032DearWarriorAI warrior = Warrior(0f);
            var turns = new List<float>();

            // The turn emitter is stopped each frame after it is checked, so a turn is logged on
            // its first frame and later frames start it fresh; three turns must come within 12
            // seconds.
            Until(() => turns.Count >= 3, 12f, () =>
            {
                if (warrior.SoundObjects[4].IsPlaying()) turns.Add(warrior.transform.position.x);
                warrior.SoundObjects[4].Stop();
            });
            // Every turn happens 2.5 to 4 units from the centre, near a floor edge at ±4, and at
            // least one turn is at the left edge, facing the hidden player.
            Assert.All(turns, x => Assert.InRange(Mathf.Abs(x), 2.5f, 4f));
            Assert.Contains(turns, x => x < 0f);
            // The charge sound never plays and the player keeps all 10 health, so the wall stops
            // any charge.
            Assert.False(warrior.SoundObjects[0].IsPlaying());
            Assert.Equal(10, HealthOf(player).CurrentHealth);
        }

        // ---- 033 Yoga Shooter ----

        static TCM_033YogaShooterAI Owl(float restoreFlightDelay = 0.2f)
        {
            // restoreFlightDelay defaults to 0.2 s, and the drop test passes 1 s so there is time
            // to see the owl stay on the ground.
            TCM_ProjectileWeapon gun = Scene.Gun(Scene.Shot<TCM_Projectile>(60f));
            return Scene.Enemy<TCM_033YogaShooterAI>(new Vector2(8f, 0f), ai =>
            {
                ai.gameObject.AddComponent<CharacterFly>();
                ai.gameObject.AddComponent<CharacterHandleWeapon>().InitialWeapon = gun;
                ai.TargetLayer = Scene.PlayerMask;
                ai.GroundLayer = Scene.Platforms;
                ai.DetectRadius = 12f;
                ai.IdleDuration = 0.5f;
                ai.StayAwayDistance = 4f;
                ai.FlyHeight = 3f;
                ai.FlyTargetOffset = new Vector3(4f, 4f);
                ai.ShootDistance = 3f;
                ai.RestoreFlightDelay = restoreFlightDelay;
                ai.SoundObjects = Scene.Emitters(ai, 3);
            });
        }

        [Fact]
        public void YogaOwlTurnsFliesUpAboveThePlayerAndShootsDownAtIt()
        {
            Scene.Floor();
            Character player = Scene.Player(Vector2.zero);
            TCM_033YogaShooterAI owl = Owl();
            Animator animator = owl.GetComponent<Animator>();

            // Through IdleDuration 0.5 the owl stays where it stands, and only then turns toward
            // the player at its left.
            EngineLoop.Run(0.5f);
            Assert.Equal(new Vector3(8f, 0.5f), owl.transform.position);
            Until(() => animator.GetBool("Turn"), 0.5f);
            Assert.False(owl.GetComponent<Character>().IsFacingRight);

            // Shooting begins once it has climbed toward FlyHeight 3, and its shot heads left and
            // down at the player below.
            Until(() => animator.GetBool("Shoot"), 3f);
            Assert.True(owl.transform.position.y > 2.5f);
            Assert.True(owl.SoundObjects[2].IsPlaying());
            Until(() => Object.FindObjectOfType<Projectile>() != null, 1f);
            Projectile shot = Object.FindObjectOfType<Projectile>();
            Assert.True(shot.Direction.x < 0f && shot.Direction.y < 0f);
            Until(() => HealthOf(player).CurrentHealth < 10, 2f);
        }

        [Fact]
        public void YogaOwlHitInTheAirDropsToTheGroundThenFliesAgain()
        {
            Scene.Floor();
            Character player = Scene.Player(Vector2.zero);
            // RestoreFlightDelay 1 s keeps the owl grounded long enough to check.
            TCM_033YogaShooterAI owl = Owl(1f);
            Until(() => owl.transform.position.y > 2f, 3f);

            // One point of damage while airborne turns AlwaysFlying off, so it falls and lands
            // within a second.
            HealthOf(owl).Damage(1, player.gameObject, 0f, 0f);
            Until(() => owl.GetComponent<CorgiController>().State.IsGrounded, 1f);
            Assert.False(owl.GetComponent<CharacterFly>().AlwaysFlying);
            // Half a second later, still within the 1 s delay, it is resting on the floor at y
            // 0.5.
            EngineLoop.Run(0.5f);
            Assert.Equal(0.5f, owl.transform.position.y, 0.01f);

            // After the delay it climbs past 1.5 with AlwaysFlying back on.
            Until(() => owl.transform.position.y > 1.5f, 3f);
            Assert.True(owl.GetComponent<CharacterFly>().AlwaysFlying);
        }

        // ---- 034 boss Francesca ----

        [Fact]
        public void FrancescaFliesSmashesDownDashesThenTossesHerBoomerang()
        {
            Scene.Floor();
            Character player = Scene.Player(Vector2.zero);
            TCM_ProjectileWeapon boomerang = Scene.Gun(Scene.Shot<TCM_Boomerang>(60f));
            GameObject smoke = Scene.Prefab("Smoke"), crater = Scene.Prefab("Crater");
            var boss = Scene.Enemy<TCM_034BossFrancescaAI>(new Vector2(6f, 0f), ai =>
            {
                ai.gameObject.AddComponent<CharacterFly>();
                ai.gameObject.AddComponent<CharacterDash>();
                ai.gameObject.AddComponent<CharacterHandleWeapon>().InitialWeapon = boomerang;
                Scene.Melee(ai.gameObject, Scene.PlayerMask);
                ai.TargetLayer = Scene.PlayerMask;
                ai.DetectRadius = 10f;
                // Two fly points 2.5 units above the floor, at x -5 and 5.
                ai.FlyPoints = new[] { Scene.Point(-5f, 2.5f), Scene.Point(5f, 2.5f) };
                ai.SmashRadius = 0.5f;
                ai.FlyDuration = 1f;
                ai.PauseBeforeSmash = 0.2f;
                // The chained assignment sets PauseBeforeDash, DashDuration and PauseAfterDash all
                // to 0.3 s.
                ai.PauseBeforeDash = ai.DashDuration = ai.PauseAfterDash = 0.3f;
                ai.TossDuration = 0.5f;
                ai.takeOffSmoke = smoke;
                ai.SmashVFX = crater;
                ai.SoundObjects = Scene.Emitters(ai, 7);
            });
            Animator animator = boss.GetComponent<Animator>();
            bool tossed = false;

            // Phases are tested in priority order, invulnerable first, so a frame where she dashes
            // while another flag is set counts as a dash.
            List<string> phases = Phases(13.5f, () =>
            {
                // Kept apart from the phase function, so a boomerang that exists on any frame
                // counts even if that frame has no phase.
                tossed |= Object.FindObjectOfType<TCM_Boomerang>() != null;
                if (HealthOf(boss).Invulnerable) return "dash";
                if (animator.GetBool("Smash")) return "smash";
                if (animator.GetBool("Shoot")) return "toss";
                return animator.GetBool("Fly") ? "fly" : null;
            });

            // Two fly-and-smash rounds, one dash, one toss, then flying again within 13.5 seconds.
            Assert.Equal(new[] { "fly", "smash", "fly", "smash", "dash", "toss", "fly" }, phases);
            // Instantiated clones are named with "(Clone)", so two craters means one for each
            // smash.
            Assert.Equal(2, Object.FindObjectsOfType<Transform>().Count(t => t.name == "Crater(Clone)"));
            Assert.True(tossed);
            // At least 3 of the player's 10 health is lost over the cycle.
            Assert.True(HealthOf(player).CurrentHealth <= 7);
            Assert.True(animator.GetBool("Notice"));
            Assert.True(boss.SoundObjects[4].IsPlaying());
            Assert.Equal(0f, Parameter(boss.SoundObjects[1], "Airborne"));

            // just taken off again after the toss, she flies her FlyDuration before smashing the player below
            player.transform.position = new Vector3(boss.transform.position.x, 0.5f);
            // 0.3 s is shorter than FlyDuration 1 s, so no smash has started yet.
            EngineLoop.Run(0.3f);
            Assert.False(animator.GetBool("Smash"));
        }

        // ---- 035 boss Barrett ----

        static GameObject Hazards(string name, int count)
        {
            // Each of the count children sits on the enemy layer with a trigger box that takes 1
            // health from the player on touch.
            var holder = new GameObject(name);
            for (int i = 0; i < count; i++)
            {
                GameObject hazard = Scene.Child(holder.transform, name + " " + i);
                hazard.layer = Scene.EnemyLayer;
                hazard.AddComponent<BoxCollider2D>().isTrigger = true;
                var touch = hazard.AddComponent<TCM_DamageOnTouch>();
                touch.TargetLayerMask = Scene.PlayerMask;
                touch.DamageCaused = 1;
            }
            return holder;
        }

        /// <summary>Barrett's arena: portals, points, hazards and winds, in the air right of the player.</summary>
        static TCM_035BossBarrettAI Barrett()
        {
            // Teleport puffs come from a pool, not from a single prefab.
            var puffs = new GameObject("Teleport FX").AddComponent<MMSimpleObjectPooler>();
            puffs.GameObjectToPool = Scene.Prefab("Teleport Puff");
            GameObject landing = Scene.Prefab("Landing");
            // Barrett starts 3 units up at x 4 and falls onto the floor.
            return Scene.Enemy<TCM_035BossBarrettAI>(new Vector2(4f, 3f), ai =>
            {
                ai.gameObject.AddComponent<CharacterJump>();
                Scene.Melee(ai.gameObject, Scene.PlayerMask);
                ai.TargetLayer = Scene.PlayerMask;
                ai.DetectRadius = 10f;
                ai.IdleDuration = ai.MeleeDuration = ai.PortalDuration = 0.3f;
                ai.DelayHazardMove = ai.HazardsMoveDown = ai.HazardMoveOut = 0.3f;
                // One jump attack, one melee and one dance per cycle keeps the phase sequence
                // short enough to check.
                ai.JumpAttackCount = ai.MeleeCount = ai.DanceCount = 1;
                ai.JumpLand = 0.2f;
                ai.JumpDelay = ai.TurnDuration = ai.InfluencerDelayStart = 0.1f;
                ai.JumpSpeed = 20f;
                ai.InfluencerDuration = 1f;
                ai.DestroyProjectile = new GameObject("Destroy Projectiles");
                ai.CenterPoint = Scene.Point(0f);
                ai.InPortalPoints = new[] { Scene.Point(-8f, 4f), Scene.Point(8f, 4f) };
                ai.OutPortalPoints = new[] { Scene.Point(10f, 5f), Scene.Point(-10f, 5f) };
                ai.SidePortals = new[] { Scene.Point(-14f, 4f), Scene.Point(-14f, 1f), Scene.Point(14f, 4f), Scene.Point(14f, 1f) };
                ai.LandingPoints = new[] { Scene.Point(-6f), Scene.Point(6f) };
                ai.Portals = Enumerable.Range(0, 4).Select(i => new GameObject("Portal " + i).AddComponent<Teleporter>()).ToArray();
                ai.LeftHazards = Hazards("Left Wave", 3);
                ai.RightHazards = Hazards("Right Wave", 3);
                ai.InfluencerHazards = Hazards("Influencer", 5);
                ai.windObj = new[] { new GameObject("Wind Left"), new GameObject("Wind Right") };
                // The jump height overshoots to 1.5 at mid jump and settles at 1.
                ai.JumpHeightCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1.5f), new Keyframe(1f, 1f));
                ai.MovingDownCurve = ai.MovingOutCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                ai.LandingVFX = landing;
                ai.TeleportFX = puffs;
                ai.DeathFeedbacks = Puff("event:/Barrett/Death");
                ai.SoundObjects = Scene.Emitters(ai, 7);
            });
        }

        [Fact]
        public void BarrettJumpsInThenRunsHisJumpPortalDanceAndInfluencerPhases()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(-4f, 0f));
            TCM_035BossBarrettAI boss = Barrett();
            Animator animator = boss.GetComponent<Animator>();
            SpriteRenderer sprite = boss.GetComponent<SpriteRenderer>();
            GameObject meleeBox = boss.GetComponent<TCM_CharacterMeleeAttack>().DamageArea;

            // Waits up to a second for him to land, then steps once more so the landing's effects
            // are in place.
            Until(() => boss.GetComponent<CorgiController>().State.IsGrounded, 1f);
            EngineLoop.Step();
            Assert.True(sprite.enabled);
            // He falls straight down at x 4, the portal at index 1 is open, and the Airborne
            // parameter is back to 0.
            Assert.Equal(4f, boss.transform.position.x, 0.01f);
            Assert.True(boss.Portals[1].gameObject.activeSelf);
            Assert.Equal(0f, Parameter(boss.SoundObjects[3], "Airborne"));

            // Priority order: a hidden sprite is a portal trip, then an active melee box, then
            // Dance, then Influencer.
            List<string> phases = Phases(25f, () =>
            {
                if (!sprite.enabled) return "portal";
                if (meleeBox.activeSelf) return "melee";
                if (animator.GetBool("Dance")) return "dance";
                return animator.GetBool("Influencer") ? "influencer" : null;
            });

            // Only the first ten phases are compared, so whatever follows in the 25 seconds does
            // not matter.
            Assert.Equal(new[] { "melee", "portal", "melee", "portal", "dance", "melee", "portal", "melee", "portal", "influencer" }, phases.Take(10));
            Assert.Equal(-34f, boss.LeftHazards.transform.position.x, 0.01f);
            Assert.Equal(new Vector3(-30f, 0f), boss.InfluencerHazards.transform.GetChild(0).position);
            Assert.False(boss.InfluencerHazards.transform.GetChild(4).gameObject.activeSelf);
            // At least half of the player's 10 health is gone.
            Assert.True(HealthOf(player).CurrentHealth <= 5);
        }

        [Fact]
        public void BarrettCriesOutWhenHitAndOnDeathClearsTheArenaAndFallsBeforeHeGoes()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(-4f, 0f));
            TCM_035BossBarrettAI boss = Barrett();
            // The hit is timed for mid jump: high, on the Jump flag and already moving left of x
            // 3.
            Until(() => boss.transform.position.y > 2f && boss.GetComponent<Animator>().GetBool("Jump") && boss.transform.position.x < 3f, 3f);

            HealthOf(boss).Damage(1, player.gameObject, 0f, 0f);
            Assert.True(boss.SoundObjects[6].IsPlaying());

            // The ground-death check is called directly here; it stops every emitter and clears
            // projectiles, portals, winds and influencer hazards while Barrett himself stays
            // active.
            boss.TCM_CheckGroundDeath();
            Assert.All(boss.SoundObjects, s => Assert.False(s.IsPlaying()));
            Assert.True(boss.DestroyProjectile.activeSelf);
            Assert.All(boss.Portals, p => Assert.False(p.gameObject.activeSelf));
            Assert.False(boss.windObj[0].activeSelf || boss.windObj[1].activeSelf || boss.InfluencerHazards.activeSelf);
            Assert.True(boss.gameObject.activeSelf);
            Assert.Empty(Heard("event:/Barrett/Death"));

            // He is deactivated within two seconds; after one more step the death feedback has
            // played once, at floor height y 0.5.
            Until(() => !boss.gameObject.activeSelf, 2f);
            EngineLoop.Step();
            Assert.Equal(0.5f, Heard("event:/Barrett/Death").Single().y, 0.01f);
        }

        // ---- 036 Werewolf ----

        static TCM_036WerewolfAI Werewolf()
        {
            // Rests at x 8 or -8, strikes from 1.5 units away and strikes twice per attack.
            return Scene.Enemy<TCM_036WerewolfAI>(new Vector2(6f, 0f), ai =>
            {
                Scene.Melee(ai.gameObject, Scene.PlayerMask);
                ai.TargetLayer = Scene.PlayerMask;
                ai.DetectRadius = 8f;
                ai.IdleDuration = ai.TransformDuration = ai.AttackDuration = 0.5f;
                ai.TeleportDuration = 0.3f;
                ai.AttackDistance = 1.5f;
                ai.AttackCount = 2;
                ai.RestingArea = new[] { Scene.Point(8f), Scene.Point(-8f) };
                ai.AttackPuffVFX = Puff("event:/Wolf/Puff");
                ai.GroundTeleportFeedback = Puff("event:/Wolf/Ground");
                ai.SoundObjects = Scene.Emitters(ai, 4);
            });
        }

        [Fact]
        public void WerewolfTransformsTeleportsBehindThePlayerStrikesThenRests()
        {
            TCM_Player kid = LevelTests.Kid(Vector2.zero);
            TCM_036WerewolfAI wolf = Werewolf();
            SpriteRenderer sprite = wolf.GetComponent<SpriteRenderer>();
            // Emitter [2] is its idle sound; the transform swaps it for [3] and makes it immune to
            // knockback.
            EngineLoop.Run(0.1f);
            Assert.True(wolf.SoundObjects[2].IsPlaying());

            Until(() => wolf.GetComponent<Animator>().GetBool("Transform"), 1f);
            Assert.False(wolf.SoundObjects[2].IsPlaying());
            Assert.True(wolf.SoundObjects[3].IsPlaying());
            Assert.True(HealthOf(wolf).ImmuneToKnockback);

            Until(() => !sprite.enabled, 1f);
            // The attack puff plays once where it vanished, its spawn point.
            Assert.Equal(new Vector3(6f, 0.5f), Heard("event:/Wolf/Puff").Single());
            Until(() => sprite.enabled, 1f);
            // It reappears 1.5 units (AttackDistance) behind the player at x 0, on the side away
            // from where it came from, and faces right toward the player.
            Assert.Equal(new Vector3(-1.5f, 0.5f), wolf.transform.position);
            Assert.True(wolf.GetComponent<Character>().IsFacingRight);
            Assert.True(wolf.SoundObjects[0].IsPlaying());
            Until(() => HealthOf(kid).CurrentHealth < HealthOf(kid).MaximumHealth, 1f);

            // Exact equality works because it teleports onto the resting point at 8, not walks
            // there.
            Until(() => wolf.transform.position.x == 8f, 4f);
            EngineLoop.Step();
            Assert.Equal(new Vector3(8f, 0.5f), Heard("event:/Wolf/Ground").Single());
            Assert.True(wolf.SoundObjects[2].IsPlaying());
            Assert.False(wolf.GetComponent<Animator>().GetBool("Teleport"));
        }

        [Fact]
        public void WerewolfStrikesFromTheFrontWhenAWallIsBehindThePlayerAndGoesHomeWhenThePlayerIsGone()
        {
            TCM_Player kid = LevelTests.Kid(Vector2.zero);
            // The wall spans x -2 to -1 and blocks the spot behind the player at -1.5, so the wolf
            // has to strike from the front at +1.5, facing left.
            Scene.Block(new Vector2(-1.5f, 1f), new Vector2(1f, 2f), "Wall");
            TCM_036WerewolfAI wolf = Werewolf();
            SpriteRenderer sprite = wolf.GetComponent<SpriteRenderer>();

            Until(() => !sprite.enabled, 2f);
            Until(() => sprite.enabled, 1f);
            Assert.Equal(1.5f, wolf.transform.position.x, 0.01f);
            Assert.False(wolf.GetComponent<Character>().IsFacingRight);

            Until(() => !sprite.enabled, 2f);
            // At x 20 the player is beyond DetectRadius 8, so after vanishing the wolf comes back
            // at its spawn point and plays the ground teleport there.
            kid.transform.position = new Vector3(20f, 0.5f);
            Until(() => sprite.enabled, 1f);
            EngineLoop.Step();
            Assert.Equal(new Vector3(6f, 0.5f), wolf.transform.position);
            Assert.True(wolf.SoundObjects[2].IsPlaying());
            Assert.Equal(new Vector3(6f, 0.5f), Heard("event:/Wolf/Ground").Single());
        }

        [Fact]
        public void WerewolfStrikingFromBeyondItsDetectRadiusStillStrikesItsAttackCount()
        {
            LevelTests.Kid(Vector2.zero);
            TCM_036WerewolfAI wolf = Werewolf();
            // An AttackDistance larger than DetectRadius 8 puts its strike spot outside the
            // radius.
            wolf.AttackDistance = 10f;

            Until(() => Heard("event:/Wolf/Ground").Any(), 8f);
            Assert.Equal(5, Heard("event:/Wolf/Puff").Count);     // out and in for each of its two strikes, then off to rest
            // It rests at one of the two resting points, 8 units from the centre.
            Assert.Equal(8f, Mathf.Abs(Heard("event:/Wolf/Ground").Single().x));
        }
    }
}
