/*
 * Runs an elevator level-selection menu. Enabling it pauses the game without the pause menu, fires
 * a time-scale event, and stops the first player from pausing while keeping its input on. Two
 * frames later it sets which level buttons can be pressed, using saved progress. Disabling it lets
 * that player pause again. FinishLevel raises the level-complete and save events and then loads
 * the named scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using MoreMountains.Tools;
using MoreMountains.InventoryEngine;
using MoreMountains.Feedbacks;
using MoreMountains.CorgiEngine;

namespace SyviNo
{
	public class TCM_ElevatorMenu : MonoBehaviour
	{
		[System.Serializable]
		public struct LevelInfo
		{
			public MMLoadScene LoadScene;
		}

		public Canvas ElevatorCanvas;
		public LevelInfo[] Levels;

		protected TCM_ProgressManager.LevelData[] _levelProgress;

		protected CharacterPause _pauseAbility;
		protected TCM_Player _player;

		protected void Start()
		{

		}

		protected void Update()
		{

		}

		protected void OnEnable()
		{
			// pause the game
			PauseGame(true);
			MMTimeScaleEvent.Trigger(MoreMountains.Feedbacks.MMTimeScaleMethods.For, 1.0f, 0f, false, 0f, false);

			// Takes the first entry of the level manager's player list, so at least one player
			// must be registered when the menu is enabled.
			Character player = LevelManager.Instance.Players[0];
			if (player)
			{
				_player = player.GetComponent<TCM_Player>();
				if (_player)
				{
					_player.EnablePause(false);
					_player.EnableInput();
				}
			}

			StartCoroutine(InitializeRoutine());
		}

		protected void OnDisable()
		{
			if (_player)
			{
				_player.EnablePause(true);
			}
		}

		protected void Initialize()
		{
			_levelProgress = TCM_ProgressManager.Instance.GetLevelProgress();

			// lock all scene loading buttons within level selector
			foreach (LevelInfo level in Levels)
			{
				foreach (Button button in level.LoadScene.GetComponentsInChildren<Button>())
				{
					button.interactable = false;
				}
			}

			// unlock scene loading buttons based on progress
			foreach (LevelInfo level in Levels)
			{
				// If several progress entries share a scene name, the last one in the array
				// decides the buttons' state.
				foreach(TCM_ProgressManager.LevelData saveState in _levelProgress)
				{
					if (level.LoadScene.SceneName == saveState.SceneName)
					{
						{
							foreach (Button button in level.LoadScene.GetComponentsInChildren<Button>())
							{
								button.interactable = saveState.LevelUnlocked;
							}
						}
					}
				}
			}
		}

		protected IEnumerator InitializeRoutine()
		{
			yield return null;
			yield return null; // wait a frame to make sure the GUI Manager is initialized
			Initialize();
		}

		public virtual void PauseGame(bool pause)
		{
			if (pause)
			{
				GameManager.Instance.Pause(PauseMethods.NoPauseMenu);
			}
			else
			{
				GameManager.Instance.UnPause(PauseMethods.NoPauseMenu);
			}
		}

		public virtual void FinishLevel(string levelName)
		{
			CorgiEngineEvent.Trigger(CorgiEngineEventTypes.LevelComplete);

			// save current pickups to disk
			MMGameEvent.Trigger("Save");

			if (LevelManager.Instance != null)
			{
				LevelManager.Instance.GotoLevel(levelName);
			}
			else
			{
				LoadingSceneManager.LoadScene(levelName);
			}
		}
	}
}
