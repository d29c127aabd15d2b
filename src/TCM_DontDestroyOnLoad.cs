namespace SyviNo {
using UnityEngine;

/// <summary>
/// DontDestroyOnLoad
/// 
/// Prevents the component Game Object from being destroyed 
/// when loading a scene. Place in a Game Object in the editor.
/// </summary>
public class TCM_DontDestroyOnLoad : MonoBehaviour
{
	/// <summary>
	/// Awake
	/// 
	/// Configures the Game Object to not be destoryed on scene load.
	/// </summary>
	protected virtual void Awake() 
	{
		// Unity applies this to the component's whole Game Object, which must be a root object.
		DontDestroyOnLoad(this);
	}
    
}
}
