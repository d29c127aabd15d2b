// Stand-in for the Corgi Engine's LevelManager, CheckPoint and LoadingSceneManager: not the real Corgi
// Engine. The level manager lists the level's player characters, kills and respawns them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using MoreMountains.Tools;

namespace MoreMountains.CorgiEngine
{
    public class LevelManager : MMSingleton<LevelManager>
    {
        /// the player characters to instantiate at the level's start, when none are in the scene
        public Character[] PlayerPrefabs = new Character[0];
        /// the player characters already in the scene
        public List<Character> SceneCharacters = new List<Character>();
        public float IntroFadeDuration = 1f;
        public float OutroFadeDuration = 1f;
        public int FaderID = 0;
        public MMTweenType FadeTween;
        public float RespawnDelay = 2f;
        public float RespawnFullBlack = 0f;

        public List<Character> Players { get; protected set; } = new List<Character>();
        public CheckPoint CurrentCheckPoint { get; protected set; }
        protected DateTime _started;

        protected override void Awake()
        {
            base.Awake();
            BuildPlayerList();
        }

        /// <summary>The scene's characters, else clones of the prefabs at the first checkpoint.</summary>
        protected virtual void BuildPlayerList()
        {
            Players = new List<Character>();
            if (SceneCharacters != null && SceneCharacters.Count > 0) { Players.AddRange(SceneCharacters.Where(c => c != null)); return; }
            CheckPoint spawn = FindObjectOfType<CheckPoint>();
            foreach (Character prefab in PlayerPrefabs ?? new Character[0])
            {
                if (prefab == null) continue;
                Character player = Instantiate(prefab, spawn != null ? spawn.transform.position : prefab.transform.position, Quaternion.identity);
                player.name = prefab.name;
                Players.Add(player);
            }
        }

        public virtual void Start()
        {
            CurrentCheckPoint = FindObjectOfType<CheckPoint>();
            _started = DateTime.UtcNow;
            CorgiEngineEvent.Trigger(CorgiEngineEventTypes.LevelStart);
            MMFadeOutEvent.Trigger(IntroFadeDuration, FadeTween, FaderID);
        }


        /// <summary>Kills a player character; with one player the solo restart follows.</summary>
        public virtual void KillPlayer(Character player)
        {
            Health characterHealth = player.GetComponent<Health>();
            if (characterHealth == null) return;
            characterHealth.Kill();
            CorgiEngineEvent.Trigger(CorgiEngineEventTypes.PlayerDeath);
            if (Players.Count < 2) StartCoroutine(SoloModeRestart());
        }

        protected virtual IEnumerator SoloModeRestart()
        {
            yield return new WaitForSeconds(RespawnDelay);
            if (CurrentCheckPoint != null) CurrentCheckPoint.SpawnPlayer(Players[0]);
            CorgiEngineEvent.Trigger(CorgiEngineEventTypes.Respawn);
        }

        public virtual void FreezeCharacters() { foreach (Character player in Players) player.Freeze(); }
        public virtual void UnFreezeCharacters() { foreach (Character player in Players) player.UnFreeze(); }

        public virtual void GotoLevel(string levelName) { GotoLevel(levelName, 0); }

        public virtual void GotoLevel(string levelName, int loadingScene)
        {
            CorgiEngineEvent.Trigger(CorgiEngineEventTypes.LevelEnd);
            MMGameEvent.Trigger("Save");
            // as Corgi's, the game is unpaused before the level loads
            CorgiEngineEvent.Trigger(CorgiEngineEventTypes.UnPause);
            LoadingSceneManager.LoadScene(levelName, loadingScene);
        }

        /// <summary>The camera's level bounds: no camera follows the level here, so there is nothing to reset.</summary>
        public virtual void ResetLevelBoundsToOriginalBounds() { }
    }

    /// <summary>Where a dead player comes back.</summary>
    public class CheckPoint : MonoBehaviour
    {
        public Character.FacingDirections FacingDirection = Character.FacingDirections.Right;
        public virtual void SpawnPlayer(Character player) { player.RespawnAt(transform, FacingDirection); }
    }

    public static class LoadingSceneManager
    {
        public static void LoadScene(string sceneToLoad) { SceneManager.LoadScene(sceneToLoad); }
        /// <summary>The loading screen is not shown here: the scene itself loads.</summary>
        public static void LoadScene(string sceneToLoad, int loadingScene) { SceneManager.LoadScene(sceneToLoad); }
    }

}
