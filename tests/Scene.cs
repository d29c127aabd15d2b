using System;
using System.Collections.Generic;
using System.Reflection;
using FMODUnity;
using MoreMountains.CorgiEngine;
using MoreMountains.InventoryEngine;
using SyviNo;
using UnityEngine;

namespace Tests
{
    /// <summary>Builds what a level's scene holds: the floor, walls, the player and characters with their usual parts.
    /// Objects are built inactive, set up, then activated, as a scene loads them.</summary>
    public static class Scene
    {
        /// <summary>
        /// Layer numbers; the masks below are these as single bits, e.g. layer 9 gives 1 &lt;&lt; 9
        /// = 512.
        /// </summary>
        public const int PlatformLayer = 8, PlayerLayer = 9, EnemyLayer = 13;
        public static readonly LayerMask Platforms = 1 << PlatformLayer, PlayerMask = 1 << PlayerLayer, EnemyMask = 1 << EnemyLayer;

        /// <summary>A solid box; by default the floor, whose top is at y = 0.</summary>
        public static GameObject Block(Vector2 center, Vector2 size, string name = "Floor")
        {
            var go = new GameObject(name) { layer = PlatformLayer };
            go.transform.position = center;
            go.AddComponent<BoxCollider2D>().size = size;
            return go;
        }

        /// <summary>
        /// A 1-unit-thick box centred at y -0.5 has its top at y 0.
        /// </summary>
        public static GameObject Floor(float width = 60f) { return Block(new Vector2(0f, -0.5f), new Vector2(width, 1f)); }

        /// <summary>A character with a 1x1 box standing at the position: CorgiController, Character, TCM_Health,
        /// horizontal movement, animator and sprite; then the given setup, then it wakes.</summary>
        public static GameObject Character(string name, Vector2 position, int layer, Character.CharacterTypes type, Action<GameObject> setup = null)
        {
            var go = new GameObject(name) { layer = layer };
            // Components added to an inactive object don't wake until it is activated, so they see
            // the setup first.
            go.SetActive(false);
            // Lifted by half the 1x1 box, so the given position is where the character's feet are.
            go.transform.position = position + new Vector2(0f, 0.5f);
            go.AddComponent<CorgiController>().PlatformMask = Platforms;
            // The box comes with the controller, which is why it can be fetched without being
            // added.
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            var character = go.AddComponent<Character>();
            character.CharacterType = type;
            character.PlayerID = "Player1";
            go.AddComponent<TCM_Health>();
            go.AddComponent<CharacterHorizontalMovement>();
            go.AddComponent<Animator>();
            go.AddComponent<SpriteRenderer>();
            setup?.Invoke(go);
            go.SetActive(true);
            return go;
        }

        /// <summary>The player, listed by a level manager.</summary>
        public static Character Player(Vector2 position, Action<GameObject> setup = null)
        {
            Character player = Character("Player", position, PlayerLayer, MoreMountains.CorgiEngine.Character.CharacterTypes.Player, setup).GetComponent<Character>();
            var level = new GameObject("Level Manager");
            // Built inactive so the level manager already lists the player when it wakes.
            level.SetActive(false);
            level.AddComponent<LevelManager>().SceneCharacters = new List<Character> { player };
            level.SetActive(true);
            return player;
        }

        /// <summary>The game's managers, which the player, the GUI and the menus find in a level: the game manager
        /// with its main, weapon and shop inventories, and the GUI manager.</summary>
        public static TCM_GameManager Managers()
        {
            var managers = new GameObject("Game Manager");
            managers.SetActive(false);
            var game = managers.AddComponent<TCM_GameManager>();
            foreach (string name in new[] { "Main", "Weapon", "Shop" })
            {
                var inventory = Child(game, name + " Inventory").AddComponent<Inventory>();
                inventory.Content = new InventoryItem[4];
                // The field name is built from the inventory name, e.g. "Main" gives
                // "_mainInventory".
                Set(game, "_" + name.ToLower() + "Inventory", inventory);
            }
            managers.SetActive(true);
            // Added active, after the game manager has woken with its inventories.
            new GameObject("GUI Manager").AddComponent<TCM_GUIManager>();
            return game;
        }

        /// <summary>A progress manager with the default key map as its input preset.</summary>
        public static TCM_ProgressManager Progress()
        {
            var go = new GameObject("Progress Manager");
            go.SetActive(false);
            var progress = go.AddComponent<TCM_ProgressManager>();
            progress.DefaultInput = ScriptableObject.CreateInstance<TCM_InputPresetObj>();
            progress.DefaultInput.Inputs = TCM_InputDatabase.Default();
            go.SetActive(true);
            return progress;
        }

        /// <summary>Sets a serialized field that the inspector would, as the scene's data does.</summary>
        public static void Set(object target, string field, object value)
        {
            // GetField returns null for a missing name, which makes this throw. Private fields
            // declared on a base type are not found.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>An enemy AI on a character that hurts the player on touch.</summary>
        public static T Enemy<T>(Vector2 position, Action<T> setup = null) where T : TCM_EntityAI
        {
            T ai = null;
            // The setup runs before Character returns, so ai is assigned by the time it is
            // returned.
            Character("Enemy", position, EnemyLayer, MoreMountains.CorgiEngine.Character.CharacterTypes.AI, go =>
            {
                var touch = go.AddComponent<TCM_DamageOnTouch>();
                touch.TargetLayerMask = PlayerMask;
                touch.DamageCaused = 1;
                ai = go.AddComponent<T>();
                setup?.Invoke(ai);
            });
            return ai;
        }

        /// <summary>Sound emitters on child objects, as an AI's SoundObjects list holds them.</summary>
        public static List<StudioEventEmitter> Emitters(Component owner, int count)
        {
            var list = new List<StudioEventEmitter>();
            for (int i = 0; i < count; i++) list.Add(Child(owner, "Sound " + i).AddComponent<StudioEventEmitter>());
            return list;
        }

        public static GameObject Child(Component owner, string name, Vector2 localPosition = default)
        {
            var child = new GameObject(name);
            child.transform.SetParent(owner.transform, false);
            child.transform.localPosition = localPosition;
            return child;
        }

        /// <summary>A melee attack whose damage box, in front of the character, hurts the target layers.</summary>
        public static TCM_CharacterMeleeAttack Melee(GameObject character, LayerMask targets, int damage = 1)
        {
            GameObject box = Child(character.transform, "Melee Box", new Vector2(0.8f, 0f));
            // The box shares the character's layer and sits 0.8 in front of its centre.
            box.layer = character.layer;
            var collider = box.AddComponent<BoxCollider2D>();
            collider.isTrigger = true;
            var touch = box.AddComponent<TCM_DamageOnTouch>();
            touch.TargetLayerMask = targets;
            touch.DamageCaused = damage;
            var melee = character.AddComponent<TCM_CharacterMeleeAttack>();
            melee.DamageArea = box;
            return melee;
        }

        /// <summary>A prefab: active itself, but out of the scene, under an inactive holder.</summary>
        public static GameObject Prefab(string name)
        {
            var holder = new GameObject("Prefabs");
            // Each prefab gets its own inactive holder. The prefab stays active itself, so its
            // components never wake, but it is ready to be copied.
            holder.SetActive(false);
            var prefab = new GameObject(name);
            prefab.transform.SetParent(holder.transform, false);
            return prefab;
        }

        /// <summary>A projectile prefab with a trigger circle and a DamageOnTouch that hurts the player.</summary>
        public static T Shot<T>(float speed = 100f) where T : Projectile
        {
            GameObject prefab = Prefab("Shot");
            prefab.layer = EnemyLayer;
            prefab.AddComponent<CircleCollider2D>().isTrigger = true;
            var touch = prefab.AddComponent<DamageOnTouch>();
            touch.TargetLayerMask = PlayerMask;
            touch.DamageCaused = 1;
            T projectile = prefab.AddComponent<T>();
            projectile.Speed = speed;
            return projectile;
        }

        /// <summary>A projectile weapon prefab whose pooler holds the given projectile, for CharacterHandleWeapon.InitialWeapon.</summary>
        public static TCM_ProjectileWeapon Gun(Projectile shot)
        {
            GameObject weaponPrefab = Prefab("Gun");
            var pooler = weaponPrefab.AddComponent<MoreMountains.Tools.MMSimpleObjectPooler>();
            pooler.GameObjectToPool = shot.gameObject;
            // A pool of one: only one shot can be out at a time, and it is reused after it
            // returns.
            pooler.PoolSize = 1;
            var weapon = weaponPrefab.AddComponent<TCM_ProjectileWeapon>();
            // Shots appear half a unit ahead of the weapon, mirrored when the character faces
            // left.
            weapon.ProjectileSpawnOffset = new Vector3(0.5f, 0f);
            weapon.TimeBetweenUses = 0.5f;
            return weapon;
        }

        /// <summary>Plays frames until the condition holds, for at most the given seconds; whether it holds.</summary>
        public static bool Until(Func<bool> condition, float seconds = 5f)
        {
            // Frames run at 60 per second, so 5 s allows 300 steps. With 0 seconds nothing is
            // stepped and the condition is checked once.
            for (int frames = (int)(seconds * 60f); frames > 0 && !condition(); frames--) EngineLoop.Step();
            // Checked once more, so a condition met on the last frame still counts.
            return condition();
        }

        /// <summary>A point of a level (a spawn, a destination) where a scene puts an empty object.</summary>
        public static Transform Point(float x, float y = 0.5f)
        {
            var point = new GameObject("Point");
            point.transform.position = new Vector3(x, y);
            return point.transform;
        }

        /// <summary>A parameter of an emitter's playing event.</summary>
        public static float Param(StudioEventEmitter emitter, string name)
        {
            emitter.EventInstance.getParameterByName(name, out float value);
            return value;
        }
    }
}
