using UnityEngine;

namespace SyviNo
{
    /// <summary>
    /// Sets the parameters of an FMOD event, such as the music's "CafeZone" while the shop is open
    /// </summary>
    public class TCM_FmodParameter : MonoBehaviour
    {
        public FMODUnity.StudioEventEmitter Emitter;

        public virtual void TCM_SetParameters(string parameterName, float value)
        {
            // Emitter must be assigned before this is called.
            Emitter.SetParameter(parameterName, value);
        }
    }
}
