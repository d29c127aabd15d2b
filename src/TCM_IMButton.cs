/*
 * Pairs an MMInput button with the TCM_InputData it is bound to, passing the player, button ID and
 * three state callbacks to the base constructor.
 */
using UnityEngine;

using MoreMountains.Tools;

namespace SyviNo
{
    [System.Serializable]
    public class TCM_IMButton : MMInput.IMButton
    {
        public TCM_InputData Input;
        
        public TCM_IMButton(string playerID, string buttonID, TCM_InputData inputData, ButtonDownMethodDelegate btnDown = null, ButtonPressedMethodDelegate btnPressed = null, ButtonUpMethodDelegate btnUp = null)
            : base(playerID, buttonID, btnDown, btnPressed, btnUp)
        {
            Input = inputData;
        }
    }
}
