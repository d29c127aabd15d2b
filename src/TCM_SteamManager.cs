/*
 * Pauses the game while the Steam overlay is open. It subscribes to the
 * SteamworksFoundationManager on the same object, and when the overlay opens it pauses through
 * GameManager unless the game was already paused. _steamPaused records that this component caused
 * the pause, so closing the overlay unpauses only in that case and leaves a pause started
 * elsewhere in place.
 */
using HeathenEngineering.SteamApi.Foundation;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

namespace SyviNo
{
    [RequireComponent(typeof(SteamworksFoundationManager))]
    public class TCM_SteamManager : MonoBehaviour
    {
        protected SteamworksFoundationManager _steamworksFoundation;
        protected bool _steamPaused;

        protected virtual void OnEnable()
        {
            // The required component is fetched on each enable, and its listener is removed again
            // in OnDisable.
            _steamworksFoundation = GetComponent<SteamworksFoundationManager>(); 

            if (_steamworksFoundation)
            {
                _steamworksFoundation.onOverlayActivated.AddListener(OnSteamOverlayActivated);
            }

            // Re-enabling clears the flag, so a pause still active from before is not undone by a
            // later overlay close.
            _steamPaused = false;
        }

        protected virtual void OnDisable()
        {
            if (_steamworksFoundation)
            {
                _steamworksFoundation.onOverlayActivated.RemoveListener(OnSteamOverlayActivated);
            }
        }

        protected virtual void OnSteamOverlayActivated(bool activated)
        {
            if(activated)
            {
                if (!MMPersistentSingleton<GameManager>.Instance.Paused)
                {
                    MMPersistentSingleton<GameManager>.Instance.Pause(PauseMethods.NoPauseMenu);
                    _steamPaused = true;
                }
            }
            else
            {
                if (_steamPaused)
                {
                    MMPersistentSingleton<GameManager>.Instance.UnPause(PauseMethods.NoPauseMenu);
                    _steamPaused = false;
                }
            }
        }
    }
}
