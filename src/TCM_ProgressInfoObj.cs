/*
 * ScriptableObject asset holding one save slot's PlayerSaveData, which the progress manager's slot
 * refresh sets through UpdateProgressInfo.
 */
using System.Xml.Serialization;
using UnityEngine;
using FMOD.Studio;
using FMODUnity;

using MoreMountains.Tools;
using MoreMountains.CorgiEngine;

using SyviNo;

namespace SyviNo
{
    [CreateAssetMenu(fileName = "Progress Info", menuName = "SyviNo/Progress Info", order = 1)]
    public class TCM_ProgressInfoObj : ScriptableObject
    {
        public TCM_ProgressManager.PlayerSaveData SaveData;

        /// <summary>
        /// Stores the reference passed in; no copy is made.
        /// </summary>
        public virtual void UpdateProgressInfo(TCM_ProgressManager.PlayerSaveData saveData)
        {
            SaveData = saveData;
        }
    }
}
