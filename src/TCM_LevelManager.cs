namespace SyviNo
{
    using FMODUnity;
    using MoreMountains.CorgiEngine;
    using MoreMountains.Tools;
    using System;
    using System.Collections;
    using System.Linq;
    using UnityEngine;

    /// <summary>
    /// Add this class to a scene in the LevelManager object to override the SoloModeRestart() behavior, as well as the first appearance behavior.
    /// </summary>
    public class TCM_LevelManager : LevelManager
    {
        [Header("Begin Level")]
        /// whether the player appears from an elevator
        public bool PlayerAppearsFromElevator = false;

        [Header("BGMEventEmitter")]
        public StudioEventEmitter BGMObj;


        public override void Start()
        {
            base.Start();
            if (PlayerAppearsFromElevator)
            {
                // AppearFromElevator reads Players[0] only after IntroFadeDuration has elapsed.
                StartCoroutine(AppearFromElevator());
            }


            Cursor.visible = false;
            // A count of 1 waits for every vertical blank, capping frame rate at the display
            // refresh.
            QualitySettings.vSyncCount = 1;
        }

        protected override IEnumerator SoloModeRestart()
        {
            // With no player prefabs and no scene characters there is nothing to respawn, so the
            // coroutine ends before any fade or life loss.
            if ((PlayerPrefabs.Count() <= 0) && (SceneCharacters.Count <= 0))
            {
                yield break;
            }

            // Lives are counted only when MaximumLives is above zero. After game over the
            // coroutine still runs the respawn steps below.
            if (GameManager.Instance.MaximumLives > 0)
            {
                GameManager.Instance.LoseLife();

                // if we don't have any lives left, we play the GameOver sequence.
                if (GameManager.Instance.CurrentLives <= 0)
                {
                    CorgiEngineEvent.Trigger(CorgiEngineEventTypes.GameOver);
                    if ((GameManager.Instance.GameOverScene != null) && (GameManager.Instance.GameOverScene != ""))
                    {
                        LoadingSceneManager.LoadScene(GameManager.Instance.GameOverScene);
                    }
                }
            }

            yield return new WaitForSeconds(RespawnDelay);

            // we trigger an intro fade
            if (Players.Count > 0)
            {
                // Fades in over OutroFadeDuration, centred on the first player, or on the world
                // origin when no player exists.
                MMFadeInEvent.Trigger(OutroFadeDuration, FadeTween, FaderID, true, Players[0].transform.position);
            }
            else
            {
                MMFadeInEvent.Trigger(OutroFadeDuration, FadeTween, FaderID, true, Vector3.zero);
            }

            yield return new WaitForSeconds(OutroFadeDuration);

            MMCameraEvent.Trigger(MMCameraEventTypes.StartFollowing);
            if (CurrentCheckPoint != null)
            {
                CurrentCheckPoint.SpawnPlayer(Players[0]);
            }

            // Holds the screen black for RespawnFullBlack after spawning, so the player's move to
            // the checkpoint is hidden before the fade out.
            yield return new WaitForSeconds(RespawnFullBlack);

            if (Players.Count > 0)
            {
                MMFadeOutEvent.Trigger(IntroFadeDuration, FadeTween, FaderID, false, Players[0].transform.position);
            }
            else
            {
                MMFadeOutEvent.Trigger(IntroFadeDuration, FadeTween, FaderID, false, Vector3.zero);
            }

            // Each respawn restarts the level timer and sets points back to zero.
            _started = DateTime.UtcNow;
            CorgiEnginePointsEvent.Trigger(PointsMethods.Set, 0);

            // Bounds are restored before the Respawn event is raised.
            ResetLevelBoundsToOriginalBounds();
            CorgiEngineEvent.Trigger(CorgiEngineEventTypes.Respawn);

            if (Players[0])
            {
                InputManager thisInputManager = Players[0].LinkedInputManager;
                if (thisInputManager)
                {
                    thisInputManager.InputDetectionActive = true;
                }
            }

            // if the player has a CharacterHorizontalMovement ability, we allow it to move, otherwise we don't
            if (Players[0].GetComponent<CharacterHorizontalMovement>())
            {
                Players[0].GetComponent<CharacterHorizontalMovement>().ReadInput = true;
            }
        }

        /// <summary>
        /// Waits for the intro fade, then makes the player exit the elevator
        /// </summary>
        protected IEnumerator AppearFromElevator()
        {
            // we wait for a few seconds
            yield return new WaitForSeconds(IntroFadeDuration);

            // Expects the first player to carry a TCM_Player component.
            Players[0].GetComponent<TCM_Player>().ExitElevator();
        }

        public virtual void UnlockAchievement(string achievementID)
        {
            MMAchievementManager.UnlockAchievement(achievementID);
        }

        /// <summary>
        /// Makes the player character face right or left.
        /// </summary>
        /// <param name="direction">Direction.</param>
        public virtual void PlayerFaceDirection(float direction)
        {
            if (Players[0] != null)
            {
                TCM_Player player = Players[0].GetComponent<TCM_Player>();
                if (player)
                {
                    player.FaceDirection(direction);
                }
            }
        }

        /// <summary>
        /// Makes the player character face toward the target object.
        /// </summary>
        /// <param name="targetGO">Target GameObject.</param>
        public virtual void PlayerFaceTarget(GameObject targetGO)
        {
            if (Players[0] != null)
            {
                TCM_Player player = Players[0].GetComponent<TCM_Player>();
                if (player)
                {
                    // targetGO must not be null; its transform position is read directly.
                    player.FaceTarget(targetGO.transform.position);
                }
            }
        }

        public void TCM_BgmMusicStage(int index)
        {
            // The parameter name must match one defined on the FMOD event assigned to BGMObj;
            // index becomes its value.
            BGMObj.SetParameter("MusicPhase", index);
        }

        public void TCM_BGMEnemyState(int index)
        {
            BGMObj.SetParameter("PlayerEnemyProximity", index);
        }

        public void TCM_PlayerInvulnerable_True()
        {
            if (Players[0] != null)
            {
                Players[0].GetComponent<Health>().Invulnerable = true;
            }
        }
        public void TCM_PlayerInvulnerable_False()
        {
            if (Players[0] != null)
            {
                Players[0].GetComponent<Health>().Invulnerable = false;
            }
        }
    }
}
