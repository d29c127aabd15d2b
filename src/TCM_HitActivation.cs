using UnityEngine;
using UnityEngine.Events;
using MoreMountains.CorgiEngine;

namespace SyviNo
{
	/// <summary>
	/// Add this class to an object and it'll toggle a lever when it gets activated
	/// </summary>

	public class TCM_HitActivation : ButtonActivated
	{
		public bool OnlyAffectsPlayer = true;
		public Sprite sp_LeverOn;
		public Sprite sp_LeverOff;
		public UnityEvent ue_LeverOn;
		public UnityEvent ue_LeverOff;

		protected Character _player;
		protected bool b_LeverOnOff;
		protected SpriteRenderer sprite;

		/// <summary>
		/// On init, we initialize the base button
		/// </summary>
		public override void Initialization()
		{
			base.Initialization ();
		}

		/// <summary>
		/// On enable we reset the lever to its off state
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			// Clearing the flag makes the call below fire ue_LeverOff and set the flag, so the
			// lever starts off and the next toggle turns it on.
			b_LeverOnOff = false;
			ActivateEvents();
		}

		protected virtual void ActivateEvents()
		{
			// Looked up once, on the first child; without children only the events fire.
			if (sprite == null && transform.childCount > 0)
			{
				sprite = transform.GetChild(0).GetComponent<SpriteRenderer>();
			}

			// The flag means the next toggle turns the lever on; each branch inverts it after
			// firing.
			if (b_LeverOnOff)
			{
				ue_LeverOn.Invoke();
				b_LeverOnOff = false;
				if (sprite != null)
				{
					sprite.sprite = sp_LeverOn;
					sprite.flipX = true;
				}
				return;
			}
			ue_LeverOff.Invoke();
			b_LeverOnOff = true;
			if (sprite != null)
			{
				sprite.sprite = sp_LeverOff;
				sprite.flipX = false;
			}
		}

		/// <summary>
		/// When the button is activated by a character with a collider, we trigger the action and toggle the lever
		/// </summary>
		public override void TriggerButtonAction()
		{
			if (_player.GetComponent<Collider2D>() != null)
			{
				base.TriggerButtonAction();

				ActivateEvents();
			}
		}

		/// <summary>
		/// When the player is on the button zone
		/// </summary>
		/// <param name="collider"></param>
		protected override void OnTriggerEnter2D(Collider2D collider)
		{
			if (collider.GetComponent<Character>() != null)
			{
				_player = collider.GetComponent<Character>();
			}

			// With auto activation for any collider, every entering object toggles the lever
			// directly, skipping the base button.
			if (OnlyAffectsPlayer || !AutoActivation)
			{
				base.OnTriggerEnter2D(collider);
			}
			else
			{
				ActivateEvents();
			}
			
		}
	}
} 
