/*
 * Shows the prompt icon for one input action. It picks a controller or keyboard sprite from the
 * last used device and fades it in, or fades it out when the action has no binding. Update calls
 * Show again whenever the device or the bound key differs from what is on screen, so a device
 * switch or a remap refreshes the icon.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace SyviNo
{
	public class TCM_GUIButtonGuide : MonoBehaviour
	{
		public TCM_InputDatabase.InputID InputID;
		public TCM_InputIcons InputIcons;
		public Image Image;
		public Text Text;
		public float FadeInDuration = 0.2f;
		public float FadeOutDuration = 0.2f;
		
		protected bool _isShowing = true;
		protected TCM_InputManager _inputManager;
		protected TCM_InputDevice _currentInputDevice;
		protected KeyCode _keyCode;

		protected virtual void OnEnable()
		{
			_inputManager = (TCM_InputManager)MMSingleton<InputManager>.Instance;
			Show();
		}

		protected virtual void Update()
		{
			if (_inputManager != null)
			{
				// _currentInputDevice and _keyCode record what is displayed. Comparing against
				// them avoids restarting the fades every frame.
				if (_currentInputDevice != _inputManager.LastInputDevice)
				{
					Show();
				}
				else
				{
					if (GetKeyCode(_currentInputDevice) != _keyCode)
					{
						Show();
					}
				}
			}
		}

		public virtual void Show()
		{
			_currentInputDevice = _inputManager.LastInputDevice;
			if (_inputManager.LastInputDevice == TCM_InputDevice.Controller)
			{
				_keyCode = GetKeyCode(TCM_InputDevice.Controller);

				// KeyCode.None means the action is unbound on this device, so the guide fades out.
				// _keyCode stays None, so Update does not call Show again until the device or the
				// binding changes.
				if (_keyCode == KeyCode.None)
				{
					Hide();
					return;
				}
				
				var resourceImg = InputIcons.KeycodeToControllerSprite(_keyCode);
				
				Text.text = "";
				Image.sprite = resourceImg;

				this.StartCoroutine(MMFade.FadeImage(Image, FadeInDuration, Color.white));
				_currentInputDevice = TCM_InputDevice.Controller;
			}
			else
			{
				_keyCode = GetKeyCode(TCM_InputDevice.Keyboard);

				if (_keyCode == KeyCode.None)
				{
					Hide();
					return;
				}
				
				var resourceImg = InputIcons.KeycodeToKeyboardSprite(_keyCode);

				// If there is no keyboard sprite, show the text instead
				if (resourceImg != null)
				{
					Text.text = "";
					Image.sprite = resourceImg;
				}
				else
				{
					// With no keyboard sprite, the key's symbol is drawn as text over
					// ButtonBackground.
					Text.text = InputIcons.KeycodeToSymbol(_keyCode);
					Image.sprite = InputIcons.ButtonBackground;
				}

				this.StartCoroutine(MMFade.FadeImage(Image, FadeInDuration, Color.white));
				this.StartCoroutine(MMFade.FadeText(Text, FadeInDuration, Color.white));
				_currentInputDevice = TCM_InputDevice.Keyboard;
			}
				
			_isShowing = true;
		}

		protected virtual void Hide()
		{
			this.StartCoroutine(MMFade.FadeText(Text, FadeOutDuration, Color.clear));
			this.StartCoroutine(MMFade.FadeImage(Image, FadeOutDuration, new Color(1, 1, 1, 0)));
			_isShowing = false;
		}

		protected virtual KeyCode GetKeyCode(TCM_InputDevice inputDevice)
		{
			// Any device other than Keyboard reads the controller binding.
			var inputData = _inputManager.InputDatabase.GetInputData(InputID);

			if (inputDevice == TCM_InputDevice.Keyboard)
			{
				return inputData.KeyboardID;
			}

			return inputData.ControllerID;
		}
	}
}
