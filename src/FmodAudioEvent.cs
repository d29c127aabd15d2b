/*
 * Static relay for FMOD sound requests: code subscribes a handler with Register and removes it
 * with Unregister, and Trigger calls every subscribed handler with the event path, position and
 * delay, doing nothing when none are subscribed.
 */
using UnityEngine;
using MoreMountains.Tools;

namespace SyviNo
{
	/// <summary>
	/// Fmod AudioEvent FmodAudioEvent
	/// </summary>
	public struct FmodAudioEvent
	{
		public delegate void Delegate(string audioEvent, Vector3 location, float delay = 0f);
		static event Delegate OnEvent;

        public static void Register(Delegate callback)
		{
			OnEvent += callback;
		}
		public static void Unregister(Delegate callback)
		{
			OnEvent -= callback;
		}
        public static void Trigger(string audioEvent, Vector3 location, float delay = 0f)
		{
			OnEvent?.Invoke(audioEvent, location, delay);
		}
	}
}
