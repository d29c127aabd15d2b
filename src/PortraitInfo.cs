/*
 * Holds a portrait sprite and the side it faces on screen, comparing portraits by sprite alone.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SyviNo
{
    [System.Serializable]
    public class PortraitInfo
    {
        public enum Orientation {Left, Right}
        public Sprite Image;
        public Orientation orientation;

        public override bool Equals(object otherObject)
        {
            if (otherObject is PortraitInfo otherInfo)
            {
                // Two infos are equal only when both reference the same sprite and it is non-null;
                // orientation is ignored, so a left and right portrait with one sprite compare
                // equal.
                return (Image != null && Image == otherInfo.Image);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return Image.GetHashCode();
        }
    }
}
