/*
 * Scene loader that unfreezes time scale and announces level completion before changing scenes.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SyviNo
{
    public class TCM_LoadLevel : MMLoadScene
    {
        public bool LoadThroughLevelManager = true;
        public int LoadLevelScene = 0;

        public override void LoadScene()
        {
            MMTimeScaleEvent.Trigger(MMTimeScaleMethods.Unfreeze, 1f, 0f, false, 0f, false);
            CorgiEngineEvent.Trigger(CorgiEngineEventTypes.LevelComplete);
            // Through LevelManager, the Save event below is not raised here and LoadingSceneMode
            // is ignored.
            if (LoadThroughLevelManager && (MMSingleton<LevelManager>.Instance != null)) {
                MMSingleton<LevelManager>.Instance.GotoLevel(SceneName, LoadLevelScene);
                return;
            }
            MMGameEvent.Trigger("Save");
            // Without a usable LevelManager, the scene is loaded directly or via the loading
            // screen, per LoadingSceneMode; any other mode loads nothing here.
            if (LoadingSceneMode == LoadingSceneModes.SceneManager) {
                SceneManager.LoadScene(SceneName);
            }
            if (LoadingSceneMode == LoadingSceneModes.LoadingScene) {
                LoadingSceneManager.LoadScene(SceneName, LoadLevelScene);
            }
        }
    }
}
