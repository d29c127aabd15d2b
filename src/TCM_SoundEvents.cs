using System.Collections.Generic;
using UnityEngine;

namespace SyviNo
{
    /// <summary>
    /// Holds a character's FMOD emitters, so that its scripts and animations can play them by index
    /// </summary>
    public class TCM_SoundEvents : MonoBehaviour
    {
        [Header("Sound Emitters")]
        public List<FMODUnity.StudioEventEmitter> SoundEmitters;

        /// <summary>
        /// Plays the emitter at this index
        /// </summary>
        public virtual void FmodSoundEmitter(int index)
        {
            // The index must lie in 0..Count-1 of SoundEmitters; any other value makes the list
            // throw ArgumentOutOfRangeException.
            SoundEmitters[index].Play();
        }

        /// <summary>
        /// Sets a parameter on the emitter at this index
        /// </summary>
        public virtual void TCM_SetParameters(int index, string parameterName, float value)
        {
            // Same index range as FmodSoundEmitter.
            SoundEmitters[index].SetParameter(parameterName, value);
        }
    }
}
