using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine.UI;
using MoreMountains.Feedbacks;
using MoreMountains.CorgiEngine;

namespace SyviNo
{
	/// <summary>
	/// This class handles the representation of the lives in your game, using hearts.
	/// You need to specify, when creating your HeartsGUI object the starting life, lives count, heart on sprite, heart off sprite and heart size in pixels.
	/// This class will do the rest for you, namely generating the list of hearts and updating them when the character gets damaged or healed. It's the same for lives.
	/// You'll need a canvas to display them, initialized with the same overall size.
	/// You can also control how the heart images should be aligned (left or right for now), how far one from each other and the maximum amount of hearts per line.
	/// This prefab already has that set up so you should be good to go.
	/// </summary>
	public class TCM_HeartsGUI : HeartsGUI
	{
		/// <summary>
		/// Chooses the clock for bumps and for the pauses between lost hearts.
		/// </summary>
		public enum TimeScales
		{
			UnscaledTime,   /// use unscaled time
			Time            /// use scaled time
		}

		[Header("General Settings")]
		public string PlayerID;

		/// <summary>
		/// Health units per heart. At 2, health 5 is 2.5 hearts, and hearts 0, 1 and 2 show full
		/// because 2 &lt; 2.5.
		/// </summary>
		public float UnitsPerHeart = 1f;

		[MMFInspectorButton("DrawHearts")] 
		public bool DrawHeartsButton;

		[Header("Color")]
		public Color ActiveColor = Color.white;
		public Color InactiveColor = Color.black;
		public Color PreUpgradedColor = Color.clear;

		[Header("Bump")]
		public TimeScales TimeScale;
		public bool BumpScaleOnChange = true;
		[MMCondition("BumpScaleOnChange", true)]
		public bool BumpOnIncrease;
		[MMCondition("BumpScaleOnChange", true)]
		public float BumpDuration = 0.2f;
		[MMCondition("BumpScaleOnChange", true)]
		public bool ChangeColorWhenBumping = true;
		[MMCondition("ChangeColorWhenBumping", true)]
		public Color BumpColor = Color.white;	
		[MMCondition("BumpScaleOnChange", true)]
		public AnimationCurve BumpAnimationCurve = new AnimationCurve(new Keyframe(0f,1f), new Keyframe(0.3f,1.05f), new Keyframe(1f,1f)); 
		[MMCondition("BumpScaleOnChange", true)]
		public AnimationCurve BumpColorAnimationCurve = new AnimationCurve(new Keyframe(0f,0f), new Keyframe(0.3f,1f), new Keyframe(1f,0f)); 
		protected bool WarningBumpInProgress = false;
		protected Color _initialColor;
		protected Vector3 _initialScale;

		protected float _health;

		protected Coroutine _updateHeartsCoroutine;

		protected virtual void Awake()
		{
			// Initialization runs in Awake. Start and Update are overridden to do nothing.
			Initialization ();
		}

		/// <summary>
		/// At start, we do nothing.
		/// </summary>
		protected override void Start()
		{

		}

		protected override void Update()
		{

		}

		/// <summary>
		/// Instantiates as many heart images as requested
		/// </summary>
		protected override void DrawHearts()
		{	
			// Destroy is deferred to the end of the frame. Old children linger this frame, but the
			// list is rebuilt fresh.
			Hearts = new List<Image>();

			foreach (Transform t in transform) 
				Destroy (t.gameObject);

			for (int i = 0; i < HeartProvision; i++)
			{
				GameObject newHeart = new GameObject();
				newHeart.transform.SetParent(this.transform);			
				newHeart.name = "Heart"+i;

				Image newHeartImage = newHeart.AddComponent<Image>();
				newHeartImage.sprite = HeartFull;
				newHeartImage.preserveAspect = true;

				RectTransform rectTransform = newHeart.MMGetComponentNoAlloc<RectTransform>();
				if (rectTransform != null)
				{
					rectTransform.localScale=Vector3.one;
					rectTransform.sizeDelta = HeartSize;
					rectTransform.anchoredPosition3D = new Vector3(rectTransform.anchoredPosition3D.x, rectTransform.anchoredPosition3D.y, 0);
				}
				
				Hearts.Add(newHeartImage);
			}
		}

		/// <summary>
		/// Shows a count (the coupons) on all the hearts of this display
		/// </summary>
		public virtual void UpdateHearts(float count)
		{
			// Measured against HeartProvision * UnitsPerHeart, so every slot counts as unlocked.
			// Passes this display's own PlayerID, so the filter below always lets it through.
			UpdateHearts(count, 0f, HeartProvision * UnitsPerHeart, PlayerID);
		}

		/// <summary>
		/// Sets the new health value to be displayed
		/// </summary>
		/// <param name="currentHealth"></param>
		/// <param name="minHealth"></param>
		/// <param name="maxHealth"></param>
		/// <param name="playerID"></param>
		public virtual void UpdateHearts(float currentHealth, float minHealth, float maxHealth, string playerID)
		{			
			if (PlayerID != playerID)
			{
				return;
			}

			// Cancels running bumps, including a warning bump, so its flag is cleared and every
			// heart is reset to white and unit scale.
			StopAllCoroutines();
			WarningBumpInProgress = false;

			for (int i = HeartProvision - 1; i >= 0; i--)
			{
				Image heartImage = Hearts[i];
				RectTransform rectTransform = heartImage.GetComponent<RectTransform>();
				heartImage.color = Color.white;
				rectTransform.localScale = Vector3.one;
			} 

			// A coroutine cannot start on an inactive object; hearts then keep the reset look
			// until the next update.
			if (gameObject.activeInHierarchy && this.enabled)
			{
				object[] p = new object[3] {currentHealth, minHealth, maxHealth};
				_updateHeartsCoroutine = StartCoroutine(UpdateHeartsCoroutine(p));
			}
		}

		/// <summary>
		/// updates the heart that have changed due to a damage or a heal
		/// </summary>
		/// <param name="Params">current, min and max health</param>
		/// <returns></returns>
		protected virtual IEnumerator UpdateHeartsCoroutine(object[] Params)
		{
			// Converted to hearts, like the maximum below.
			float currentHealth = (float)Params[0] / UnitsPerHeart;

			float minHealth = (float)Params[1];

			float maxHealth = (float)Params[2] / UnitsPerHeart;

			// The previous value, in hearts, tells which hearts just changed.
			float previousHealth = _health;
			_health = currentHealth;

			float waitDuration = BumpDuration / 2;

			// Runs from the last heart down, so losses play from the end toward the first, half a
			// BumpDuration apart. Losing 3 hearts with 0.2 takes about 0.3 s.
			for (int i = HeartProvision - 1; i >= 0; i--)
			{
				if (i < maxHealth)
				{
					if (i < currentHealth)
					{
						Hearts[i].sprite = HeartFull;
						Hearts[i].color = ActiveColor;

						// if this is the first turned on or off heart, we make it bump
						if ((i >= previousHealth) && BumpScaleOnChange && BumpOnIncrease)
						{
							StartCoroutine(BumpCoroutine(Hearts[i]));
						}
					}
					else if (i > currentHealth - 1)
					{
						Hearts[i].sprite = HeartEmpty;
						Hearts[i].color = InactiveColor;

						// if this is the first turned on or off heart, we make it bump
						if ((i < previousHealth) && BumpScaleOnChange)
						{
							StartCoroutine(BumpCoroutine(Hearts[i]));

							// * * * * * * 
							// Choose Time Scale For Updating Hearts 
							// * * * * * * 
							if( TimeScale == TimeScales.Time )
								yield return new WaitForSeconds( waitDuration );
							else
								yield return new WaitForSecondsRealtime( waitDuration );
						}	
					}
				}	

				// we display the pre-upgraded hearts too, for a cleaner look

				if (i >= maxHealth)
				{
					Hearts[i].color = PreUpgradedColor;
				}
			}
		}

		/// <summary>
		/// An animation for the heart image given in parameters
		/// </summary>
		/// <param name="heartImage"></param>
		/// <returns></returns>
		protected virtual IEnumerator BumpCoroutine(Image heartImage)
		{
			if (heartImage == null) { yield break; }

			RectTransform rectTransform = heartImage.GetComponent<RectTransform>();
			if (rectTransform == null) { yield break; }

			float journey = 0f;

			_initialColor = heartImage.color;
			_initialScale = Vector3.one;
			while (journey <= BumpDuration)
			{
				float currentDeltaTime = (TimeScale == TimeScales.Time) ? Time.deltaTime : Time.unscaledDeltaTime;
				journey += currentDeltaTime;
				// Normalized progress: 0.1 s into a 0.2 s bump samples the curves at 0.5.
				float percent = Mathf.Clamp01(journey / BumpDuration);

				float newSize = BumpAnimationCurve.Evaluate(percent);
				float newColor = BumpColorAnimationCurve.Evaluate(percent);

				rectTransform.localScale = newSize * _initialScale;

				if (ChangeColorWhenBumping && (heartImage != null))
				{
					heartImage.color = Color.Lerp(_initialColor, BumpColor, newColor);
				}

				yield return null;
			}		
			heartImage.color = _initialColor;		
			rectTransform.localScale = _initialScale;
			
			yield return null;
		}

		/// <summary>
		/// Alert The Player That They Do Not Have Enough Of An Upgrade To Pass Or Use Something
		/// </summary>
		/// <param name="WarningAmount">Hearts Required For Objective</param>
		/// <param name="CurrentValue">Current Number Of Hearts</param>
		public virtual void NotEnoughWarning( float WarningAmount, float CurrentValue, string playerID )
		{			
			if (PlayerID != playerID)
			{
				return;
			}

			// Ignored while a warning runs. The flag clears 0.5 s of real time after the last
			// heart starts.
			if( ! WarningBumpInProgress )
				StartCoroutine( WarningBumpCoroutine( WarningAmount, CurrentValue ) );
		}

		private IEnumerator WarningBumpCoroutine( float warningAmount, float currentValue  )
		{ 
			// Trigger That A Bump Is Currently In Progress, And Do Not Activate Hearts Again Until This Is Set To False
			WarningBumpInProgress = true; 

			// Every heart below warningAmount bumps, one per frame. With 3, hearts 0, 1 and 2 bump
			// over three frames, so Hearts must hold that many.
			for (int i = 0; i < warningAmount; i++)
			{
				if (i < currentValue)
				{
					StartCoroutine( WarningHeartBumpCoroutine( Hearts[i] ) );
				}
				else if (i > currentValue - 1)
				{
					StartCoroutine( WarningHeartBumpCoroutine( Hearts[i] ) );
				}


				yield return null;
			}			

			yield return new WaitForSecondsRealtime( 0.5f );
			WarningBumpInProgress = false;

			yield return null;
		}

		/// <summary>
		/// An animation for the heart image given in parameters
		/// </summary>
		/// <param name="heartImage"></param>
		/// <returns></returns>
		protected virtual IEnumerator WarningHeartBumpCoroutine(Image heartImage)
		{ 
			if (heartImage == null) { yield break; }

			RectTransform rectTransform = heartImage.GetComponent<RectTransform>();
			if (rectTransform == null) { yield break; }

			float journey = 0f;

			_initialScale = Vector3.one;
			while (journey <= BumpDuration)
			{
				float currentDeltaTime = (TimeScale == TimeScales.Time) ? Time.deltaTime : Time.unscaledDeltaTime;
				journey += currentDeltaTime;
				float percent = Mathf.Clamp01(journey / BumpDuration);

				float newSize = BumpAnimationCurve.Evaluate(percent);
				float newColor = BumpColorAnimationCurve.Evaluate(percent);

				rectTransform.localScale = newSize * _initialScale;

				yield return null;
			}		
			rectTransform.localScale = _initialScale;
			
			yield return null;
		}
	}
}
