/*
 * Builds the game's objects in code, runs the title screen's sign-up, then plays the tutorial by
 * pressing keys through EngineLoop and prints what each step changed. Managers builds one object
 * whose components outlive scene loads. The sceneLoaded handler builds the tutorial whenever that
 * scene loads. WalkTo, Hold and ShowDialogue advance game time while setting or reading Input, so
 * each printed state depends on the calls made before it. The order matters: Reset first, the
 * managers before any Step, and the scene handler before LoadScene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FMODUnity;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.InventoryEngine;
using HeathenEngineering.SteamApi.Foundation;
using Steamworks;
using SyviNo;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    /// <summary>The host's part: builds the game's objects in code, as its scenes would hold them, starts the game,
    /// plays the tutorial level with the keyboard for a few seconds of game time and prints what happened.</summary>
    public static class Program
    {
        /// <summary>
        /// Characters collide with the floor through the mask 1 &lt;&lt; PlatformLayer (256), and
        /// damage areas pick their targets by 1 &lt;&lt; PlayerLayer (512) or 1 &lt;&lt; EnemyLayer
        /// (8192).
        /// </summary>
        const int PlatformLayer = 8, PlayerLayer = 9, EnemyLayer = 13;
        /// <summary>
        /// These names must match the SceneName entries in DefaultLevelProgress, the sceneLoaded
        /// check and the elevator exit's LevelName.
        /// </summary>
        const string Tutorial = "0.1_Tutorial_Final", NextLevel = "1.1_CustomerService_Final";

        public static void Main()
        {
            // StorageCoreManager hooks EngineLoop.Resetting to clear its static Calls and
            // ReferrerName, so the SDK log starts from this run.
            EngineLoop.Reset();
            // The managers are built before the first Step, so their start-up code runs on that
            // step.
            GameObject managers = Managers(out TCM_ProgressManager progress);
            // Only the first eight entries of the default input database are printed, as
            // InputID=KeyboardID pairs.
            Console.WriteLine("Key map: " + string.Join(", ", TCM_InputDatabase.Default().InputList.Take(8).Select(i => i.InputID + "=" + i.KeyboardID)) + ", ...");
            progress.ResetSlotProgress(0);

            // Nothing else is added to this object; only its activeSelf is read, before and after
            // the sign-up is submitted.
            var title = new GameObject("Main Menu");
            // Managers adds the only TCM_GRound, so this lookup finds that one.
            var signUp = UnityEngine.Object.FindObjectOfType<TCM_GRound>();
            // Three steps let the managers' start-up run before the panel's state is read.
            EngineLoop.Step(3);
            Console.WriteLine($"Title screen: sign-up panel shown {signUp.GRoundPanel.activeSelf}, main menu shown {title.activeSelf}");
            signUp.EmailInput.text = "kid@office.com";
            EngineLoop.Step();
            // The click reaches signUp.Submit through the onClick listener added in Managers.
            signUp.SubmitButton.OnPointerClick(null);
            Console.WriteLine($"Signed up: main menu shown {title.activeSelf}; the SDK was told: {string.Join("; ", StorageCoreManager.Calls)}");

            // Subscribed before LoadScene so that loading the tutorial builds its objects, while
            // any other scene, such as NextLevel, is only printed.
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                Console.WriteLine($"{Time.time:F2} s: scene '{scene.name}' loaded");
                if (scene.name == Tutorial) BuildTutorial();
            };
            SceneManager.LoadScene(Tutorial);
            // The next lines read the player and the telemarketer right after LoadScene, so they
            // depend on BuildTutorial having run by then; Players[0] is the Character given to
            // SceneCharacters.
            Character player = LevelManager.Instance.Players[0];
            var telemarketer = UnityEngine.Object.FindObjectOfType<TCM_003TelemarketerAI>();
            // Both handlers read CurrentHealth when OnHit fires, so each printed value shows
            // health as it stood when the handler ran.
            player.GetComponent<Health>().OnHit += () => Console.WriteLine($"{Time.time:F2} s: the player is hit, health {player.GetComponent<Health>().CurrentHealth}");
            telemarketer.GetComponent<Health>().OnHit += () => Console.WriteLine($"{Time.time:F2} s: the player hits the telemarketer, its health {telemarketer.GetComponent<Health>().CurrentHealth}");
            EngineLoop.Step(5);
            // The achievement's state is read back from SteamUserStats rather than from the game's
            // rules, showing whether it reached Steam.
            SteamUserStats.GetAchievement("Clock In", out bool clockIn);
            Console.WriteLine($"Achievement 'Clock In' unlocked and passed to Steam: {clockIn}");

            // The dialogue zone is a 2-wide trigger centred on x = 3, spanning x 2 to 4, so
            // stopping at 2.5 puts the player inside it.
            WalkTo(player, 2.5f);
            // Three lines at a MessageDuration of 2 s take about 6 s, which fits within the 7 s
            // polled here.
            ShowDialogue(7f);
            // The telemarketer stands at x = 10 and the player's melee box sits 0.8 ahead,
            // reaching about 9.1 from x = 8.3.
            WalkTo(player, 8.3f);
            // Each cycle holds X for 0.1 s, takes one step, then runs 0.4 s, so presses are at
            // least 0.5 s apart, the player melee's default MeleeCooldown; at damage 2, three
            // landed strikes bring the telemarketer's 6 health to 0.
            for (int i = 0; i < 4; i++) { Hold(KeyCode.X, 0.1f); EngineLoop.Run(0.4f); }
            var hearts = UnityEngine.Object.FindObjectOfType<TCM_HeartsGUI>().GetComponentsInChildren<Image>();
            // Managers named the HeartFull sprite "Full", so each full heart prints as ♥ and any
            // other as ·.
            Console.WriteLine("Hearts: " + string.Concat(hearts.Select(h => h.sprite != null && h.sprite.name == "Full" ? "♥" : "·")));
            Hold(KeyCode.Escape, 0.05f);
            Console.WriteLine($"Escape: paused {GameManager.Instance.Paused}, time scale {Time.timeScale}");
            Hold(KeyCode.Escape, 0.05f);
            Console.WriteLine($"Escape again: paused {GameManager.Instance.Paused}, time scale {Time.timeScale}");
            // The overlay event is invoked directly with true and then false, so the pause state
            // is read for both overlay states without the Steam client.
            var overlay = UnityEngine.Object.FindObjectOfType<SteamworksFoundationManager>().onOverlayActivated;
            overlay.Invoke(true);
            Console.WriteLine($"Steam overlay opens: paused {GameManager.Instance.Paused}");
            overlay.Invoke(false);
            Console.WriteLine($"Steam overlay closes: paused {GameManager.Instance.Paused}");
            // The elevator stands at x = 15 and its door trigger spans x 14 to 16. The paper
            // thrower at x = 20 with DetectRadius 7 covers x 13 to 27, so it can detect the player
            // here.
            WalkTo(player, 15f);
            // 1.5 s exceeds the elevator's fixed 0.5 s arrive delay.
            EngineLoop.Run(1.5f);
            Hold(KeyCode.Space, 0.05f);
            EngineLoop.Run(2f);

            foreach (var shot in RuntimeManager.PlayedOneShots) Console.WriteLine($"Sound played at {shot.time:F2} s: {shot.path}");
            // Only this folder is listed; Directory.GetFiles throws if it does not exist.
            string saves = Path.Combine(Application.persistentDataPath, "MMData", "SyviNo Saves");
            // managers != null uses Unity's null check, which is true only if the manager object
            // was not destroyed by the scene loads.
            Console.WriteLine($"Scene '{SceneManager.GetActiveScene().name}' at {Time.time:F2} s; tutorial complete: {progress.GetLevelData(Tutorial).LevelComplete}; "
                + $"managers kept: {managers != null}; saves: {string.Join(", ", Directory.GetFiles(saves).Select(Path.GetFileName))}");
        }

        /// <summary>The kept managers: game (with its inventories), GUI (pause screen, hearts), input, sound, progress,
        /// achievements, Steam and the sign-up panel.</summary>
        static GameObject Managers(out TCM_ProgressManager progress)
        {
            // The object stays inactive while its components are added and wired, so their Awake
            // and OnEnable run only at SetActive(true) below, once every reference is set.
            var managers = new GameObject("Managers");
            managers.SetActive(false);
            managers.AddComponent<TCM_DontDestroyOnLoad>();
            var game = managers.AddComponent<TCM_GameManager>();
            progress = managers.AddComponent<TCM_ProgressManager>();
            // For "Weapon", for example, the inventory goes to the private field
            // "_weaponInventory" on the game manager and to the public field "WeaponInventory" on
            // the progress manager.
            foreach (string name in new[] { "Main", "Weapon", "Shop" })
            {
                var inventory = Child(managers, name + " Inventory").AddComponent<Inventory>();
                // Each inventory gets four empty slots.
                inventory.Content = new InventoryItem[4];
                Set(game, "_" + name.ToLower() + "Inventory", inventory);
                // If a field name is not found, GetField returns null and SetValue throws.
                typeof(TCM_ProgressManager).GetField(name + "Inventory").SetValue(progress, inventory);
            }
            var gui = managers.AddComponent<TCM_GUIManager>();
            gui.PauseScreen = Child(managers, "Pause Screen");
            var hearts = Child(managers, "Hearts").AddComponent<TCM_HeartsGUI>();
            // "Player1" matches the PlayerID that Build gives every character.
            hearts.PlayerID = "Player1";
            hearts.HeartProvision = 5;
            hearts.UnitsPerHeart = 10f;
            hearts.HeartFull = new Sprite("Full");
            hearts.HeartEmpty = new Sprite("Empty");
            gui.HealthList = new[] { hearts };
            managers.AddComponent<TCM_InputManager>();
            managers.AddComponent<TCM_SoundManager>();
            progress.DefaultInput = ScriptableObject.CreateInstance<TCM_InputPresetObj>();
            progress.DefaultInput.Inputs = TCM_InputDatabase.Default();
            // Only the first entry, the tutorial, starts unlocked; LevelName repeats SceneName.
            progress.DefaultLevelProgress = new[] { Tutorial, NextLevel }
                .Select((scene, i) => new TCM_ProgressManager.LevelData { SceneName = scene, LevelName = scene, LevelUnlocked = i == 0 }).ToArray();
            managers.AddComponent<TCM_AchievementRules>();
            managers.AddComponent<SteamworksFoundationManager>();
            managers.AddComponent<TCM_SteamManager>();
            var signUp = managers.AddComponent<TCM_GRound>();
            signUp.CoreManager = managers.AddComponent<StorageCoreManager>();
            signUp.GRoundPanel = Child(managers, "GRound Panel");
            // The sign-up panel starts hidden, so the first print shows whether start-up code
            // opened it.
            signUp.GRoundPanel.SetActive(false);
            signUp.EmailInput = Child(signUp.GRoundPanel, "Email").AddComponent<InputField>();
            signUp.SubmitButton = Child(signUp.GRoundPanel, "Submit").AddComponent<Button>();
            // Wiring Submit to onClick is what lets the pointer click in Main reach it.
            signUp.SubmitButton.onClick.AddListener(signUp.Submit);
            managers.SetActive(true);
            return managers;
        }

        /// <summary>The tutorial: a floor, the player, a dialogue zone, a telemarketer, a paper thrower and the elevator to the next level.</summary>
        static void BuildTutorial()
        {
            // The floor is 60 wide and 1 tall, centred at y = -0.5, so its top lies at y = 0 from
            // x -30 to 30.
            var floor = new GameObject("Floor") { layer = PlatformLayer };
            floor.transform.position = new Vector3(0f, -0.5f);
            floor.AddComponent<BoxCollider2D>().size = new Vector2(60f, 1f);

            // Starting at y = 0.5 puts the player on the floor's top.
            Character player = Build("Player", new Vector2(0f, 0.5f), PlayerLayer, Character.CharacterTypes.Player, go =>
            {
                go.AddComponent<TCM_CharacterJump>();
                go.AddComponent<CharacterButtonActivation>();
                go.AddComponent<CharacterPause>();
                go.AddComponent<TCM_SoundEvents>().SoundEmitters = Emitters(go, 10);
                // The player's strikes target only the enemy layer and deal 2 damage.
                Melee(go, 1 << EnemyLayer, 2);
                go.AddComponent<TCM_Player>();
            });
            // The level manager is inactive until SceneCharacters is set, so its start-up sees the
            // player.
            var level = new GameObject("Level Manager");
            level.SetActive(false);
            level.AddComponent<TCM_LevelManager>().SceneCharacters = new List<Character> { player };
            level.SetActive(true);

            // Templates under this inactive parent never run on their own; only copies made from
            // them take part in play.
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var box = Child(prefabs, "Dialogue Box").AddComponent<TCM_DialogueBox>();
            box.DialogueText = Child(box.gameObject, "Text").AddComponent<Text>();
            box.LeftPortrait = Child(box.gameObject, "Left").AddComponent<Image>();
            box.RightPortrait = Child(box.gameObject, "Right").AddComponent<Image>();
            box.PortraitsContainer = ScriptableObject.CreateInstance<TCM_PortraitsContainer>();
            var zone = new GameObject("Dialogue Zone");
            zone.SetActive(false);
            zone.transform.position = new Vector3(3f, 1f);
            var area = zone.AddComponent<BoxCollider2D>();
            area.size = new Vector2(2f, 2f);
            area.isTrigger = true;
            var talk = zone.AddComponent<TCM_DialogueZone>();
            talk.DialogueXmlPath = "Dialogue";
            talk.DialogueLineIds = new[] { "Lobby_01", "Lobby_02", "Lobby_03" };
            talk.DialogueBoxPrefab = box.gameObject;
            // Automatic activation with no button means entering the trigger starts the dialogue,
            // and ActivableMoreThanOnce false lets it play only once.
            talk.AutoActivation = true;
            talk.ButtonHandled = false;
            talk.MessageDuration = 2f;
            talk.ActivableMoreThanOnce = false;
            zone.SetActive(true);

            // The telemarketer faces left, toward the player approaching from x = 0.
            Build("Telemarketer", new Vector2(10f, 0.5f), EnemyLayer, Character.CharacterTypes.AI, go =>
            {
                go.GetComponent<Character>().InitialFacingDirection = Character.FacingDirections.Left;
                var ai = go.AddComponent<TCM_003TelemarketerAI>();
                ai.IdleDuration = 0.5f;
                ai.SoundObjects = Emitters(go, 3);
                // Touching it costs the player 1 health, while its melee deals 10 at most once per
                // second, without knockback.
                var touch = go.AddComponent<TCM_DamageOnTouch>();
                touch.TargetLayerMask = 1 << PlayerLayer;
                touch.DamageCaused = 1;
                TCM_CharacterMeleeAttack melee = Melee(go, 1 << PlayerLayer, 10);
                melee.MeleeCooldown = 1f;
                melee.GetDamageOnTouch().DamageCausedKnockbackType = DamageOnTouch.KnockbackStyles.NoKnockback;
                var health = go.GetComponent<TCM_Health>();
                health.InitialHealth = 6;
                GameObject feedbacks = Child(go, "Death Feedbacks");
                // The death feedback plays this FMOD event when the telemarketer's health runs
                // out.
                feedbacks.AddComponent<TCM_FeedbackFmod>().Event = "event:/SFX/Telemarketer_Down";
                health.DeathFeedbacks = feedbacks.AddComponent<MMFeedbacks>();
            });

            var paper = Child(prefabs, "Paper");
            paper.layer = EnemyLayer;
            paper.AddComponent<CircleCollider2D>().isTrigger = true;
            var cut = paper.AddComponent<DamageOnTouch>();
            cut.TargetLayerMask = 1 << PlayerLayer;
            // Each paper deals 5 damage to the player layer and flies at speed 12; the pooler
            // hands out copies, and the weapon fires at most once every 0.8 s.
            cut.DamageCaused = 5;
            paper.AddComponent<TCM_Projectile>().Speed = 12f;
            var gun = Child(prefabs, "Paper Stack");
            gun.AddComponent<MoreMountains.Tools.MMSimpleObjectPooler>().GameObjectToPool = paper;
            gun.AddComponent<TCM_ProjectileWeapon>().TimeBetweenUses = 0.8f;
            Build("Paper Thrower", new Vector2(20f, 0.5f), EnemyLayer, Character.CharacterTypes.AI, go =>
            {
                var ai = go.AddComponent<TCM_011PaperThrowerAdminAI>();
                // The chained assignment sets both fields to the same mask, 512.
                ai.TargetLayer = ai.playerLayer = 1 << PlayerLayer;
                ai.DetectRadius = 7f;
                ai.IdleDuration = 0.5f;
                ai.soundObjects = Emitters(go, 3);
                go.AddComponent<CharacterHandleWeapon>().InitialWeapon = gun.GetComponent<TCM_ProjectileWeapon>();
                go.AddComponent<TCM_DamageOnTouch>().TargetLayerMask = 1 << PlayerLayer;
            });

            var elevator = new GameObject("Elevator");
            elevator.SetActive(false);
            elevator.transform.position = new Vector3(15f, 0f);
            elevator.AddComponent<Animator>();
            var miniGame = elevator.AddComponent<TCM_ElevatorMiniGame>();
            // Setting both delays to 0.5 makes the elevator's arrival time fixed instead of
            // random.
            miniGame.MinElevatorArriveDelay = miniGame.MaxElevatorArriveDelay = 0.5f;
            miniGame.ElevatorOpenDuration = 30f;
            miniGame.Crowd = Child(elevator, "Crowd");
            GameObject door = Child(elevator, "Door");
            // The door sits 1 above the elevator, so its 2 by 2 trigger spans y 0 to 2 and x 14 to
            // 16.
            door.transform.localPosition = new Vector3(0f, 1f);
            miniGame.LoadNextLevelTrigger = door.AddComponent<BoxCollider2D>();
            miniGame.LoadNextLevelTrigger.size = new Vector2(2f, 2f);
            miniGame.LoadNextLevelTrigger.isTrigger = true;
            var exit = door.AddComponent<TCM_ElevatorFinishLevel>();
            exit.ElevatorMiniGame = miniGame;
            exit.LevelName = NextLevel;
            elevator.SetActive(true);
        }

        /// <summary>Holds the right arrow until the player reaches x.</summary>
        static void WalkTo(Character player, float x)
        {
            Input.SetKey(KeyCode.RightArrow, true);
            // The 600-step cap ends the walk even if the player never reaches x; afterwards 0.3 s
            // lets the movement settle before the position is printed.
            for (int i = 0; i < 600 && player.transform.position.x < x; i++) EngineLoop.Step();
            Input.SetKey(KeyCode.RightArrow, false);
            EngineLoop.Run(0.3f);
            Console.WriteLine($"{Time.time:F2} s: the player walks to x = {player.transform.position.x:F1}");
        }

        static void Hold(KeyCode key, float seconds)
        {
            Input.SetKey(key, true);
            EngineLoop.Run(seconds);
            Input.SetKey(key, false);
            // One step after release lets the key-up be read before the caller checks any state.
            EngineLoop.Step();
        }

        /// <summary>Prints each line the dialogue box shows, once typed.</summary>
        static void ShowDialogue(float seconds)
        {
            string shown = "";
            for (float t = 0f; t < seconds; t += 0.1f)
            {
                EngineLoop.Run(0.1f);
                // The box may not exist yet or may have closed, and an empty string then stands
                // for no text.
                var box = UnityEngine.Object.FindObjectsOfType<TCM_DialogueBox>().FirstOrDefault();
                string text = box != null ? box.DialogueText.text : "";
                // A line prints only once it has changed and equals the full DialogueInfo.Text, so
                // partly typed text is skipped.
                if (text.Length > 0 && text != shown && box.DialogueInfo.Text == text)
                    Console.WriteLine($"{Time.time:F2} s: dialogue ({box.DialogueInfo.Type}): {shown = text}");
            }
        }

        /// <summary>
        /// The object stays inactive while its parts are added, so every component starts together
        /// once it is activated.
        /// </summary>
        static Character Build(string name, Vector2 position, int layer, Character.CharacterTypes type, Action<GameObject> parts)
        {
            var go = new GameObject(name) { layer = layer };
            go.SetActive(false);
            go.transform.position = position;
            go.AddComponent<CorgiController>().PlatformMask = 1 << PlatformLayer;
            // This BoxCollider2D is the one CorgiController comes with; it is made a trigger here.
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            var character = go.AddComponent<Character>();
            character.CharacterType = type;
            // AI characters get "Player1" as well.
            character.PlayerID = "Player1";
            go.AddComponent<TCM_Health>();
            go.AddComponent<CharacterHorizontalMovement>();
            go.AddComponent<Animator>();
            go.AddComponent<SpriteRenderer>();
            parts(go);
            go.SetActive(true);
            return character;
        }

        static TCM_CharacterMeleeAttack Melee(GameObject character, int targets, int damage)
        {
            GameObject box = Child(character, "Melee Box");
            // The hitbox sits 0.8 ahead of the character's centre. The ability is returned so the
            // caller can tune its cooldown or damage area.
            box.transform.localPosition = new Vector3(0.8f, 0f);
            box.AddComponent<BoxCollider2D>().isTrigger = true;
            var strike = box.AddComponent<TCM_DamageOnTouch>();
            strike.TargetLayerMask = targets;
            strike.DamageCaused = damage;
            var melee = character.AddComponent<TCM_CharacterMeleeAttack>();
            melee.DamageArea = box;
            return melee;
        }

        static List<StudioEventEmitter> Emitters(GameObject owner, int count)
        {
            // Children are named "Sound 0" to "Sound count-1", so a list index matches the number
            // in the name.
            return Enumerable.Range(0, count).Select(i => Child(owner, "Sound " + i).AddComponent<StudioEventEmitter>()).ToList();
        }

        static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            // Passing false keeps local coordinates, so later localPosition values are relative to
            // the parent.
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>Sets a serialized field, as the scene's data does.</summary>
        static void Set(object target, string field, object value)
        {
            // Only private instance fields are found; for an unknown name GetField returns null
            // and SetValue throws.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
