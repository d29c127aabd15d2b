/*
 * Menu actions around the progress manager singleton. On start the continue button is made
 * interactable only when loading the auto slot gives a non-empty current level. The public methods
 * save, load, load and then travel to the saved level, reset progress, or quit; all but quitting
 * check that the manager instance exists and log an error instead of acting when it does not.
 */
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine.UI;

namespace SyviNo
{
    public class TCM_SaveLoadGame : MonoBehaviour
    { 
        public GameObject ContinueButton;

        /// <summary>
        /// The load has to run before CurrentGameLevel is read, since the level name comes from the
        /// loaded slot; the button is explicitly enabled otherwise, so a disabled state set in the
        /// editor does not persist.
        /// </summary>
        void Start()
        {
            // Deactivate ContinueButton if there is no save
            if (ContinueButton != null) 
            {
                // Find out if ProgressManager has progress to load
                MMSingleton<TCM_ProgressManager>.Instance.AutoLoadSlotProgress();
                // If there is no save game or if the game is already completed
                if (string.IsNullOrEmpty(MMSingleton<TCM_ProgressManager>.Instance.CurrentGameLevel))
                {
                    ContinueButton.GetComponent<Button>().interactable = false;
                }
                else
                {
                    ContinueButton.GetComponent<Button>().interactable = true;
                }
            }
        }

        public void SaveGame() 
        {
            if (MMSingleton<TCM_ProgressManager>.Instance)
            {
                MMSingleton<TCM_ProgressManager>.Instance.AutoSaveSlotProgress();
            }
            else
            {
                Debug.LogError("TCM_SaveLoadGame : Progress Manager not found! Cannot save game.");
            }
        }

        public void LoadGame()
        {
            if (MMSingleton<TCM_ProgressManager>.Instance)
            {
                MMSingleton<TCM_ProgressManager>.Instance.AutoLoadSlotProgress();
            }
            else
            {
                Debug.LogError("TCM_SaveLoadGame : Progress Manager not found! Cannot load game.");
            }
        }

        public void LoadGameAndLevel()
        {
            if (MMSingleton<TCM_ProgressManager>.Instance)
            {
                // Progress is loaded first, and the level change happens only when a level name
                // was saved; an empty name logs an error and nothing else changes.
                MMSingleton<TCM_ProgressManager>.Instance.AutoLoadSlotProgress();
                string CurrentGameLevel = MMSingleton<TCM_ProgressManager>.Instance.CurrentGameLevel;
                if (!string.IsNullOrEmpty(CurrentGameLevel))
                {
                    MMSingleton<LevelManager>.Instance.GotoLevel(CurrentGameLevel);
                }
                else
                {
                    Debug.LogError("TCM_SaveLoadGame : Level not found! Cannot load level.");
                }
            }
            else
            {
                Debug.LogError("TCM_SaveLoadGame : Progress Manager not found! Cannot load game and level.");
            }
        }

        /// <summary>
        /// Clears the auto slot's progress; the continue button keeps its current state until Start
        /// runs on a new instance.
        /// </summary>
        public void ResetGame()
        {
            if (MMSingleton<TCM_ProgressManager>.Instance)
            {
                MMSingleton<TCM_ProgressManager>.Instance.ResetAutoSlotProgress();
            }
            else
            {
                Debug.LogError("TCM_SaveLoadGame : Progress Manager not found! Cannot reset game.");
            }
        }
        
        /// <summary>
        /// Same as QuitGame's exit; Application.Quit has no effect inside the editor.
        /// </summary>
        public void ExitGame()
        {       
            Application.Quit();
        }
    }
}
