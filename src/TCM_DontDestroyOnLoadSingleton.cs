namespace SyviNo {
using UnityEngine;
using MoreMountains.Tools;

/// <summary>
/// A persistent singleton that doesn't get destroyed and is kept in memory.
/// </summary>
public class TCM_DontDestroyOnLoadSingleton : MMPersistentSingleton<TCM_DontDestroyOnLoadSingleton>
{
	protected virtual void Awake() 
	{
        // The base Awake runs before this object is marked to survive scene loads.
        base.Awake();
		DontDestroyOnLoad(this);
	}
}
}
