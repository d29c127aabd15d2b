// Stand-in for Heathen's Steamworks kit (SteamworksFoundationManager): not the real library. The
// host raises onOverlayActivated as the Steam overlay opens (true) and closes (false).
using UnityEngine;
using UnityEngine.Events;

namespace HeathenEngineering.SteamApi.Foundation
{
    public class SteamworksFoundationManager : MonoBehaviour
    {
        public UnityEvent<bool> onOverlayActivated = new UnityEvent<bool>();
    }
}
