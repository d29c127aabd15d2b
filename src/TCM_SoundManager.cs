/*
 * Extends the engine's SoundManager with FMOD. On Awake it looks up four VCAs by path. While
 * enabled, it listens to FmodAudioEvent and plays each requested event as a one-shot at the given
 * position after the given delay. Losing application focus mutes the master VCA, and regaining
 * focus restores the master volume stored in TCM_ProgressManager.
 */
using UnityEngine;
using System.Collections;
using MoreMountains.CorgiEngine;

namespace SyviNo
{
    /// <summary>
    /// Custom Sound Manager
    /// </summary>
    public class TCM_SoundManager : SoundManager
    {
        #region FMOD

        /// <summary>
        /// These paths must match VCAs defined in the FMOD Studio project.
        /// </summary>
        [Header("FMOD")]
        public string MasterVcaName = "vca:/Main";
        public string SfxVcaName = "vca:/SFX";
        public string BgmVcaName = "vca:/Music";
        public string VoVcaName = "vca:/VO";

        protected FMOD.Studio.VCA _masterVca;
        protected FMOD.Studio.VCA _sfxVca;
        protected FMOD.Studio.VCA _bgmVca;
        protected FMOD.Studio.VCA _VoVca;

        #endregion FMOD

        /// <summary>
        /// base.Awake is not called; only the VCA lookup runs here.
        /// </summary>
        protected override void Awake()
        {
            Initialization();
        }

        public virtual void Start()
        {
        }

        /// <summary>
        /// On enable, we start listening for events.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            // Paired with Unregister in OnDisable, so a disabled manager receives no sound
            // requests.
            FmodAudioEvent.Register(OnFmodAudioEvent);
        }

        /// <summary>
        /// On disable, we stop listening for events.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            FmodAudioEvent.Unregister(OnFmodAudioEvent);
        }

        protected virtual void OnApplicationFocus(bool hasFocus)
        {
            if(hasFocus)
            {
                // Only the master VCA changes with focus; the other three VCAs are left untouched.
                _masterVca.setVolume(TCM_ProgressManager.Instance.MasterVolume);
            }
            else
            {
                _masterVca.setVolume(0);
            }
        }

        protected virtual void Initialization()
        {
            _masterVca = FMODUnity.RuntimeManager.GetVCA(MasterVcaName);
            _sfxVca = FMODUnity.RuntimeManager.GetVCA(SfxVcaName);
            _bgmVca = FMODUnity.RuntimeManager.GetVCA(BgmVcaName);
            _VoVca = FMODUnity.RuntimeManager.GetVCA(VoVcaName);
        }

        public virtual void OnFmodAudioEvent(string audioEvent, Vector3 location, float delay = 0)
        {
            PlaySound(audioEvent, location, delay);
        }

        public virtual void PlaySound(string audioEvent, Vector3 location, float delay = 0)
        {
            // The arguments are boxed into an object array and unpacked by position in
            // PostAudioEventToFmod, so the order string, Vector3, float must match on both sides.
            StartCoroutine(PostAudioEventToFmod(new object[] { audioEvent, location, delay }));
        }

        public IEnumerator PostAudioEventToFmod(object[] Params)
        {
            string audioEvent = (string)Params[0];
            Vector3 location = (Vector3)Params[1];
            float delay = (float)Params[2];

            // WaitForSeconds uses scaled time, so a positive delay does not elapse while
            // Time.timeScale is 0.
            yield return new WaitForSeconds(delay);
            FMODUnity.RuntimeManager.PlayOneShot(audioEvent, location);
        }
    }
}
