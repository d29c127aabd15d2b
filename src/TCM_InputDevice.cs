namespace SyviNo
{
	/// <summary>
	/// The device an input came from
	/// </summary>
	public enum TCM_InputDevice
	{
		/// <summary>
		/// Keyboard is this enum's default value, 0.
		/// </summary>
		Keyboard,
		Controller
	}
}
