/*
 * Binds four UI sliders to four FMOD VCA volumes: master, sound effects, music and voice. VCA
 * handles are fetched by path on wake. On enable the sliders are set from the volumes stored in
 * the progress manager, and each frame the slider values are written to the VCAs. On disable the
 * current VCA volumes are read back, stored and saved.
 */
using UnityEngine;
using UnityEngine.UI;
using MoreMountains.Tools;
using FMOD.Studio;
using FMODUnity;

namespace SyviNo
{
	public class TCM_AudioMenu : MonoBehaviour
    {        
        /// <summary>
        /// These paths are looked up through RuntimeManager only in Initialization, so editing them
        /// takes effect on the next Awake.
        /// </summary>
        public string MasterVcaName = "vca:/Main";
        public string SfxVcaName = "vca:/SFX";
        public string BgmVcaName = "vca:/Music";
        public string VoVcaName = "vca:/VO";
        
        public Slider MasterVolumeSlider;
        public Slider SfxSlider;
        public Slider BgmSlider;
        public Slider VoSlider;
        
        protected VCA _masterVca;
        protected VCA _sfxVca;
        protected VCA _bgmVca;
        protected VCA _VoVca;
        
        /// <summary>
		/// On awake, grabs the VCA references
		/// </summary>
		protected virtual void Awake()
        {
            Initialization();			
		}

        protected virtual void Start()
        {
            
        }

        /// <summary>
        /// On update, we apply the sliders' values to the volumes
        /// </summary>
        protected virtual void Update()
        {
            // Runs every frame, so moving a slider changes the volume immediately; an unassigned
            // slider leaves its VCA untouched.
            if (MasterVolumeSlider)
            {
                SetMasterVolume(MasterVolumeSlider.value);
            }
            
            if (SfxSlider)
            {
                SetSfxVolume(SfxSlider.value);
            }
			
            if (BgmSlider)
            {
                SetBgmVolume(BgmSlider.value);
            }
            
            if (VoSlider)
            {
                SetVoVolume(VoSlider.value);
            }
        }
        protected virtual void OnEnable()
        {
	        // Setting the slider values here, before the next Update, makes the saved volumes what
	        // Update pushes to the VCAs, not the sliders' scene defaults.
	        if (MasterVolumeSlider)
	        {
				MasterVolumeSlider.value = MMSingleton<TCM_ProgressManager>.Instance.MasterVolume;
	        }
	        
	        if (SfxSlider)
	        {
				SfxSlider.value = MMSingleton<TCM_ProgressManager>.Instance.SfxVolume;
	        }
	        
	        if (BgmSlider)
	        {
		        BgmSlider.value =MMSingleton<TCM_ProgressManager>.Instance.BgmVolume;
	        }
	        
	        if (VoSlider)
	        {
		        VoSlider.value =MMSingleton<TCM_ProgressManager>.Instance.VoVolume;
	        }
        }

        /// <summary>
        /// On disable, we save our audio settings
        /// </summary>
        protected virtual void OnDisable()
        {
            // Reads all four VCAs whether or not their sliders exist, so a channel without a
            // slider is saved at whatever volume its VCA holds.
            MMSingleton<TCM_ProgressManager>.Instance.UpdateAudioSettings(GetMasterVolume(), GetSfxVolume(), GetBgmVolume(), GetVoVolume());
            MMSingleton<TCM_ProgressManager>.Instance.SaveGameSettings();
        }
        
		/// <summary>
		/// Grabs the VCA references
		/// </summary>
		protected virtual void Initialization()
        {
	        _masterVca = RuntimeManager.GetVCA(MasterVcaName);
	        _sfxVca = RuntimeManager.GetVCA(SfxVcaName);
	        _bgmVca = RuntimeManager.GetVCA(BgmVcaName);
	        _VoVca = RuntimeManager.GetVCA(VoVcaName);
        }
		
		protected virtual void SetMasterVolume(float volume)
		{
			_masterVca.setVolume(volume);
		}

		protected virtual float GetMasterVolume()
		{
			// getVolume reports through an out parameter, and that value is what OnDisable stores.
			_masterVca.getVolume(out float value);
			return value;
		}
        
		protected virtual void SetSfxVolume(float volume)
		{
			_sfxVca.setVolume(volume);
		}

		protected virtual float GetSfxVolume()
		{
			_sfxVca.getVolume(out float value);
			return value;
		}
        
		protected virtual void SetBgmVolume(float volume)
		{
			_bgmVca.setVolume(volume);
		}
		
		protected virtual float GetBgmVolume()
		{
			_bgmVca.getVolume(out float value);
			return value;
		}
        
		protected virtual void SetVoVolume(float volume)
		{
			_VoVca.setVolume(volume);
		}
		
		protected virtual float GetVoVolume()
		{
			_VoVca.getVolume(out float value);
			return value;
		}
    }
}
