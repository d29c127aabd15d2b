/*
 * Maps input to display text and sprites. KeycodeToSymbol gives short text for digits, arrows,
 * modifier keys and first-joystick buttons 0 to 11, and falls back to the enum name. The sprite
 * lookups scan the keyboard or controller array for a matching KeyCode. Trigger axes and input IDs
 * map to sprites and text, and lookups with no match return null.
 */
using UnityEngine;

namespace SyviNo
{
	[CreateAssetMenu(menuName = "SyviNo/Input Icons", fileName = "Input Icons", order = 1)]
	public class TCM_InputIcons : ScriptableObject
	{
		public Sprite ButtonBackground;

		public TCM_InputIconInfo[] KeyboardButtonSprites;
		public TCM_InputIconInfo[] ControllerButtonSprites;

		public Sprite LeftTriggerSprite;
		public Sprite RightTriggerSprite;


		/// <summary>
		/// Examples: Alpha3 gives "3", LeftControl gives "L. Ctrl", Joystick1Button4 gives "LB",
		/// Space gives "Space" through ToString. Only Joystick1 codes are mapped, so
		/// Joystick2Button0 falls to the default and returns its enum name.
		/// </summary>
		public virtual string KeycodeToSymbol(KeyCode keyCode)
		{
			string symbol = "";

			switch (keyCode)
			{
				//Numbers
				case KeyCode.Alpha0:
					symbol = "0";
					break;
				case KeyCode.Alpha1:
					symbol = "1";
					break;
				case KeyCode.Alpha2:
					symbol = "2";
					break;
				case KeyCode.Alpha3:
					symbol = "3";
					break;
				case KeyCode.Alpha4:
					symbol = "4";
					break;
				case KeyCode.Alpha5:
					symbol = "5";
					break;
				case KeyCode.Alpha6:
					symbol = "6";
					break;
				case KeyCode.Alpha7:
					symbol = "7";
					break;
				case KeyCode.Alpha8:
					symbol = "8";
					break;
				case KeyCode.Alpha9:
					symbol = "9";
					break;

				//Arrows
				case KeyCode.UpArrow:
					symbol = "▲";
					break;
				case KeyCode.DownArrow:
					symbol = "▼";
					break;
				case KeyCode.LeftArrow:
					symbol = "◀";
					break;
				case KeyCode.RightArrow:
					symbol = "▶";
					break;

				//Modifier Keys
				case KeyCode.LeftShift:
					symbol = "L. Shift";
					break;
				case KeyCode.RightShift:
					symbol = "R. Shift";
					break;
				case KeyCode.LeftControl:
					symbol = "L. Ctrl";
					break;
				case KeyCode.RightControl:
					symbol = "R. Ctrl";
					break;
				case KeyCode.LeftAlt:
					symbol = "L. Alt";
					break;
				case KeyCode.RightAlt:
					symbol = "R. Alt";
					break;

				//Xbox Controller Buttons
				case KeyCode.Joystick1Button0:
					symbol = "A";
					break;
				case KeyCode.Joystick1Button1:
					symbol = "B";
					break;
				case KeyCode.Joystick1Button2:
					symbol = "X";
					break;
				case KeyCode.Joystick1Button3:
					symbol = "Y";
					break;
				case KeyCode.Joystick1Button4:
					symbol = "LB";
					break;
				case KeyCode.Joystick1Button5:
					symbol = "RB";
					break;
				case KeyCode.Joystick1Button6:
					symbol = "Select";
					break;
				case KeyCode.Joystick1Button7:
					symbol = "Start";
					break;
				case KeyCode.Joystick1Button8:
					symbol = "Joy 1";
					break;
				case KeyCode.Joystick1Button9:
					symbol = "Joy 2";
					break;
				case KeyCode.Joystick1Button10:
					symbol = "LT";
					break;
				case KeyCode.Joystick1Button11:
					symbol = "RT";
					break;
				default:
					symbol = keyCode.ToString();
					break;
			}


			return symbol;
		}

		public virtual Sprite KeycodeToKeyboardSprite(KeyCode keyCode)
		{
			// Linear scan where the first matching entry wins, so a duplicate KeyCode later in the
			// array is never returned.
			foreach (TCM_InputIconInfo info in KeyboardButtonSprites)
			{
				if (keyCode == info.KeyCode)
					return info.Sprite;
			}

			return null;
		}
		public virtual Sprite KeycodeToControllerSprite(KeyCode keyCode)
		{
			foreach (TCM_InputIconInfo info in ControllerButtonSprites)
			{
				if (keyCode == info.KeyCode)
					return info.Sprite;
			}

			return null;
		}
		
		/// <summary>
		/// Exact, case-sensitive match; any other name, such as "left trigger", returns null.
		/// </summary>
		public virtual Sprite AxisNameToSprite(string axisName)
		{
			switch (axisName)
			{
				case "Left Trigger":
					return LeftTriggerSprite;
				case "Right Trigger": 
					return RightTriggerSprite;
				default:
					return null;
			}
		}

		/// <summary>
		/// Only Switch_Weapon gets custom text; every other ID returns its enum name unchanged.
		/// </summary>
		public virtual string InputToText(TCM_InputDatabase.InputID inputID)
		{
			switch (inputID)
			{
				case TCM_InputDatabase.InputID.Switch_Weapon:
					return "Switch Weapon";
				default:
					return inputID.ToString();
			}
		}
	}
}
