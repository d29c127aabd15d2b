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
        /// <summary>Plays frames until the condition holds; fails if it does not within the time.</summary>
        static void Until(Func<bool> condition, float seconds = 10f)
        {
            for (int i = 0; i < seconds * 60f && !condition(); i++) EngineLoop.Step();
            Assert.True(condition(), "the awaited moment never came");
        }

        static Transform Point(float x, float y)
        {
            var go = new GameObject("Point");
            go.transform.position = new Vector3(x, y);
            return go.transform;
        }

        static void Gun(Component ai)
        {
            ai.gameObject.AddComponent<CharacterHandleWeapon>().InitialWeapon = Scene.Gun(Scene.Shot<TCM_Projectile>());
        }

        static Animator Anim(Component c) { return c.GetComponent<Animator>(); }

        static float Param(FMODUnity.StudioEventEmitter emitter, string name)
        {
            emitter.EventInstance.getParameterByName(name, out float value);
            return value;
        }

        [Fact]
        public void FactoryWorkerRunsThrowsABottleReloadsAndTeleportsAwayFromThePlayer()
        {
            Scene.Floor();
            Character player = Scene.Player(new Vector2(10f, 0f));
            var worker = Scene.Enemy<TCM_024FactoryWorkerAI>(Vector2.zero, ai =>
            {
                ai.TargetLayer = Scene.PlayerMask;
                ai.DetectRadius = 15f;
                ai.IdleDuration = 0.5f;
                ai.ShootDistance = 4f;
                ai.ReloadDuration = ai.DelayBeforeTeleport = 0.5f;
                ai.TeleportDuration = 0.3f;
                ai.HideDuration = 0.5f;
                ai.TeleportPoints = new[] { Point(-12f, 0.5f), Point(25f, 0.5f) };
                ai.SoundObjects = Scene.Emitters(ai, 1);
                Gun(ai);
            });
            int health = player.GetComponent<Health>().CurrentHealth;

            Until(() => Anim(worker).GetBool("ThrowBottle"));
            Assert.InRange(worker.transform.position.x, 5.5f, 7f);
            worker.ShootBottle();
            float x = worker.transform.position.x;
            EngineLoop.Run(0.5f);
            Assert.True(worker.transform.position.x < x - 0.5f);
            Assert.Equal(health - 1, player.GetComponent<Health>().CurrentHealth);

            Until(() => Anim(worker).GetBool("Reload"));
            Assert.True(worker.SoundObjects[0].IsPlaying());
            Until(() => Anim(worker).GetBool("Teleport"));
            Until(() => !worker.GetComponent<SpriteRenderer>().enabled, 1f);
            Until(() => worker.GetComponent<SpriteRenderer>().enabled, 1f);
            Assert.Equal(-12f, worker.transform.position.x, 0.1f);
        }

        [Fact]
        public void FactoryWorkerStaysPutWhileDeactivatedAndTeleportsAtALedgeInsteadOfFalling()
        {
            Scene.Block(new Vector2(0f, -0.5f), new Vector2(10f, 1f));
            Scene.Block(new Vector2(20f, -0.5f), new Vector2(10f, 1f));
            Scene.Player(new Vector2(18f, 0f));
            var worker = Scene.Enemy<TCM_024FactoryWorkerAI>(Vector2.zero, ai =>
            {
                ai.TargetLayer = Scene.PlayerMask;
                ai.DetectRadius = 25f;
                ai.IdleDuration = 0f;
                ai.ShootDistance = 4f;
                ai.TeleportPoints = new[] { Point(-3f, 0.5f), Point(16f, 0.5f) };
                ai.SoundObjects = Scene.Emitters(ai, 1);
            });
            EngineLoop.Step(2);
            worker.Deactivate();
            EngineLoop.Run(1f);
            Assert.Equal(0f, worker.transform.position.x, 0.01f);

            worker.Activate();
            Until(() => Anim(worker).GetBool("Teleport"), 2f);
            Assert.InRange(worker.transform.position.x, 2f, 4.5f);
            Until(() => worker.transform.position.x < -2f);
            Assert.Equal(0.5f, worker.transform.position.y, 0.05f);
        }
    
        [Fact]
        public void CentaurRunsAwayShootingThenJumpsAtThePlayer()
        {
            Scene.Floor();
            Scene.Player(Vector2.zero);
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

            Until(() => Anim(centaur).GetBool("Shoot"));
            Assert.True(Anim(centaur).GetBool("TurnForward"));
            Assert.True(centaur.transform.position.x > 4f);
            Assert.True(centaur.SoundObjects[4].IsPlaying());
            EngineLoop.Step(3);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<Projectile>());

            Until(() => Param(centaur.SoundObjects[1], "Airborne") == 1f);
            float x = centaur.transform.position.x;
            Assert.True(x > 8f && Anim(centaur).GetBool("Jump"));
            Assert.False(centaur.GetComponent<Character>().IsFacingRight);
            EngineLoop.Step(10);
            Assert.True(centaur.transform.position.y > 1f);
            Until(() => Param(centaur.SoundObjects[1], "Airborne") == 0f);
            Assert.True(centaur.transform.position.x < x - 2f);
            Until(() => Anim(centaur).GetBool("TurnBack"), 1f);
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
                ai.FlightPoints = new[] { Point(-6f, 5f), Point(6f, 5f) };
                ai.FlightDuration = 4f;
                ai.ShootCD = 0.5f;
                ai.HoldAfterShootDuration = 0.3f;
                ai.TurnDuration = 0.2f;
                ai.landingPoints = new[] { Point(3f, 3f) };
                ai.SoundObjects = Scene.Emitters(ai, 5);
                ai.gameObject.AddComponent<CharacterFly>().AlwaysFlying = true;
                Gun(ai);
            });

            Until(() => Anim(scientist).GetBool("Shoot"));
            Assert.Equal(0f, scientist.transform.position.x, 0.6f);
            Assert.True(scientist.SoundObjects[1].IsPlaying() && scientist.SoundObjects[4].IsPlaying());
            EngineLoop.Step(3);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<Projectile>());

            Until(() => Anim(scientist).GetBool("Turn"));
            Assert.Equal(6f, scientist.transform.position.x, 0.6f);
            Assert.True(scientist.SoundObjects[2].IsPlaying());

            Until(() => Anim(scientist).GetBool("Down"));
            Assert.False(scientist.SoundObjects[1].IsPlaying());
            Assert.True(scientist.SoundObjects[0].IsPlaying());
            Assert.Equal(3f, scientist.transform.position.x, 0.1f);
            EngineLoop.Run(0.6f);
            Assert.Equal(0.5f, scientist.transform.position.y, 0.05f);
        }
    
        [Fact]
        public void FartColleagueFartsAlongTheFloorTurnsUpAWallAndOverItsTop()
        {
            Scene.Floor();
            Scene.Block(new Vector2(4f, 2f), new Vector2(2f, 4f), "Wall");
            Scene.Player(new Vector2(-3f, 0f));
            var colleague = Scene.Enemy<TCM_026FartColleagueAI>(Vector2.zero, ai =>
            {
                ai.TargetLayer = Scene.PlayerMask;
                ai.GroundLayer = Scene.Platforms;
                ai.CornerRaycastDistance = 0.5f;
                ai.DownFrontRaycastDistance = 1f;
                ai._ridingDuration = 20f;
                ai.SoundObjects = Scene.Emitters(ai, 2);
                ai.gameObject.AddComponent<CharacterFly>();
                Gun(ai);
            });
            FMODUnity.StudioEventEmitter fart = colleague.SoundObjects[1];

            Until(() => Anim(colleague).GetBool("Turn"));
            Assert.Equal(2.5f, colleague.transform.position.x, 0.05f);
            Assert.Equal(1f, Param(fart, "Turning"));
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<Projectile>());
            Until(() => !Anim(colleague).GetBool("Turn"), 1f);
            Assert.Equal(90f, colleague.transform.eulerAngles.z, 0.5f);
            Assert.True(fart.IsPlaying() && Param(fart, "Turning") == 0f);

            Until(() => colleague.transform.eulerAngles.z < 1f);
            Assert.Equal(2.5f, colleague.transform.position.x, 0.05f);
            Assert.InRange(colleague.transform.position.y, 4.4f, 5f);
            Until(() => colleague.transform.position.x > 4.5f, 1f);
            Assert.InRange(colleague.transform.position.y, 4.4f, 5f);
            Until(() => Mathf.Abs(colleague.transform.eulerAngles.z - 270f) < 0.5f);
            Assert.InRange(colleague.transform.position.x, 5.4f, 5.8f);
            EngineLoop.Run(0.5f);
            Assert.InRange(colleague.transform.position.x, 5.4f, 5.8f);
            Assert.True(colleague.transform.position.y < 3.5f);
        }
    }
}
