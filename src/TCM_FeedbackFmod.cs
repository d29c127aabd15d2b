using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;

namespace SyviNo
{
	/// <summary>
	/// Add this class to a feedback to be able to play a specific FMOD event
	/// </summary>
	[ExecuteInEditMode]
	[AddComponentMenu("")]
	[FeedbackPath("FMOD")]
	public class TCM_FeedbackFmod : MMFeedback
	{
		/// The event to play
		[Header("FMOD Event")]
		public string Event = "";
		/// the delay before the sound can be played again
		public float Delay;
		/// whether or not the audio should play at the feedback's position
		public bool spawnAtFeedbackPosition = true;
		/// a test button
		[Header("Test")]
		[MMFInspectorButton("TestPlay")]
		public bool TestPlayButton;
		[MMFInspectorButton("TestStop")]
		public bool TestStopButton;

		/// <summary>
		/// On Play we trigger our event
		/// </summary>
		protected override void CustomPlayFeedback(Vector3 position, Vector3 scaling, float attenuation = 1.0f)
		{
			if (Active)
			{
				// When spawnAtFeedbackPosition is set, the position passed in by the feedback
				// system is ignored and this object's own transform position is used.
				if (spawnAtFeedbackPosition)
				{
					PlaySound(Event, this.transform.position, Delay);
				}
				else
				{
					PlaySound(Event, position, Delay);	
				}
			}
		}

		/// <summary>
		/// triggers the FMOD audio event
		/// </summary>
		protected virtual void PlaySound(string audioEvent, Vector3 location, float delay = 0f)
		{
			FmodAudioEvent.Trigger(audioEvent, location, delay);
		}

		/// <summary>
		/// Bound to TestPlayButton in the inspector; plays at this transform's position whether or
		/// not the feedback is Active or spawnAtFeedbackPosition is set.
		/// </summary>
		protected void TestPlay()
		{
			PlaySound(Event, this.transform.position, Delay);
		}

	}
}
