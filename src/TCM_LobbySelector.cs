/*
 * On start, points the sibling LevelSelector at a lobby chosen from the active scene's name.
 * Scenes of chapter one lead to Level1Lobby, and the selector button is interactable only if
 * progress marks that lobby unlocked. Scenes of a later chapter lead to the previous chapter's
 * lobby, except the Level7 list, which leads to FinalLobby; for example "3.1_Accounting_Final"
 * leads to Level2Lobby. Any other scene leads to Level1Lobby with the button disabled.
 */
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SyviNo
{
    [RequireComponent(typeof(LevelSelector))]
    public class TCM_LobbySelector : MonoBehaviour
    {
        /// <summary>
        /// Scene lists are matched against the active scene name exactly, so inspector edits must
        /// use the exact scene names.
        /// </summary>
        public string[] Level1Scenes = new string[] {"0.1_Tutorial_Final", "1.0_CustomerService_Final", "1.1_CustomerService_Final", "1.2_CustomerService_Final", "1.3_CustomerService_Final"};
        public string Level1Lobby = "1.4_Lobby_Final";

        public string[] Level2Scenes = new string[] { "2.0_HumanResources_Final", "2.1_HumanResources_Final" };
        public string Level2Lobby = "2.2_Lobby_Final";

        public string[] Level3Scenes = new string[] { "3.0_Accounting_Final", "3.1_Accounting_Final", "3.2_Accounting_Final", "3.3_Accounting_Final", "3.4_Flashback_Final" };
        public string Level3Lobby = "3.5_Lobby_Final";

        public string[] Level4Scenes = new string[] { "4.0_RnD_Final", "4.1_RnD_Final" };
        public string Level4Lobby = "4.2_Lobby_Final";

        public string[] Level5Scenes = new string[] { "5.0_Marketing_Final", "5.1_Marketing_Final", "5.2_Marketing_Final", "5.3_Marketing_Final" };
        public string Level5Lobby = "5.4_Lobby_Final";

        public string[] Level6Scenes = new string[] { "6.0_SalesAndLegal_Final", "6.1_SalesAndLegal_Final", "6.2_FinalBoss_Final" };

        public string[] Level7Scenes = new string[] { "ThankYouScene" };
        public string FinalLobby = "7.0_Lobby_Final";

        public Button LevelSelectorButton;

        protected LevelSelector _levelSelector;
        protected TCM_ProgressManager _progressManager;
        
        protected void Start()
        {
            _levelSelector = GetComponent<LevelSelector>();
            _progressManager = MMSingleton<TCM_ProgressManager>.Instance;
            string level = "";

            string activeScene = SceneManager.GetActiveScene().name;
            // Lists are checked in order, so a name present in two lists uses the earlier one.
            if (Level1Scenes.Contains(activeScene))
            {
                // Stays false when there is no progress manager or no entry for the lobby, which
                // leaves the button disabled.
                bool unlocked = false;
                if (_progressManager)
                {
                    TCM_ProgressManager.LevelData data = _progressManager.GetLevelData(Level1Lobby);
                    if (data != null)
                    {
                        unlocked = data.LevelUnlocked;
                    }
                }

                if (LevelSelectorButton)
                {
                    LevelSelectorButton.interactable = unlocked;
                }

                level = Level1Lobby;
            }
            else if (Level2Scenes.Contains(activeScene))
            {
                // Chapters from two onward send the player back to the lobby that ended the
                // preceding chapter.
                level = Level1Lobby;
            }
            else if (Level3Scenes.Contains(activeScene))
            {
                level = Level2Lobby;
            }
            else if (Level4Scenes.Contains(activeScene))
            {
                level = Level3Lobby;
            }
            else if (Level5Scenes.Contains(activeScene))
            {
                level = Level4Lobby;
            }
            else if (Level6Scenes.Contains(activeScene))
            {
                level = Level5Lobby;
            }
            else if (Level7Scenes.Contains(activeScene))
            {
                level = FinalLobby;
            }
            else
            {
                // Unlisted scenes fall back to the first lobby but with the button locked.
                level = Level1Lobby;
                if (LevelSelectorButton)
                {
                    LevelSelectorButton.interactable = false;
                }
            }

            // Set in Start, after the selector's own setup has had a chance to run.
            _levelSelector.LevelName = level;
        }
    }
}
