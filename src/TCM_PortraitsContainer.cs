/*
 * Holds a list of portraits as a ScriptableObject asset created from the SyviNo menu, and looks
 * entries up by the name of each entry's Image object.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using FMOD.Studio;
using FMODUnity;

using MoreMountains.Tools;
using MoreMountains.CorgiEngine;

namespace SyviNo
{
    [CreateAssetMenu(fileName = "Portraits Container", menuName = "SyviNo/Dialogue Portrait", order = 1)]
    public class TCM_PortraitsContainer : ScriptableObject
    {        
        [SerializeField] protected List<PortraitInfo> Portraits = new List<PortraitInfo>();

        /// <summary>
        /// Returns the stored list itself, so callers can change the asset's contents through it.
        /// </summary>
        public virtual List<PortraitInfo> GetPortraits()
        {
            return Portraits;
        }

        /// <summary>
        /// Returns the first entry whose Image name equals portraitName and skips entries with no
        /// Image; when none matches, portraitInfo is null and the result is false.
        /// </summary>
        public virtual bool FindPortrait(string portraitName, out PortraitInfo portraitInfo)
        {
            bool b_found = false;

            portraitInfo = null;
            foreach (PortraitInfo portrait in Portraits)
            {
                if (portrait.Image != null && portrait.Image.name == portraitName)
                {
                    portraitInfo = portrait;
                    b_found = true;
                    break;
                }
            }

            return b_found;
        }
    }
}
