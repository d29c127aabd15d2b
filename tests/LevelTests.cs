/*
 * Checks the flow through a level: arriving from the elevator, losing a life and respawning, game
 * over, finishing a level and loading the next, the kid fainting, and the elevator mini-game with
 * its lobby menu. Kid builds what a level scene holds: the managers, the floor, the player and a
 * level manager that lists it. DieOnSpikes, Progress, Elevator and EnterElevator add the hazard,
 * saved progress or elevator that each test needs. Tests then run the engine loop for set times
 * and check animator flags, health, lives, positions, the active scene's name and the progress
 * records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MoreMountains.CorgiEngine;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using SyviNo;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Jobs I1-I4, I12, I13: the level manager, loading scenes, the elevators.</summary>
    public class LevelTests : EngineTest
    {
        /// <summary>A level as its scene holds it: the kept managers (game, GUI, input), the floor, the player
        /// (TCM_Player with its sound events) and a TCM_LevelManager listing it.</summary>
        public static TCM_Player Kid(Vector2 position, Action<GameObject> setup = null, Action<TCM_LevelManager> level = null)
        {
            // The managers stay inactive until the weapon inventory is in place, so the game
            // manager starts with it already set.
            var managers = new GameObject("Managers");
            managers.SetActive(false);
            var game = managers.AddComponent<TCM_GameManager>();
            var weapons = managers.AddComponent<Inventory>();
            // A weapon inventory with a single empty slot.
            weapons.Content = new InventoryItem[1];
            // The game manager's inventory field is private, so reflection is the way in. A
            // renamed field would make GetField return null and throw here.
            typeof(TCM_GameManager).GetField("_weaponInventory", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, weapons);
            managers.AddComponent<TCM_GUIManager>();
            managers.AddComponent<TCM_InputManager>();
            managers.SetActive(true);
            Scene.Floor();

            GameObject player = Scene.Character("Player", position, Scene.PlayerLayer, Character.CharacterTypes.Player, go =>
            {
                // TCM_SoundEvents gets ten emitters under the player before TCM_Player is added.
                go.AddComponent<TCM_SoundEvents>().SoundEmitters = Scene.Emitters(go.transform, 10);
                go.AddComponent<TCM_Player>();
                setup?.Invoke(go);
            });
            var manager = new GameObject("Level Manager");
            // The level manager stays inactive until SceneCharacters and the caller's settings are
            // set, so it starts with the player listed.
            manager.SetActive(false);
            var levelManager = manager.AddComponent<TCM_LevelManager>();
            levelManager.SceneCharacters = new List<Character> { player.GetComponent<Character>() };
            level?.Invoke(levelManager);
            manager.SetActive(true);
            return player.GetComponent<TCM_Player>();
        }

        [Fact]
        public void PlayerAppearsFromTheElevatorThenWalks()
        {
            TCM_Player kid = Kid(Vector2.zero, level: l => { l.PlayerAppearsFromElevator = true; l.IntroFadeDuration = 0.5f; });
            Input.SetKey(KeyCode.RightArrow, true);

            // The intro fade lasts 0.5 s, so at 0.6 s the kid is playing ExitDoor. The right arrow
            // is held the whole time, yet x does not change for another 0.5 s, and only in the
            // following second does the kid walk more than one unit.
            EngineLoop.Run(0.6f);
            Assert.True(kid.GetComponent<Animator>().GetBool("ExitDoor"));
            float x = kid.transform.position.x;
            EngineLoop.Run(0.5f);
            Assert.Equal(x, kid.transform.position.x, 2);
            EngineLoop.Run(1f);
            Assert.True(kid.transform.position.x > x + 1f);
        }

        /// <summary>Spikes that kill the player walking right into them, and a checkpoint further left.</summary>
        static Health DieOnSpikes(int lives)
        {
            // Respawn delay and outro fade are 0.5 s each. Walking right from x 0, the kid reaches
            // the spikes at x 1.5, which deal 100 damage.
            TCM_Player kid = Kid(Vector2.zero, level: l => { l.RespawnDelay = 0.5f; l.OutroFadeDuration = 0.5f; });
            GameManager.Instance.MaximumLives = 3;
            // The caller's life count decides the outcome: 3 lives gives a respawn, 1 gives game
            // over.
            GameManager.Instance.CurrentLives = lives;
            GameManager.Instance.GameOverScene = "GameOver";
            // The checkpoint sits at x -5, so a respawn is easy to tell apart from the death spot.
            new GameObject("Checkpoint").AddComponent<CheckPoint>().transform.position = new Vector3(-5f, 0.5f);
            GameObject spikes = Scene.Block(new Vector2(1.5f, 0.5f), Vector2.one, "Spikes");
            spikes.GetComponent<BoxCollider2D>().isTrigger = true;
            var touch = spikes.AddComponent<TCM_DamageOnTouch>();
            touch.TargetLayerMask = Scene.PlayerMask;
            touch.DamageCaused = 100;
            Input.SetKey(KeyCode.RightArrow, true);
            return kid.GetComponent<Health>();
        }

        [Fact]
        public void DeathCostsALifeAndThePlayerRespawnsAtTheCheckpoint()
        {
            Health health = DieOnSpikes(3);

            // Within 0.5 s the kid dies on the spikes, and the lives go from 3 to 2.
            EngineLoop.Run(0.5f);
            Assert.Equal(0, health.CurrentHealth);
            Assert.Equal(2, GameManager.Instance.CurrentLives);
            // The arrow is released before the respawn so the kid stays at the checkpoint for the
            // position check.
            Input.SetKey(KeyCode.RightArrow, false);
            EngineLoop.Run(1f);
            // The kid respawns at x -5 with full health. The active scene's name stays empty,
            // meaning no scene was loaded.
            Assert.Equal(-5f, health.transform.position.x, 1);
            Assert.Equal(health.MaximumHealth, health.CurrentHealth);
            Assert.Equal("", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void LosingTheLastLifeLoadsTheGameOverScene()
        {
            // With one life the death takes the count to 0 and loads GameOver instead of
            // respawning.
            DieOnSpikes(1);

            EngineLoop.Run(0.5f);
            Assert.Equal(0, GameManager.Instance.CurrentLives);
            Assert.Equal("GameOver", SceneManager.GetActiveScene().name);
        }

        /// <summary>Level progress on a kept object: the first scene unlocked, the others locked.</summary>
        public static TCM_ProgressManager Progress(params string[] scenes)
        {
            var go = new GameObject("Progress");
            go.SetActive(false);
            // TCM_DontDestroyOnLoad is added so the progress records outlive the scene loads the
            // tests trigger.
            go.AddComponent<TCM_DontDestroyOnLoad>();
            var progress = go.AddComponent<TCM_ProgressManager>();
            // Only the first scene is unlocked. For example, Progress("1.0", "1.1") unlocks 1.0
            // and leaves 1.1 locked.
            progress._savedLevelProgress = scenes.Select((scene, i) => new TCM_ProgressManager.LevelData { SceneName = scene, LevelUnlocked = i == 0 }).ToArray();
            go.SetActive(true);
            return progress;
        }

        [Fact]
        public void LoadSceneButtonCompletesTheLevelAndLoadsTheNext()
        {
            // Loading 1.0 first makes it the active scene, so 1.0 is the level that gets marked
            // complete.
            SceneManager.LoadScene("1.0");
            TCM_ProgressManager progress = Progress("1.0", "1.1");
            Kid(Vector2.zero);
            var load = new GameObject("Next").AddComponent<TCM_LoadLevel>();
            load.SceneName = "1.1";
            var button = load.gameObject.AddComponent<Button>();
            button.onClick.AddListener(load.LoadScene);

            EngineLoop.Run(1.5f);
            // The click runs load.LoadScene. One Step later 1.1 is active, 1.0 is complete and 1.1
            // is unlocked.
            button.OnPointerClick(null);
            EngineLoop.Step();

            Assert.Equal("1.1", SceneManager.GetActiveScene().name);
            Assert.True(progress.GetLevelData("1.0").LevelComplete);
            Assert.True(progress.GetLevelData("1.1").LevelUnlocked);
        }

        [Fact]
        public void KidFaintsAtLowHealthAndTheNextLevelLoads()
        {
            TCM_Player kid = Kid(new Vector2(-1.5f, 0f), go =>
            {
                var next = go.AddComponent<TCM_Player_Kid_Loadlevel>();
                // Worked numbers: the hazard spans x 0 to 6 and deals 3 damage with no knockback.
                // Health goes 10, then 7 after the first hit, then 4. That is below the trigger of
                // 5, so the kid faints and Next loads.
                next.TriggerHealth = 5;
                next.LevelName = "Next";
            });
            GameObject hazard = Scene.Block(new Vector2(3f, 0.5f), new Vector2(6f, 1f), "Hazard");
            hazard.GetComponent<BoxCollider2D>().isTrigger = true;
            var touch = hazard.AddComponent<TCM_DamageOnTouch>();
            touch.TargetLayerMask = Scene.PlayerMask;
            touch.DamageCaused = 3;
            touch.DamageCausedKnockbackType = DamageOnTouch.KnockbackStyles.NoKnockback;
            var animator = kid.GetComponent<Animator>();
            Input.SetKey(KeyCode.RightArrow, true);

            EngineLoop.Run(0.4f);
            Assert.Equal(7, kid.Health);
            // One hit leaves health at 7, still above the trigger, so no scene has loaded yet.
            Assert.Equal("", SceneManager.GetActiveScene().name);
            EngineLoop.Run(0.5f);
            Assert.Equal(4, kid.Health);
            Assert.True(animator.GetBool("Faint"));
            Assert.Equal("Next", SceneManager.GetActiveScene().name);
        }

        /// <summary>An elevator whose doors open after half a second and stay open three seconds.</summary>
        static TCM_ElevatorMiniGame Elevator(Action<TCM_ElevatorMiniGame, TCM_ElevatorFinishLevel> setup = null)
        {
            var elevator = new GameObject("Elevator");
            elevator.SetActive(false);
            elevator.AddComponent<Animator>();
            var game = elevator.AddComponent<TCM_ElevatorMiniGame>();
            // Equal minimum and maximum delays make the doors open at exactly 0.5 s, so the tests
            // can use fixed run times.
            game.MinElevatorArriveDelay = game.MaxElevatorArriveDelay = 0.5f;
            game.ElevatorOpenDuration = 3f;
            game.Crowd = Scene.Child(elevator.transform, "Crowd");
            // The crowd starts hidden, and the open-doors test expects it shown once the doors
            // open.
            game.Crowd.SetActive(false);
            // A 2 by 2 trigger at height 1 covers the kid standing at the origin.
            GameObject door = Scene.Child(elevator.transform, "Door", new Vector2(0f, 1f));
            game.LoadNextLevelTrigger = door.AddComponent<BoxCollider2D>();
            game.LoadNextLevelTrigger.size = new Vector2(2f, 2f);
            game.LoadNextLevelTrigger.isTrigger = true;
            var exit = door.AddComponent<TCM_ElevatorFinishLevel>();
            exit.ElevatorMiniGame = game;
            // The caller's setup runs while the elevator is inactive, so its changes are in place
            // before the elevator starts.
            setup?.Invoke(game, exit);
            elevator.SetActive(true);
            return game;
        }

        /// <summary>The player waits for the doors, then steps in with the interact key.</summary>
        static TCM_Player EnterElevator()
        {
            // CharacterButtonActivation lets the interact key reach the door trigger. After 1 s
            // the doors, which open at 0.5 s, are open.
            TCM_Player kid = Kid(Vector2.zero, go => go.AddComponent<CharacterButtonActivation>());
            EngineLoop.Run(1f);
            // Space held for one Step is the interact press.
            Input.SetKey(KeyCode.Space, true);
            EngineLoop.Step();
            Input.SetKey(KeyCode.Space, false);
            return kid;
        }

        [Fact]
        public void ElevatorExitCompletesTheLevelAndLoadsTheNext()
        {
            SceneManager.LoadScene("1.0");
            TCM_ProgressManager progress = Progress("1.0", "1.1");
            TCM_ElevatorMiniGame elevator = Elevator((game, exit) => exit.LevelName = "1.1");

            TCM_Player kid = EnterElevator();
            Assert.True(kid.GetComponent<Animator>().GetBool("EnterDoor"));
            // 1.1 s after entering, the elevator's Close flag is set but 1.0 is still active.
            // Within another second 1.1 loads and the progress records update.
            EngineLoop.Run(1.1f);
            Assert.True(elevator.GetComponent<Animator>().GetBool("Close"));
            Assert.Equal("1.0", SceneManager.GetActiveScene().name);
            EngineLoop.Run(1f);

            Assert.Equal("1.1", SceneManager.GetActiveScene().name);
            Assert.True(progress.GetLevelData("1.0").LevelComplete);
            Assert.True(progress.GetLevelData("1.1").LevelUnlocked);
        }

        [Fact]
        public void ElevatorOpensAndClosesByItself()
        {
            TCM_ElevatorMiniGame elevator = Elevator();
            var animator = elevator.GetComponent<Animator>();

            // At 0.6 s, just past the 0.5 s delay, the doors are open, the trigger is on and the
            // crowd is shown. Three seconds later the doors are closed and the trigger is off.
            EngineLoop.Run(0.6f);
            Assert.True(animator.GetBool("Open"));
            Assert.True(elevator.LoadNextLevelTrigger.enabled);
            Assert.True(elevator.Crowd.activeSelf);
            EngineLoop.Run(3f);
            Assert.True(animator.GetBool("Close"));
            Assert.False(animator.GetBool("Open"));
            Assert.False(elevator.LoadNextLevelTrigger.enabled);
        }

        [Fact]
        public void LobbyElevatorMenuListsUnlockedLevelsAndLoadsTheChosenOne()
        {
            SceneManager.LoadScene("1.4");
            TCM_ProgressManager progress = Progress("1.4", "2.0", "3.0");
            // 2.0 is unlocked as well, and 3.0 stays locked, so the menu has one usable button and
            // one disabled button.
            progress._savedLevelProgress[1].LevelUnlocked = true;
            var canvas = new GameObject("Elevator Menu");
            canvas.SetActive(false);
            canvas.AddComponent<Canvas>();
            var menu = canvas.AddComponent<TCM_ElevatorMenu>();
            menu.Levels = new[] { "2.0", "3.0" }.Select(scene =>
            {
                var load = Scene.Child(canvas.transform, scene).AddComponent<MMLoadScene>();
                load.SceneName = scene;
                // Each level button calls FinishLevel with its own scene name.
                load.gameObject.AddComponent<Button>().onClick.AddListener(() => menu.FinishLevel(scene));
                return new TCM_ElevatorMenu.LevelInfo { LoadScene = load };
            }).ToArray();
            // A lobby elevator opens the level menu instead of loading a fixed level.
            Elevator((game, exit) => { game.IsLobbyElevator = true; exit.LevelSelectorMenu = canvas.GetComponent<Canvas>(); });

            EnterElevator();
            // 2.1 s after entering, the menu is shown and time is stopped at scale 0. The button
            // for 2.0 is usable and the one for 3.0 is not.
            EngineLoop.Run(2.1f);
            Assert.True(canvas.activeSelf);
            Assert.Equal(0f, Time.timeScale);
            Button[] buttons = canvas.GetComponentsInChildren<Button>();
            Assert.True(buttons[0].interactable);
            Assert.False(buttons[1].interactable);
            buttons[0].OnPointerClick(null);
            // Choosing 2.0 loads it and marks the lobby level 1.4 complete.
            EngineLoop.Step();

            Assert.Equal("2.0", SceneManager.GetActiveScene().name);
            Assert.True(progress.GetLevelData("1.4").LevelComplete);

            // the chosen level is not paused: its player walks
            Scene.Floor();
            // A new player walks more than 0.5 in 20 frames, which shows that time runs again and
            // the game is not paused.
            Character player = Scene.Player(Vector2.zero);
            Input.SetKey(KeyCode.RightArrow, true);
            EngineLoop.Step(20);
            Assert.True(player.transform.position.x > 0.5f, "the player walks: " + player.transform.position.x);
            Assert.False(GameManager.Instance.Paused);
        }
    }
}
