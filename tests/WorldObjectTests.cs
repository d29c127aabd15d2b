/*
 * Tests level objects (teleporters, an unlock zone, levers, a rotating platform, a scripted walk,
 * the lobby button and a kept singleton) by setting them beside a player from LevelTests.Kid and
 * driving keys frame by frame. Zone builds each object inactive, so fields and listeners set in
 * its setup are in place before the component wakes. Results are read after stepping or running
 * the loop for a set time, so each run must outlast the walk, delay or duration it waits on.
 */
using FMODUnity;
using MoreMountains.CorgiEngine;
using SyviNo;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Jobs I5-I11 and I14: teleporters, unlocking, levers, platforms, the cutscene walk, the lobby, kept singletons.</summary>
    public class WorldObjectTests : EngineTest
    {
        /// <summary>A trigger zone of the given size, built inactive and then woken after the setup.</summary>
        static T Zone<T>(Vector2 position, Vector2 size, System.Action<T> setup = null) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            // Inactive until after setup, so Awake and OnEnable already see the configured fields.
            go.SetActive(false);
            go.transform.position = position;
            var box = go.AddComponent<BoxCollider2D>();
            box.size = size;
            box.isTrigger = true;
            T component = go.AddComponent<T>();
            setup?.Invoke(component);
            go.SetActive(true);
            return component;
        }

        /// <summary>
        /// Holds the key for exactly one frame, so the press is seen once.
        /// </summary>
        static void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            EngineLoop.Step();
            Input.SetKey(key, false);
        }

        [Fact]
        public void TeleporterSendsThePlayerToItsDestination()
        {
            // The kid starts at x = −2; the entry teleporter stands at 0 and its exit at 10.
            TCM_Player kid = LevelTests.Kid(new Vector2(-2f, 0f));
            // The exit has no Destination of its own, so arriving there sends the kid nowhere
            // else.
            TCM_Teleporter exit = Zone<TCM_Teleporter>(new Vector2(10f, 1f), Vector2.one, t => t.TargetLayerMask = Scene.PlayerMask);
            Zone<TCM_Teleporter>(new Vector2(0f, 1f), Vector2.one, t => { t.TargetLayerMask = Scene.PlayerMask; t.Destination = exit; });
            Input.SetKey(KeyCode.RightArrow, true);
            // 0.3 s of walking right brings the kid into the entry zone.
            EngineLoop.Run(0.3f);
            Input.SetKey(KeyCode.RightArrow, false);

            EngineLoop.Run(2f);
            // Precision 0 rounds to whole units; the Normal condition shows control came back
            // after the teleport.
            Assert.Equal(10f, kid.transform.position.x, 0);
            Assert.Equal(CharacterStates.CharacterConditions.Normal, kid.GetComponent<Character>().ConditionState.CurrentState);
        }

        [Fact]
        public void PlayerKnockedInByAHitIsSentAtOnceAndCanBeHurtAgain()
        {
            TCM_Player kid = LevelTests.Kid(new Vector2(-2f, 0f));
            // The spikes stand at x = −1.2, on the path to the entry, with 1 s of invincibility
            // and no knockback.
            GameObject spikes = Scene.Block(new Vector2(-1.2f, 0.5f), new Vector2(0.2f, 1f), "Spikes");
            spikes.GetComponent<BoxCollider2D>().isTrigger = true;
            var touch = spikes.AddComponent<TCM_DamageOnTouch>();
            touch.TargetLayerMask = Scene.PlayerMask;
            touch.DamageCaused = 1;
            touch.InvincibilityDuration = 1f;
            touch.DamageCausedKnockbackType = DamageOnTouch.KnockbackStyles.NoKnockback;
            TCM_Teleporter exit = Zone<TCM_Teleporter>(new Vector2(10f, 1f), Vector2.one, t => t.TargetLayerMask = Scene.PlayerMask);
            // Despite the 1 s fade, the kid is expected at the exit within 0.2 s of the walk
            // ending, and not invulnerable from the spikes' hit.
            Zone<TCM_Teleporter>(new Vector2(0f, 1f), Vector2.one, t => { t.TargetLayerMask = Scene.PlayerMask; t.Destination = exit; t.FadeOutDuration = 1f; });
            Input.SetKey(KeyCode.RightArrow, true);
            EngineLoop.Run(0.3f);
            Input.SetKey(KeyCode.RightArrow, false);

            EngineLoop.Run(0.2f);
            Assert.Equal(10f, kid.transform.position.x, 0);
            Assert.False(kid.GetComponent<Health>().TemporaryInvulnerable);
        }

        [Fact]
        public void UnlockZoneUnlocksTheLevelInProgress()
        {
            TCM_ProgressManager progress = LevelTests.Progress("1.0", "2.0");
            LevelTests.Kid(new Vector2(-2f, 0f));
            var unlock = new GameObject("Unlock").AddComponent<TCM_UnlockLevel>();
            // AutoActivation fires on entry with no button; the listeners run in the order added,
            // unlocking "2.0" and then continuing to it.
            Zone<ButtonActivated>(Vector2.zero, Vector2.one, z =>
            {
                z.AutoActivation = true;
                z.OnActivation.AddListener(() => unlock.UnlockLevel("2.0"));
                z.OnActivation.AddListener(() => unlock.ContinueLevel("2.0"));
            });
            // The key is never released, so the kid keeps walking into the zone.
            Input.SetKey(KeyCode.RightArrow, true);

            EngineLoop.Run(0.5f);
            Assert.True(progress.GetLevelData("2.0").LevelUnlocked);
            Assert.Equal("2.0", progress.CurrentGameLevel);
        }

        /// <summary>A one-use lever that opens a door, with the player standing at it.</summary>
        static TCM_Lever Lever(GameObject door)
        {
            // A 2x2 zone centred at (0, 1) spans x from −1 to 1 and y from 0 to 2, so a kid at x =
            // 0 stands in it.
            TCM_Lever zone = Zone<TCM_Lever>(new Vector2(0f, 1f), new Vector2(2f, 2f), lever =>
            {
                Scene.Child(lever, "Sprite").AddComponent<SpriteRenderer>();
                lever.gameObject.AddComponent<Animator>();
                // Named sprites let the tests read which one the renderer shows.
                lever.sp_LeverOn = new Sprite { name = "on" };
                lever.sp_LeverOff = new Sprite { name = "off" };
                // One activation and DisableAfterUse turn the zone's collider off after the first
                // pull.
                lever.UnlimitedActivations = false;
                lever.MaxNumberOfActivations = 1;
                lever.DisableAfterUse = true;
                lever.PlayerMoveDuration = 0.2f;
            });
            // Turning the lever on opens the door and turning it off closes it.
            zone.ue_LeverOn.AddListener(() => door.SetActive(false));
            zone.ue_LeverOff.AddListener(() => door.SetActive(true));
            return zone;
        }

        [Fact]
        public void OneUseLeverOpensItsDoorOnce()
        {
            // CharacterButtonActivation lets the Space key use the zone the kid stands in.
            TCM_Player kid = LevelTests.Kid(Vector2.zero, go => go.AddComponent<CharacterButtonActivation>());
            var door = new GameObject("Door");
            TCM_Lever lever = Lever(door);
            EngineLoop.Run(0.2f);

            Press(KeyCode.Space);
            // The pull animation flag is set on the same frame as the press.
            Assert.True(kid.GetComponent<Animator>().GetBool("PullLever"));
            EngineLoop.Run(1.5f);
            Assert.False(door.activeSelf);
            Assert.Equal("off", lever.GetComponentInChildren<SpriteRenderer>().sprite.name);
            Assert.False(lever.GetComponent<BoxCollider2D>().enabled);

            // A second press after the lever is used leaves the door open.
            Press(KeyCode.Space);
            EngineLoop.Run(1.5f);
            Assert.False(door.activeSelf);
        }

        [Fact]
        public void BeingHitCancelsTheLeverPull()
        {
            TCM_Player kid = LevelTests.Kid(Vector2.zero, go => go.AddComponent<CharacterButtonActivation>());
            var door = new GameObject("Door");
            Lever(door);
            EngineLoop.Run(0.2f);

            Press(KeyCode.Space);
            // The hit comes on the frame right after the press, during the pull.
            kid.GetComponent<Health>().Damage(1, door, 0f, 0f);
            EngineLoop.Run(1.5f);

            // The door never opens, the cancel flag is set and horizontal input is read again.
            Assert.True(door.activeSelf);
            Assert.True(kid.GetComponent<Animator>().GetBool("CancelPullLever"));
            Assert.True(kid.GetComponent<CharacterHorizontalMovement>().ReadInput);
        }

        [Fact]
        public void AutoLeverForAnyoneIgnoresACrateAndWorksForThePlayer()
        {
            var door = new GameObject("Door");
            TCM_Lever lever = Lever(door);
            lever.OnlyAffectsPlayer = false;
            lever.AutoActivation = true;
            // The crate lies inside the lever's zone before the kid arrives; only the door's state
            // after the kid's walk is checked.
            Scene.Block(new Vector2(0.8f, 1.8f), new Vector2(0.2f, 0.2f), "Crate");
            EngineLoop.Step();

            // From x = −2.5, two seconds walking right is enough to reach the lever.
            LevelTests.Kid(new Vector2(-2.5f, 0f));
            Input.SetKey(KeyCode.RightArrow, true);
            EngineLoop.Run(2f);
            Assert.False(door.activeSelf);
        }

        [Fact]
        public void TimedLeverOpensAndResetsAfterItsDuration()
        {
            StudioEventEmitter sound = null;
            var door = new GameObject("Door");
            // The melee targets layer 14, the lever's layer; its box is 0.8 units ahead of the
            // kid, near the lever at x = 1.2.
            LevelTests.Kid(Vector2.zero, go => Scene.Melee(go, 1 << 14));
            TCM_Lever_Timer lever = Zone<TCM_Lever_Timer>(new Vector2(1.2f, 0.5f), Vector2.one, l =>
            {
                l.gameObject.layer = 14;
                var health = l.gameObject.AddComponent<Health>();
                health.DestroyOnDeath = false;
                // One point of health, and it is not destroyed on death.
                health.InitialHealth = 1;
                l.gameObject.AddComponent<Animator>();
                sound = l.SoundObject = Scene.Emitters(l, 1)[0];
                // Opens 0.5 s after the hit and resets 2 s later.
                l.ActivationDelay = 0.5f;
                l.DurationToReset = 2f;
                l.OnActivation.AddListener(() => door.SetActive(false));
            });
            lever.ResetEvent.AddListener(() => door.SetActive(true));
            var animator = lever.GetComponent<Animator>();

            EngineLoop.Step();
            // X swings the melee at the lever.
            Press(KeyCode.X);
            // 0.6 s passes the 0.5 s activation delay.
            EngineLoop.Run(0.6f);
            Assert.False(door.activeSelf);
            Assert.True(animator.GetBool("On"));
            Assert.True(sound.IsPlaying());
            // 2.2 s after the press TimerMode is expected at 3; another 0.5 s passes the 2.5 s
            // mark, when the door closes again.
            EngineLoop.Run(1.6f);
            sound.EventInstance.getParameterByName("TimerMode", out float mode);
            Assert.Equal(3f, mode);
            EngineLoop.Run(0.5f);
            Assert.True(door.activeSelf);
            Assert.False(animator.GetBool("On"));
            // The lever's health is back at 1 after the reset.
            Assert.Equal(1, lever.GetComponent<Health>().CurrentHealth);
        }

        [Fact]
        public void RotatingPlatformStaysUprightAndCarriesItsRider()
        {
            var wheel = new GameObject("Wheel");
            // The seat hangs 3 units right of the wheel's pivot.
            GameObject seat = Scene.Child(wheel.transform, "Seat", new Vector2(3f, 0f));
            seat.layer = Scene.PlatformLayer;
            seat.AddComponent<BoxCollider2D>().size = new Vector2(2f, 0.5f);
            seat.AddComponent<TCM_RotatingPlatform>();
            // Placed 0.5 above the given point, the rider's centre is at y = 0.75, on the seat's
            // top edge at 0.25.
            GameObject rider = Scene.Character("Rider", new Vector2(3f, 0.25f), Scene.PlayerLayer, Character.CharacterTypes.AI);

            for (int frame = 1; frame <= 60; frame++)
            {
                // 0.5° per frame over 60 frames turns the wheel 30°, lifting the seat to 3 × sin
                // 30° = 1.5.
                wheel.transform.rotation = Quaternion.Euler(0f, 0f, frame * 0.5f);
                EngineLoop.Step();
            }

            // The seat keeps a world angle of 0 though its parent turned; the rider stays on it
            // 0.75 higher, half the seat plus half the rider.
            Assert.Equal(0f, seat.transform.rotation.eulerAngles.z, 3);
            Assert.True(seat.transform.position.y > 0.7f);
            Assert.Equal(seat.transform.position.x, rider.transform.position.x, 1);
            Assert.Equal(seat.transform.position.y + 0.75f, rider.transform.position.y, 1);
        }

        [Fact]
        public void CutsceneWalkBringsThePlayerToThePoint()
        {
            TCM_Player kid = LevelTests.Kid(Vector2.zero, go => go.AddComponent<CharacterButtonActivation>());
            var point = new GameObject("Point").transform;
            point.position = new Vector3(6f, 0f);
            Zone<ButtonActivated>(new Vector2(0f, 1f), Vector2.one, zone =>
            {
                var walk = zone.gameObject.AddComponent<MovePlayerToPOI>();
                walk.PointOfInterest = point;
                // The walk lasts 1 s and the kid ends facing left.
                walk.InterpPlayerDuration = 1f;
                walk.FaceRight = false;
            });
            EngineLoop.Run(0.2f);
            Scene.Block(new Vector2(0.4f, 1.4f), new Vector2(0.2f, 0.2f), "Crate");
            EngineLoop.Step();

            Press(KeyCode.Space);
            // Halfway through the 1 s walk StoryRun is set; after 1.1 s the kid is at x = 6 with
            // the flag cleared.
            EngineLoop.Run(0.5f);
            Assert.True(kid.GetComponent<Animator>().GetBool("StoryRun"));
            EngineLoop.Run(0.6f);
            Assert.Equal(6f, kid.transform.position.x, 1);
            Assert.False(kid.GetComponent<Animator>().GetBool("StoryRun"));
            Assert.False(kid.GetComponent<Character>().IsFacingRight);
        }

        /// <summary>The "go to lobby" button of the pause menu, in the given scene.</summary>
        static LevelSelector LobbyButton(string scene, out Button button)
        {
            // The scene is loaded first, so the selector sees it as the current scene when it
            // wakes.
            SceneManager.LoadScene(scene);
            var go = new GameObject("Lobby Button");
            go.SetActive(false);
            var selector = go.AddComponent<LevelSelector>();
            button = go.AddComponent<Button>();
            // Clicking the button calls GoToLevel with whatever LevelName TCM_LobbySelector chose.
            button.onClick.AddListener(selector.GoToLevel);
            go.AddComponent<TCM_LobbySelector>().LevelSelectorButton = button;
            go.SetActive(true);
            return selector;
        }

        [Fact]
        public void LobbyButtonGoesToTheLobbyOfTheCurrentChapter()
        {
            // From "3.1_Accounting_Final" the click loads "2.2_Lobby_Final".
            LobbyButton("3.1_Accounting_Final", out Button button);
            EngineLoop.Step();

            button.OnPointerClick(null);
            Assert.Equal("2.2_Lobby_Final", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void FirstChapterLobbyButtonWaitsForTheLobbyToBeUnlocked()
        {
            // The selector points at "1.4_Lobby_Final", but the button stays off because that
            // level is not yet unlocked in progress.
            LevelTests.Progress("1.2_CustomerService_Final", "1.4_Lobby_Final");
            LevelSelector selector = LobbyButton("1.2_CustomerService_Final", out Button button);
            EngineLoop.Step();

            Assert.Equal("1.4_Lobby_Final", selector.LevelName);
            Assert.False(button.interactable);
        }

        [Fact]
        public void KeptSingletonSurvivesALoadAndASecondCopyGoes()
        {
            var first = new GameObject("Kept").AddComponent<TCM_DontDestroyOnLoadSingleton>();
            // Two copies wake in the same frame; after a scene load only the first remains and
            // Instance refers to it.
            var second = new GameObject("Copy").AddComponent<TCM_DontDestroyOnLoadSingleton>();
            EngineLoop.Step();

            SceneManager.LoadScene("Next");
            EngineLoop.Step();
            Assert.True(first != null);
            Assert.True(second == null);
            Assert.Same(first, TCM_DontDestroyOnLoadSingleton.Instance);
        }
    }
}
