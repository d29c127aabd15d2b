// Stand-in for MoreMountains.Tools.MMLoadScene: not the real MoreMountains library.
using UnityEngine;

namespace MoreMountains.Tools
{
    /// <summary>
    /// Loads SceneName directly, or through the Corgi loading-scene manager.
    /// </summary>
    public class MMLoadScene : MonoBehaviour
    {
        public enum LoadingSceneModes { SceneManager, LoadingScene }
        public string SceneName;
        public LoadingSceneModes LoadingSceneMode = LoadingSceneModes.SceneManager;

        public virtual void LoadScene()
        {
            if (LoadingSceneMode == LoadingSceneModes.SceneManager) UnityEngine.SceneManagement.SceneManager.LoadScene(SceneName);
            else MoreMountains.CorgiEngine.LoadingSceneManager.LoadScene(SceneName);
        }
    }
}
