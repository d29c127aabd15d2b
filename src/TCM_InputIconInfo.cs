using UnityEngine;

namespace SyviNo
{
	/// <summary>
	/// The sprite that stands for one key in the input icons
	/// </summary>
	[System.Serializable]
	public class TCM_InputIconInfo
	{
		/// <summary>
		/// Lookups in TCM_InputIcons return the first entry matching this KeyCode.
		/// </summary>
		public KeyCode KeyCode;
		public Sprite Sprite;
	}
}
