using UnityEngine;

using MoreMountains.Tools;

namespace SyviNo
{
    [System.Serializable]
    public class DRAROVO_IMButton : MMInput.IMButton
    {
        public DRAROVO_InputData Input;
        
        public DRAROVO_IMButton(string playerID, string buttonID, DRAROVO_InputData inputData, ButtonDownMethodDelegate btnDown = null, ButtonPressedMethodDelegate btnPressed = null, ButtonUpMethodDelegate btnUp = null)
            : base(playerID, buttonID, btnDown, btnPressed, btnUp)
        {
            Input = inputData;
        }
    }
}
