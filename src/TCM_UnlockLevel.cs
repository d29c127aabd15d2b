/*
 * Exposes two calls that act on the progress manager cached in Start. UnlockLevel calls
 * UnlockOrCompleteLevel with true, false and logs an error when that returns false or the manager
 * is missing. ContinueLevel sets the current game level and does nothing without a manager.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

namespace SyviNo
{
    public class TCM_UnlockLevel : MonoBehaviour
    {
        protected TCM_ProgressManager _progressManager;

        protected virtual void Start()
        {
            _progressManager = MMSingleton<TCM_ProgressManager>.Instance;
        }

        public virtual void UnlockLevel(string levelName)
        {
            if (_progressManager)
            {
                // A false return is reported as the name not being found in the progress manager.
                if (!_progressManager.UnlockOrCompleteLevel(levelName, true, false))
                {
                    Debug.LogError("TCM_UnlockLevel : Cannot find level name in Progress Manager!  " + levelName);
                }
            }
            else
            {
                Debug.LogError("TCM_UnlockLevel : Cannot find Progress Manager!");
            }
        }

        public virtual void ContinueLevel(string levelName)
        {
            if (_progressManager)
            {
                _progressManager.CurrentGameLevel = levelName;
            }
        }
    }
}
