/*
 * Tests the sound manager, the FMOD feedback, the audio menu, camera shakes and the
 * play-on-disable effect. Results are read from RuntimeManager.PlayedOneShots, VCA volumes and
 * CameraShake.Shakes rather than from any audio output. Time moves with EngineLoop.Run in seconds
 * or Step in frames, and each delay is checked by running just short of it and then just past it.
 * Most tests create a TCM_SoundManager before anything plays, and objects are built inactive so
 * their fields are set before they wake.
 */
using FMODUnity;
using MoreMountains.Feedbacks;
using SyviNo;
using Thinksquirrel.CShake;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Jobs F1, F2, F4, F5, F6: the sound manager, the FMOD feedback, the audio menu, camera shakes, effects on enable.</summary>
    public class SoundTests : EngineTest
    {
        static TCM_SoundManager SoundManager() { return new GameObject("Sound Manager").AddComponent<TCM_SoundManager>(); }

        /// <summary>
        /// Reads a VCA's current volume by its path, such as "vca:/Main".
        /// </summary>
        static float Volume(string vca)
        {
            RuntimeManager.GetVCA(vca).getVolume(out float volume);
            return volume;
        }

        /// <summary>An MMFeedbacks whose one entry plays the FMOD event.</summary>
        static MMFeedbacks SoundFeedback(string fmodEvent, float delay, bool atFeedbackPosition, Transform parent = null)
        {
            var go = new GameObject("Feedbacks");
            // With a null parent the object stays at the root; false keeps the local position
            // unchanged on parenting.
            go.transform.SetParent(parent, false);
            // Inactive so Event, Delay and the position flag are set before MMFeedbacks starts.
            go.SetActive(false);
            var fmod = go.AddComponent<TCM_FeedbackFmod>();
            fmod.Event = fmodEvent;
            fmod.Delay = delay;
            fmod.spawnAtFeedbackPosition = atFeedbackPosition;
            var feedbacks = go.AddComponent<MMFeedbacks>();
            go.SetActive(true);
            return feedbacks;
        }

        [Fact]
        public void TriggeredEventPlaysAtItsPositionOnlyOnceItsDelayHasPassed()
        {
            SoundManager();

            FmodAudioEvent.Trigger("event:/SFX/Door", new Vector3(3f, 2f, 0f), 0.5f);
            // 0.45 s is short of the 0.5 s delay and the next 0.1 s passes it; the one shot keeps
            // the triggered path and position.
            EngineLoop.Run(0.45f);
            Assert.Empty(RuntimeManager.PlayedOneShots);

            EngineLoop.Run(0.1f);
            var played = Assert.Single(RuntimeManager.PlayedOneShots);
            Assert.Equal("event:/SFX/Door", played.path);
            Assert.Equal(new Vector3(3f, 2f, 0f), played.position);
            Assert.True(played.time >= 0.5f);
        }

        [Fact]
        public void DelayedEventWaitsWhileTheGameIsPaused()
        {
            SoundManager();
            FmodAudioEvent.Trigger("event:/SFX/Door", Vector3.zero, 0.5f);

            // With time stopped a full second passes with nothing played; once time runs again
            // another 0.55 scaled seconds passes the delay.
            Time.timeScale = 0f;
            EngineLoop.Run(1f);
            Assert.Empty(RuntimeManager.PlayedOneShots);

            Time.timeScale = 1f;
            EngineLoop.Run(0.55f);
            Assert.Single(RuntimeManager.PlayedOneShots);
        }

        [Fact]
        public void LosingFocusMutesTheMasterVcaAndRegainingItRestoresTheSavedVolume()
        {
            SoundManager();
            Scene.Progress().MasterVolume = 0.6f;

            // Losing focus mutes only the Main VCA; SFX stays at 1, and regaining focus brings
            // Main back to the progress manager's 0.6.
            EngineLoop.SetFocus(false);
            Assert.Equal(0f, Volume("vca:/Main"));
            Assert.Equal(1f, Volume("vca:/SFX"));

            EngineLoop.SetFocus(true);
            Assert.Equal(0.6f, Volume("vca:/Main"));
        }

        [Fact]
        public void HurtCharacterPlaysItsDamageSoundAtTheFeedback()
        {
            SoundManager();
            Scene.Floor();
            var player = Scene.Player(new Vector2(2f, 0f));
            player.GetComponent<TCM_Health>().DamageFeedbacks = SoundFeedback("event:/SFX/Hurt", 0.2f, true, player.transform);
            // The feedback sits one unit above the player, and spawnAtFeedbackPosition is true, so
            // the sound plays at the player's position plus (0, 1, 0).
            player.GetComponent<TCM_Health>().DamageFeedbacks.transform.localPosition = new Vector3(0f, 1f, 0f);
            EngineLoop.Step();

            player.GetComponent<TCM_Health>().Damage(1, new GameObject("Stapler"), 0f, 0f);
            // 0.1 s is short of the 0.2 s delay and 0.3 s in all passes it.
            EngineLoop.Run(0.1f);
            Assert.Empty(RuntimeManager.PlayedOneShots);
            EngineLoop.Run(0.2f);

            var played = Assert.Single(RuntimeManager.PlayedOneShots);
            Assert.Equal("event:/SFX/Hurt", played.path);
            Assert.Equal(player.transform.position + new Vector3(0f, 1f, 0f), played.position);
        }

        [Fact]
        public void AudioMenuSlidersSetTheVcaVolumesAndTheSettingsFileKeepsThem()
        {
            TCM_ProgressManager progress = Scene.Progress();
            // Set before the menu wakes, so the SFX slider starts at 0.8.
            progress.SfxVolume = 0.8f;
            var go = new GameObject("Audio Menu");
            go.SetActive(false);
            var menu = go.AddComponent<TCM_AudioMenu>();
            menu.MasterVolumeSlider = Scene.Child(menu, "Master").AddComponent<Slider>();
            menu.SfxSlider = Scene.Child(menu, "SFX").AddComponent<Slider>();
            menu.BgmSlider = Scene.Child(menu, "Music").AddComponent<Slider>();
            menu.VoSlider = Scene.Child(menu, "Voice").AddComponent<Slider>();
            go.SetActive(true);
            Assert.Equal(0.8f, menu.SfxSlider.value);

            // After a frame the Main and Music VCAs follow their sliders; SFX keeps 0.8 and the
            // untouched VO stays at 1.
            menu.MasterVolumeSlider.value = 0.3f;
            menu.BgmSlider.value = 0.5f;
            EngineLoop.Step();
            Assert.Equal(0.3f, Volume("vca:/Main"));
            Assert.Equal(0.8f, Volume("vca:/SFX"));
            Assert.Equal(0.5f, Volume("vca:/Music"));
            Assert.Equal(1f, Volume("vca:/VO"));

            // A new progress manager made after the first is destroyed starts with the slider
            // values, so they outlived it.
            go.SetActive(false);
            Object.Destroy(progress.gameObject);
            TCM_ProgressManager next = Scene.Progress();
            Assert.Equal(0.3f, next.MasterVolume);
            Assert.Equal(0.8f, next.SfxVolume);
            Assert.Equal(0.5f, next.BgmVolume);
        }

        [Fact]
        public void ShakeReachesTheCamerasAfterItsDelayWeakerFarAway()
        {
            // The MainCamera tag lets the shake find the main camera; the UI camera gets no tag.
            var main = new GameObject("Main Camera") { tag = "MainCamera" };
            main.AddComponent<Camera>();
            CameraShake mainShake = main.AddComponent<CameraShake>();
            CameraShake uiShake = new GameObject("UI Camera").AddComponent<CameraShake>();
            var preset = ScriptableObject.CreateInstance<TCM_CameraShakeObj>();
            // The explosions stand at x = 0 and x = 15, 0 and 15 units from the camera at the
            // origin.
            preset.FalloffDistance = 20f;
            foreach (float x in new[] { 0f, 15f })
            {
                var go = new GameObject("Explosion");
                go.SetActive(false);
                go.transform.position = new Vector3(x, 0f, 0f);
                var source = go.AddComponent<TCM_PlayCameraShake>();
                source.CameraShake = preset;
                source.Delay = 0.5f;
                go.SetActive(true);
            }

            EngineLoop.Run(0.45f);
            Assert.Empty(mainShake.Shakes);

            EngineLoop.Run(0.1f);
            Assert.Equal(preset.ShakeAmount, mainShake.Shakes[0].ShakeAmount);
            // The far source, three quarters of the way out to the 20-unit falloff, is expected to
            // shake at a quarter of the amount.
            Assert.Equal(preset.ShakeAmount * 0.25f, mainShake.Shakes[1].ShakeAmount);
            // The UI camera receives the same shakes as the main one.
            Assert.Equal(mainShake.Shakes, uiShake.Shakes);
        }

        [Fact]
        public void EffectSetToPlayOnDisablePlaysWhenItsObjectIsDisabledNotEnabled()
        {
            SoundManager();
            // No delay and not placed at the feedback, so the sound is expected at the crate's
            // position (4, 1, 0) instead.
            MMFeedbacks puff = SoundFeedback("event:/SFX/Puff", 0f, false);
            var go = new GameObject("Crate");
            go.SetActive(false);
            go.transform.position = new Vector3(4f, 1f, 0f);
            var effect = go.AddComponent<TCM_PlayParticleOnEnable>();
            effect.ParticleFeedbacktoPlay = puff;
            effect.DisablePlay = true;
            go.SetActive(true);
            // With DisablePlay set, enabling the crate and two frames after it play nothing.
            EngineLoop.Step(2);
            Assert.Empty(RuntimeManager.PlayedOneShots);

            // Disabling the crate plays the puff once within a frame.
            go.SetActive(false);
            EngineLoop.Step();
            var played = Assert.Single(RuntimeManager.PlayedOneShots);
            Assert.Equal("event:/SFX/Puff", played.path);
            Assert.Equal(new Vector3(4f, 1f, 0f), played.position);
        }
    }
}
