// Stand-in for MoreMountains.Tools.MMInput: not the real MoreMountains library. A button keeps its
// state (Off, ButtonDown, ButtonPressed, ButtonUp) and calls the methods it was given.
using UnityEngine;

namespace MoreMountains.Tools
{
    /// <summary>
    /// Each trigger calls the method given for that phase; only when none was given does the
    /// button's state machine move to that state. Every button starts Off.
    /// </summary>
    public class MMInput
    {
        public enum ButtonStates { Off, ButtonDown, ButtonPressed, ButtonUp }

        public class IMButton
        {
            public delegate void ButtonDownMethodDelegate();
            public delegate void ButtonPressedMethodDelegate();
            public delegate void ButtonUpMethodDelegate();

            public MMStateMachine<ButtonStates> State { get; protected set; }
            public string ButtonID;
            public ButtonDownMethodDelegate ButtonDownMethod;
            public ButtonPressedMethodDelegate ButtonPressedMethod;
            public ButtonUpMethodDelegate ButtonUpMethod;

            public IMButton(string playerID, string buttonID, ButtonDownMethodDelegate btnDown = null, ButtonPressedMethodDelegate btnPressed = null, ButtonUpMethodDelegate btnUp = null)
            {
                ButtonID = buttonID;
                ButtonDownMethod = btnDown;
                ButtonPressedMethod = btnPressed;
                ButtonUpMethod = btnUp;
                State = new MMStateMachine<ButtonStates>(null, false);
                State.ChangeState(ButtonStates.Off);
            }

            public virtual void TriggerButtonDown()
            {
                if (ButtonDownMethod == null) State.ChangeState(ButtonStates.ButtonDown); else ButtonDownMethod();
            }

            public virtual void TriggerButtonPressed()
            {
                if (ButtonPressedMethod == null) State.ChangeState(ButtonStates.ButtonPressed); else ButtonPressedMethod();
            }

            public virtual void TriggerButtonUp()
            {
                if (ButtonUpMethod == null) State.ChangeState(ButtonStates.ButtonUp); else ButtonUpMethod();
            }
        }
    }
}
