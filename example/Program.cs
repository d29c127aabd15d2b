using System;
using System.Collections.Generic;
using FMODUnity;
using MoreMountains.CorgiEngine;
using SyviNo;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>The host's part: builds the game's objects in code, as the scenes would hold them,
    /// runs them for a few seconds of game time and prints what happened.</summary>
    public static class Program
    {
        const int PlatformLayer = 8, PlayerLayer = 9, EnemyLayer = 13;

        public static void Main()
        {
            var managers = new GameObject("Managers");
            managers.AddComponent<TCM_DontDestroyOnLoad>();
            TCM_InputDatabase keys = TCM_InputDatabase.Default();
            Console.WriteLine("Key map: " + string.Join(", ", keys.InputList.ConvertAll(i => i.InputID + "=" + i.KeyboardID)));

            SceneManager.sceneLoaded += (scene, mode) => BuildOffice();
            SceneManager.LoadScene("Office");
            var player = LevelManager.Instance.Players[0];
            var enemy = UnityEngine.Object.FindObjectOfType<TCM_003TelemarketerAI>();
            enemy.GetComponent<Health>().OnHit += () => Console.WriteLine($"{Time.time:F2} s: the telemarketer is hit");
            player.GetComponent<Health>().OnHit += () =>
                Console.WriteLine($"{Time.time:F2} s: the telemarketer strikes, player health {player.GetComponent<Health>().CurrentHealth}");

            EngineLoop.Run(3f);
            Console.WriteLine($"Scene '{SceneManager.GetActiveScene().name}' at {Time.time:F2} s: player at {player.transform.position}, "
                + $"health {player.GetComponent<Health>().CurrentHealth}; managers kept: {managers != null}");
        }

        /// <summary>The office level: a floor, the player that the level manager lists, and a telemarketer.</summary>
        static void BuildOffice()
        {
            var floor = new GameObject("Floor") { layer = PlatformLayer };
            floor.transform.position = new Vector3(0f, -0.5f);
            floor.AddComponent<BoxCollider2D>().size = new Vector2(40f, 1f);

            Character player = Build("Player", new Vector2(1.5f, 0.5f), PlayerLayer, MoreMountains.CorgiEngine.Character.CharacterTypes.Player, go => { });
            player.GetComponent<Health>().ImmuneToKnockback = true;
            var level = new GameObject("Level Manager");
            level.SetActive(false);
            level.AddComponent<LevelManager>().SceneCharacters = new List<Character> { player };
            level.SetActive(true);

            Build("Telemarketer", new Vector2(0f, 0.5f), EnemyLayer, MoreMountains.CorgiEngine.Character.CharacterTypes.AI, go =>
            {
                var ai = go.AddComponent<TCM_003TelemarketerAI>();
                ai.IdleDuration = 0.5f;
                ai.SoundObjects = new List<StudioEventEmitter>();
                for (int i = 0; i < 3; i++) ai.SoundObjects.Add(Child(go, "Sound " + i).AddComponent<StudioEventEmitter>());
                go.AddComponent<TCM_DamageOnTouch>().TargetLayerMask = 1 << PlayerLayer;
                GameObject box = Child(go, "Melee Box");
                box.transform.localPosition = new Vector3(0.8f, 0f);
                box.AddComponent<BoxCollider2D>().isTrigger = true;
                var strike = box.AddComponent<TCM_DamageOnTouch>();
                strike.TargetLayerMask = 1 << PlayerLayer;
                strike.DamageCaused = 2;
                go.AddComponent<TCM_CharacterMeleeAttack>().DamageArea = box;
            });
        }

        static Character Build(string name, Vector2 position, int layer, Character.CharacterTypes type, Action<GameObject> parts)
        {
            var go = new GameObject(name) { layer = layer };
            go.SetActive(false);
            go.transform.position = position;
            go.AddComponent<CorgiController>().PlatformMask = 1 << PlatformLayer;
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            var character = go.AddComponent<Character>();
            character.CharacterType = type;
            go.AddComponent<TCM_Health>();
            go.AddComponent<CharacterHorizontalMovement>();
            go.AddComponent<Animator>();
            parts(go);
            go.SetActive(true);
            return character;
        }

        static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}
