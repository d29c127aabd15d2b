/*
 * Tests the entity base class and the character pieces built on it. Each test builds a small scene
 * through the Scene helper, sets a component's fields in the setup lambda, advances EngineLoop by
 * frames or simulated seconds, and then checks positions, health, energy, flags, sounds and the
 * UnityEvents raised. Numbers in the assertions follow from the set durations and speeds, as
 * traced at each test.
 */
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using SyviNo;
using Thinksquirrel.CShake;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Jobs B1-B9: the entity base, health, damage on touch, energy, melee, the hit switch and the first enemies.</summary>
    public class CharacterTests : EngineTest
    {
        [Fact]
        public void EntityStartsHiddenThenAppearsAndDisappearsAtItsSpeed()
        {
            Scene.Floor();
            Scene.Player(new Vector2(8f, 0f));
            // StartAppeared = false keeps the entity hidden: its sprite is off and IsAppeared is
            // false until Appear is called.
            var ai = Scene.Enemy<TCM_EnemyAI>(Vector2.zero, e => e.StartAppeared = false);
            EngineLoop.Step(2);
            Assert.False(ai.GetComponent<SpriteRenderer>().enabled);
            Assert.False(ai.IsAppeared());

            // The bounds fit a speed of 5 units per second. The 4.5-unit drop from y = 5 to 0.5
            // takes 0.9 s, so after 0.45 s it sits near y = 2.75, and after 1.05 s it has arrived.
            ai.Appear(new Vector2(0f, 5f), new Vector2(0f, 0.5f), 5f);
            EngineLoop.Run(0.45f);
            Assert.InRange(ai.transform.position.y, 2f, 3.5f);
            EngineLoop.Run(0.6f);
            Assert.Equal(0.5f, ai.transform.position.y, 2);
            Assert.True(ai.IsAppeared() && ai.GetComponent<SpriteRenderer>().enabled && ai.GetComponent<BoxCollider2D>().enabled);

            // Moving 3 units at speed 10 takes 0.3 s, within the 0.5 s run. Disappearing turns the
            // sprite off again.
            ai.Disappear(new Vector2(3f, 0.5f), 10f);
            EngineLoop.Run(0.5f);
            Assert.Equal(3f, ai.transform.position.x, 1);
            Assert.False(ai.IsAppeared() || ai.GetComponent<SpriteRenderer>().enabled);

            ai.Deactivate();
            Assert.False(ai.IsActivated());
            ai.Activate();
            Assert.True(ai.IsActivated());

            // The effect is given a lifespan of 0.5 s, so after 0.6 s its object is destroyed, and
            // Unity's == null reports destroyed objects as null.
            ai.PlayVfx(Scene.Prefab("Dust").AddComponent<ParticleSystem>(), ai.transform, 0.5f);
            GameObject dust = Object.FindObjectOfType<ParticleSystem>().gameObject;
            EngineLoop.Run(0.6f);
            Assert.True(dust == null, "the effect's object is gone after its lifespan");
        }

        [Fact]
        public void EntityTurnsOffTheInputOfCorgisOwnInputManager()
        {
            var input = new GameObject("Input Manager").AddComponent<InputManager>();
            var ai = Scene.Player(Vector2.zero, go => go.AddComponent<TCM_EntityAI>()).GetComponent<TCM_EntityAI>();
            EngineLoop.Step(2);
            // The entity must switch off detection on Corgi's own InputManager, not only on the
            // game's input manager.
            ai.DisableInput();
            Assert.False(input.InputDetectionActive);
        }

        [Fact]
        public void EntityDetectsThePlayerByRadiusAndLineUnlessAWallIsBetween()
        {
            Scene.Floor();
            Scene.Player(new Vector2(4f, 0f));
            var ai = Scene.Enemy<TCM_EnemyAI>(Vector2.zero);
            EngineLoop.Step(3);
            var offset = new Vector2(0f, 0f);

            // The player is 4 units away, so a radius of 5 reaches it and a radius of 2 does not.
            Assert.True(ai.DetectTargetRadius(5f, Vector3.zero, Scene.PlayerMask));
            Assert.False(ai.DetectTargetRadius(2f, Vector3.zero, Scene.PlayerMask));
            // With only the first flag set, a 6-long line from the entity reaches the player at x
            // = 4. With only the third flag set, it does not.
            Assert.True(ai.DetectTargetLine(1f, 6f, offset, TCM_EntityAI.DetectRayMethod.RAY, true, false, false, false, Scene.PlayerMask, Scene.Platforms));
            Assert.True(ai.DetectTargetLine(1f, 6f, offset, TCM_EntityAI.DetectRayMethod.WIDE_RAY, true, false, false, false, Scene.PlayerMask, Scene.Platforms));
            Assert.False(ai.DetectTargetLine(1f, 6f, offset, TCM_EntityAI.DetectRayMethod.RAY, false, false, true, false, Scene.PlayerMask, Scene.Platforms));
            var above = new Vector2(0f, 4f);
            // From 4 units above, with the fourth flag, a width of 9 reaches the player and a
            // width of 1 misses.
            Assert.True(ai.DetectTargetLine(9f, 4f, above, TCM_EntityAI.DetectRayMethod.WIDE_RAY, false, false, false, true, Scene.PlayerMask, Scene.Platforms));
            Assert.False(ai.DetectTargetLine(1f, 4f, above, TCM_EntityAI.DetectRayMethod.WIDE_RAY, false, false, false, true, Scene.PlayerMask, Scene.Platforms));

            // A 0.5-wide wall at x = 2 stands between the entity and the player, with its faces at
            // 1.75 and 2.25. It blocks the line, and DetectWall finds it within 2 units only for
            // the first flag.
            Scene.Block(new Vector2(2f, 1f), new Vector2(0.5f, 2f), "Wall");
            EngineLoop.Step();
            Assert.False(ai.DetectTargetLine(1f, 6f, offset, TCM_EntityAI.DetectRayMethod.RAY, true, false, false, false, Scene.PlayerMask, Scene.Platforms));
            Assert.True(ai.DetectWall(true, false, Vector2.zero, 2f, ""));
            Assert.False(ai.DetectWall(false, true, Vector2.zero, 2f, ""));
        }

        [Fact]
        public void EntitySeesAHoleWhereTheFloorEnds()
        {
            // The ground block spans x from -2 to 2 with its top at y = 0. The probe offset of 1
            // from the entity at x = 1 reaches the floor's end at x = 2.
            Scene.Block(new Vector2(0f, -0.5f), new Vector2(4f, 1f));
            Scene.Player(new Vector2(-1.5f, 0f));
            var ai = Scene.Enemy<TCM_EnemyAI>(new Vector2(1f, 0f));
            EngineLoop.Step(3);

            Assert.True(ai.DetectHole(true, false, new Vector2(1f, 0f), 1f));
            Assert.False(ai.DetectHole(false, true, new Vector2(1f, 0f), 1f));
            // Above x = -1 the downward search hits the top at y = 0, 3 below the start point.
            // Above x = 3 there is no ground, so the point comes back unchanged and the distance
            // is -1.
            Assert.Equal(new Vector3(-1f, 0f), ai.GetPointOnGround(new Vector3(-1f, 3f), 8f));
            Assert.Equal(new Vector3(3f, 3f), ai.GetPointOnGround(new Vector3(3f, 3f), 8f));
            Assert.Equal(3f, ai.GetDistanceToGround(new Vector3(-1f, 3f), 8f), 3);
            Assert.Equal(-1f, ai.GetDistanceToGround(new Vector3(3f, 3f), 8f));
        }

        [Fact]
        public void HealthTakesDamageIsInvulnerableForAWhileDiesAtZeroAndRevives()
        {
            Scene.Floor();
            Scene.Player(new Vector2(8f, 0f));
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            var shake = camera.AddComponent<CameraShake>();
            var played = new List<string>();
            FmodAudioEvent.Delegate listen = (e, at, delay) => played.Add(e);
            FmodAudioEvent.Register(listen);
            TCM_Health health = null;
            int hits = 0, deaths = 0;
            Scene.Character("Crate", Vector2.zero, Scene.EnemyLayer, Character.CharacterTypes.AI, go =>
            {
                health = go.GetComponent<TCM_Health>();
                health.InitialHealth = 3;
                health.ApplyCameraShakeOnDeath = true;
                health.CameraShakeOnDeath = ScriptableObject.CreateInstance<TCM_CameraShakeObj>();
                var feedbacks = Scene.Child(health, "Death Feedbacks");
                feedbacks.AddComponent<TCM_FeedbackFmod>().Event = "event:/Death";
                health.DeathFeedbacks = feedbacks.AddComponent<MMFeedbacks>();
            });
            health.OnHit += () => hits++;
            health.OnDeath += () => deaths++;
            var hitter = new GameObject("Hitter");

            // The second hit comes while the first one's 0.5 s invulnerability lasts, so it is
            // ignored: health 3 - 2 = 1 and only one hit is counted.
            health.Damage(2, hitter, 0.1f, 0.5f);
            health.Damage(2, hitter, 0.1f, 0.5f);
            Assert.Equal(1, health.CurrentHealth);
            Assert.Equal(1, hits);
            // After 0.6 s the invulnerability is over. The third hit takes the remaining 1 point,
            // and the health reads 0.
            EngineLoop.Run(0.6f);
            health.Damage(2, hitter, 0.1f, 0.5f);

            Assert.Equal(0, health.CurrentHealth);
            Assert.Equal(1, deaths);
            // The listener is removed before asserting, so it gathers only this test's sounds. The
            // death feedback plays its one event and the camera shakes once.
            FmodAudioEvent.Unregister(listen);
            Assert.Equal(new[] { "event:/Death" }, played);
            Assert.Single(shake.Shakes);
            // The dead object is switched off only on the next step. Revive, after reactivating
            // it, restores the initial 3.
            EngineLoop.Step();
            Assert.False(health.gameObject.activeSelf);

            health.gameObject.SetActive(true);
            health.Revive();
            Assert.Equal(3, health.CurrentHealth);
        }

        [Fact]
        public void DamageOnTouchHurtsAndKnocksBackOnlyItsTargetsAndCanHurtItself()
        {
            Scene.Floor();
            var player = Scene.Player(new Vector2(0.6f, 0f));
            var bystander = Scene.Character("Bystander", new Vector2(-0.6f, 0f), Scene.EnemyLayer, Character.CharacterTypes.AI);
            TCM_DamageOnTouch spikes = null;
            var spikesObject = Scene.Character("Spikes", Vector2.zero, Scene.PlatformLayer + 1, Character.CharacterTypes.AI, go =>
            {
                // StopUpdate keeps the spikes' controller from moving them, so they stay between
                // the player at 0.6 and the bystander at -0.6.
                go.GetComponent<CorgiController>().StopUpdate();
                spikes = go.AddComponent<TCM_DamageOnTouch>();
                spikes.TargetLayerMask = Scene.PlayerMask;
                spikes.DamageCaused = 3;
                spikes.DamageTakenEveryTime = 1;
                spikes.KnockbackAfterFreezeFrame = false;
            });
            var hurt = new List<Health>();
            spikes.OnDamageHit += h => hurt.Add(h);

            EngineLoop.Run(0.2f);

            // The player drops from 10 to 7 and is pushed right. The bystander, outside the target
            // mask, keeps all 10. The spikes lose their 1 point per hit, so 9 means they struck
            // exactly once in 0.2 s.
            Assert.Equal(7, player.GetComponent<Health>().CurrentHealth);
            Assert.True(player.transform.position.x > 0.7f);
            Assert.Equal(10, bystander.GetComponent<Health>().CurrentHealth);
            Assert.Equal(9, spikesObject.GetComponent<Health>().CurrentHealth);
            Assert.Contains(player.GetComponent<Health>(), hurt);
            Assert.DoesNotContain(bystander.GetComponent<Health>(), hurt);
        }

        [Fact]
        public void EnergyIsSpentThenRecoversAfterItsDelayUpToTheMaximum()
        {
            Scene.Managers();
            Scene.Floor();
            var player = Scene.Player(Vector2.zero, go =>
            {
                var e = go.AddComponent<TCM_Energy>();
                e.DefaultMaxEnergy = 5;
                e.RecoveryDuration = 0.5f;
            });
            var energy = player.GetComponent<TCM_Energy>();
            EngineLoop.Step();
            Assert.Equal(5, energy.CurrentEnergy);

            // Spending 3 of 5 leaves 2. At 0.4 s none has come back yet, and by 0.6 s one point
            // has returned, matching the 0.5 s RecoveryDuration.
            energy.CurrentEnergy -= 3;
            EngineLoop.Run(0.4f);
            Assert.Equal(2, energy.CurrentEnergy);
            EngineLoop.Run(0.2f);
            Assert.Equal(3, energy.CurrentEnergy);
            // Two more seconds would give more than the two missing points, but energy stops at
            // DefaultMaxEnergy. Assigning 9 is clamped to 5 in the same way.
            EngineLoop.Run(2f);
            Assert.Equal(5, energy.CurrentEnergy);
            energy.CurrentEnergy = 9;
            Assert.Equal(5, energy.CurrentEnergy);
        }

        [Fact]
        public void MeleeTurnsItsDamageBoxOnForItsTimeWithACooldownAndOnlyWhenPermitted()
        {
            Scene.Floor();
            var player = Scene.Player(new Vector2(5f, 0f));
            TCM_CharacterMeleeAttack melee = null;
            var ai = Scene.Enemy<TCM_EnemyAI>(Vector2.zero, e =>
            {
                melee = Scene.Melee(e.gameObject, Scene.PlayerMask);
                melee.ActiveDuration = 0.2f;
                melee.MeleeCooldown = 0.5f;
            });
            EngineLoop.Step(2);
            GameObject box = melee.ReturnDamageBox();
            Assert.False(box.activeSelf);

            // The damage box is on for ActiveDuration 0.2 s, so it is off by 0.25 s. A new attack
            // then is refused because the 0.5 s cooldown has not run out, but by 0.55 s it is
            // accepted.
            ai.StartMelee();
            Assert.True(ai.CheckMelee() && box.activeSelf);
            EngineLoop.Run(0.25f);
            Assert.False(ai.CheckMelee() || box.activeSelf);
            ai.StartMelee();
            Assert.False(ai.CheckMelee());
            EngineLoop.Run(0.3f);
            ai.StartMelee();
            Assert.True(ai.CheckMelee());
            // The second accepted attack advances the combo to 1. ResetCombo returns it to 0, and
            // StopMelee switches the box off at once.
            Assert.Equal(1, melee.ComboIndex);
            ai.ResetCombo();
            Assert.Equal(0, melee.ComboIndex);
            ai.StopMelee();
            Assert.False(box.activeSelf);

            EngineLoop.Run(1f);
            // After the cooldown has fully passed, only the missing permission can refuse this
            // attack.
            melee.PermitAbility(false);
            ai.StartMelee();
            Assert.False(ai.CheckMelee());
        }

        [Fact]
        public void JumpActsOnlyWhenPermitted()
        {
            Scene.Floor();
            var player = Scene.Player(Vector2.zero, go => go.AddComponent<TCM_CharacterJump>());
            var jump = player.GetComponent<TCM_CharacterJump>();
            EngineLoop.Step(3);

            jump.PermitAbility(false);
            jump.JumpStart();
            EngineLoop.Run(0.2f);
            // Without permission JumpStart does nothing, and the character stays at its resting
            // height of 0.5.
            Assert.Equal(0.5f, player.transform.position.y, 2);

            jump.PermitAbility(true);
            jump.JumpStart();
            EngineLoop.Run(0.2f);
            Assert.True(player.transform.position.y > 1.5f);
        }

        [Fact]
        public void HitSwitchTogglesBetweenItsTwoStatesOnEachHit()
        {
            Scene.Floor();
            Scene.Player(new Vector2(8f, 0f));
            var log = new List<string>();
            var lever = new GameObject("Hit Switch");
            // The lever is built inactive, so its fields and listeners are set before it enables.
            // With AutoActivation it then raises the off event once.
            lever.SetActive(false);
            lever.transform.position = new Vector3(0f, 3f);
            lever.AddComponent<BoxCollider2D>().isTrigger = true;
            var hitSwitch = lever.AddComponent<TCM_HitActivation>();
            hitSwitch.OnlyAffectsPlayer = false;
            hitSwitch.AutoActivation = true;
            hitSwitch.ue_LeverOn = new UnityEngine.Events.UnityEvent();
            hitSwitch.ue_LeverOff = new UnityEngine.Events.UnityEvent();
            hitSwitch.ue_LeverOn.AddListener(() => log.Add("on"));
            hitSwitch.ue_LeverOff.AddListener(() => log.Add("off"));
            lever.SetActive(true);
            Assert.Equal(new[] { "off" }, log);

            var swing = new GameObject("Swing");
            swing.transform.position = new Vector3(0f, 3f);
            swing.AddComponent<BoxCollider2D>().isTrigger = true;
            // The swing overlaps the lever at (0, 3). Each time it enters the trigger the lever
            // flips: on at the first entry, and off again after it is hidden and shown once more.
            EngineLoop.Step();
            swing.SetActive(false);
            EngineLoop.Step();
            swing.SetActive(true);
            EngineLoop.Step();

            Assert.Equal(new[] { "off", "on", "off" }, log);
        }

        [Fact]
        public void TemplateEnemyIdlesThenWalksTowardThePlayerAndTurnsAtWalls()
        {
            Scene.Floor();
            Scene.Player(new Vector2(-4f, 0f));
            var ai = Scene.Enemy<TCM_000TemplateEnemyAI>(Vector2.zero, e =>
            {
                e.TargetLayer = Scene.PlayerMask;
                e.IdleDuration = 0.5f;
            });
            // With IdleDuration 0.5, the enemy has not moved at 0.4 s. By 1 s it has walked left
            // toward the player at x = -4 and faces left.
            EngineLoop.Run(0.4f);
            Assert.Equal(0f, ai.transform.position.x, 2);

            EngineLoop.Run(0.6f);
            Assert.True(ai.transform.position.x < -0.5f);
            Assert.False(ai.GetComponent<Character>().IsFacingRight);
        }

        [Fact]
        public void TrolleyPusherRushesAtThePlayerDriftsBeforeAWallThenTires()
        {
            Scene.Floor();
            // The wall's left face is at x = 11.5, and the enemy must drift before reaching it.
            Scene.Block(new Vector2(12f, 2f), new Vector2(1f, 4f), "Wall");
            Scene.Player(new Vector2(3f, 0f));
            var ai = Scene.Enemy<TCM_002FlamingTrolleyPusherAI>(Vector2.zero, e =>
            {
                e.SoundObjects = Scene.Emitters(e, 4);
                e.FireTrail = Scene.Child(e, "Fire Trail").AddComponent<ParticleSystem>();
                e.TargetLayer = Scene.PlayerMask;
                e.GroundLayer = Scene.Platforms;
                e.DriftFromWallDistance = 2f;
                e.RushDuration = 2f;
                e.TiredAnimation = "Tired";
            });
            var animator = ai.GetComponent<Animator>();
            EngineLoop.Run(0.3f);
            // Within 0.3 s the rush has begun: the StartRun flag is set, the fire trail emits, and
            // emitter 1 plays while emitter 0 is silent.
            Assert.True(animator.GetBool("StartRun") && ai.FireTrail.enableEmission && ai.SoundObjects[1].IsPlaying());
            Assert.False(ai.SoundObjects[0].IsPlaying());

            // By 1.3 s the enemy has rushed past the player at x = 3 and is drifting short of the
            // wall.
            EngineLoop.Run(1f);
            Assert.True(ai.transform.position.x > 3f);
            Assert.True(animator.GetBool("Drift"));
            Assert.True(ai.transform.position.x < 11f);

            // By 2.8 s the 2 s RushDuration is over. The enemy is tired, the trail is off, and
            // emitter 0 plays.
            EngineLoop.Run(1.5f);
            Assert.True(animator.GetBool("Tired"));
            Assert.False(ai.FireTrail.enableEmission);
            Assert.True(ai.SoundObjects[0].IsPlaying());
        }

        [Fact]
        public void TelemarketerStandsAndStrikesThePlayerInALoopAndCriesWhenHit()
        {
            Scene.Floor();
            var player = Scene.Player(new Vector2(1.5f, 0f));
            var ai = Scene.Enemy<TCM_003TelemarketerAI>(Vector2.zero, e =>
            {
                e.SoundObjects = Scene.Emitters(e, 3);
                e.IdleDuration = 0.5f;
                // The third Melee argument sets the damage that the asserts below read as 2 per
                // strike. The cooldown of 0.3 s lets the strikes repeat.
                Scene.Melee(e.gameObject, Scene.PlayerMask, 2).MeleeCooldown = 0.3f;
            });
            var health = player.GetComponent<Health>();
            // Immunity to knockback keeps the player within the enemy's reach, so the strikes can
            // repeat without either side moving.
            health.ImmuneToKnockback = true;

            EngineLoop.Run(0.5f);
            // One strike of 2 lands by 0.5 s, leaving 8. By 2 s at least one more has landed,
            // while the enemy stays at x = 0.
            Assert.Equal(8, health.CurrentHealth);
            Assert.True(ai.SoundObjects[0].IsPlaying());
            EngineLoop.Run(1.5f);
            Assert.True(health.CurrentHealth <= 6);
            Assert.Equal(0f, ai.transform.position.x, 2);

            ai.GetComponent<Health>().Damage(1, player.gameObject, 0f, 0f);
            // Being hit makes the enemy play emitter 2.
            Assert.True(ai.SoundObjects[2].IsPlaying());
        }
    }
}
