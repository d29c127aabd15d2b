/*
 * Drives a UI menu from the movement axes and two action buttons. Stick input moves the selection
 * among Selectables to the nearest entry in the pushed direction. The melee button presses the
 * selected entry, and the dash button presses ReturnButton. Moves are rate-limited in real time,
 * so they still work while game time is scaled to zero. The FMOD SFX bus is paused while the menu
 * is enabled and resumed on disable. A _selectionIndex of -1 means nothing is selected.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SyviNo
{
	public class TCM_GUIMenu : MonoBehaviour
	{
		public enum Direction
		{
			Horizontal,
			Vertical,
			Both
		}
		
		protected struct Selection
		{
			public GameObject GO;
			public int ID;
			public float Distance;
			public float Angle;
		}

		public GameObject[] Selectables;
		public Button ReturnButton;
		/// <summary>
		/// An axis value whose magnitude is below this counts as no input.
		/// </summary>
		public float InputTolerance = 0.2f;
		/// <summary>
		/// Minimum number of real seconds between two selection moves while a direction is held.
		/// </summary>
		public float InputDuration = 0.1f;
		/// <summary>
		/// An entry whose direction from the current entry is more than this many degrees from the
		/// input is not a candidate.
		/// </summary>
		public float MaxAngleConsideration = 45f;
		public Direction InputDirection = Direction.Both;

		protected int _selectionIndex;
		protected bool _selectionActive;
		protected bool _pauseSelection;
		protected float _inputTimer;
		protected Vector2 _input = Vector2.zero;
		private FMOD.Studio.Bus sfxBus;
		protected TCM_InputManager _inputManager;

		protected void Start()
		{
			_selectionIndex = -1;
			_pauseSelection = false;
			_inputTimer = 0;
			sfxBus = FMODUnity.RuntimeManager.GetBus("bus:/SFX");
			_inputManager = (TCM_InputManager)MMSingleton<InputManager>.Instance;
		}

		protected void Update()
		{
			if (_pauseSelection)
			{
				// Holding the timer at the current time while paused means no move can happen
				// until InputDuration after the pause lifts.
				_inputTimer = Time.realtimeSinceStartup;
				return;
			}
			
			if (Selectables.Length > 0)
			{
				_selectionActive = false;
				_input.x = Input.GetAxisRaw("Horizontal");
				_input.y = Input.GetAxisRaw("Vertical");

				// Uses realtimeSinceStartup, so Time.timeScale has no effect. With InputDuration
				// 0.1, a held stick moves about once every 0.1 s. Releasing the stick inside that
				// window zeroes the timer, so the next push moves at once.
				if (Time.realtimeSinceStartup - _inputTimer > InputDuration)
				{
					if (System.Math.Abs(_input.x) > InputTolerance || System.Math.Abs(_input.y) > InputTolerance)
					{
						_inputTimer = Time.realtimeSinceStartup;

						int nextIndex = GetNextSelection(_selectionIndex, _input);
						
						if (nextIndex != -1 && nextIndex != _selectionIndex)
						{
							_selectionIndex = Mathf.Clamp(nextIndex, 0, Selectables.Length - 1);
							_selectionActive = true;
							Select(_selectionIndex);
						}
					}
				}
				else if (System.Math.Abs(_input.x) < InputTolerance && System.Math.Abs(_input.y) < InputTolerance)
				{
					_inputTimer = 0;
				}
			}

			if (_inputManager)
			{
				// Dash is checked first: if both buttons go down in the same frame, only
				// ReturnButton is pressed.
				if (_inputManager.DashButton.State.CurrentState == MoreMountains.Tools.MMInput.ButtonStates.ButtonDown)
				{
					if (ReturnButton)
						PressButton(ReturnButton.gameObject);
				}
				else if (_inputManager.MeleeButton.State.CurrentState == MoreMountains.Tools.MMInput.ButtonStates.ButtonDown)
				{
					if (_selectionIndex >= 0 && _selectionIndex < Selectables.Length)
					{
						var buttonInteractable = Selectables[_selectionIndex];
						PressButton(buttonInteractable);
					}
				}
			}
		}

		protected virtual void PressButton(GameObject interactable)
		{
			if (!interactable) return;
			
			// Simulates a click on a Button and a submit on an EventTrigger. An object that has
			// both receives both.
			PointerEventData pData = new PointerEventData(EventSystem.current);
			
			var iBtn = interactable.GetComponent<Button>();

			if (iBtn)
			{
				iBtn.OnPointerClick(pData);
			}

			var iET = interactable.GetComponent<EventTrigger>();
			
			if (iET)
			{
				iET.OnSubmit(pData);
			}
		}

		protected virtual void OnEnable()
		{
			DeselectAll();
			// The bus is fetched here as well because OnEnable runs before Start on the first
			// enable.
			sfxBus = FMODUnity.RuntimeManager.GetBus("bus:/SFX");
			sfxBus.setPaused(true);
		}
		
		protected virtual void OnDisable()
		{
			Deselect();
			sfxBus.setPaused(false);
		}

		public virtual void Select(int index)
		{
			// The previous selection is cleared first, so an out-of-range index leaves nothing
			// selected and _selectionIndex at -1.
			Deselect();

			if (index < 0 || index >= Selectables.Length) return;
			_selectionIndex = index;

			if (Selectables[index] != null)
			{
				EventSystem.current.SetSelectedGameObject(Selectables[_selectionIndex]);
			}
		}
		
		public virtual void Deselect()
		{
			if (EventSystem.current)
			{
				var selectable = EventSystem.current.currentSelectedGameObject;

				if (selectable)
				{
					PointerEventData pData = new PointerEventData(EventSystem.current);
					
					var iBtn = selectable.GetComponent<Button>();

					if (iBtn)
					{
						iBtn.OnDeselect(pData);
					}

					var iET = selectable.GetComponent<EventTrigger>();
				
					if (iET)
					{
						iET.OnDeselect(pData);
					}
				}
				
				EventSystem.current.SetSelectedGameObject(null);
			}
			
			// The index is reset even when there is no current EventSystem.
			_selectionIndex = -1;
			_selectionActive = false;
		}

		protected virtual void DeselectAll()
		{
			var go = EventSystem.current.currentSelectedGameObject;
			PointerEventData pData = new PointerEventData(EventSystem.current);
			
			// Sends deselect callbacks to every entry, not only the current one, so no entry keeps
			// a highlighted state when the menu opens.
			for(int i = 0; i < Selectables.Length; i++)
			{
				if(Selectables[i] == null) continue;
				
				var iBtn = Selectables[i].GetComponent<Button>();

				if (iBtn)
				{
					iBtn.OnDeselect(pData);
				}

				var iET = Selectables[i].GetComponent<EventTrigger>();
			
				if (iET)
				{
					iET.OnDeselect(pData);
				}
			}
			
			_selectionIndex = -1;
			_selectionActive = false;
		}

		public virtual void PauseSelection(bool pause)
		{
			_pauseSelection = pause;
		}

		public virtual void Submit()
		{
			var go = EventSystem.current.currentSelectedGameObject;
			
			if (go != null)
			{
				PressButton(go);
			}
		}

		protected virtual int GetNextSelection(int selectionID, Vector2 input)
		{
			GameObject currentGO = (selectionID >= 0) ? Selectables[_selectionIndex] : null ;

			// With nothing selected, any input picks the first active entry that is not a
			// non-interactable Button, whatever the direction.
			if (currentGO == null)
			{
				for (int i = 0; i < Selectables.Length; i++)
				{
					if (Selectables[i] != null && Selectables[i].activeInHierarchy)
					{
						Button btn = Selectables[i].GetComponent<Button>();
						
						if (!btn || btn.interactable)
						{
							return i;
						}
					}
				}

				return -1;
			}
			Selection closest = new Selection {GO = currentGO, ID = -1, Distance = Mathf.Infinity, Angle = Mathf.Infinity};

			// In single-axis modes, input along the other axis alone produces no move.
			if (InputDirection == Direction.Vertical && (Mathf.Abs(input.y) < InputTolerance))
			{
				return -1;
			}

			if (InputDirection == Direction.Horizontal && (Mathf.Abs(input.x) < InputTolerance))
			{
				return -1;
			}
			
			for (int i = 0; i < Selectables.Length; i++)
			{
				if (Selectables[i] == null) continue;
				if (Selectables[i] == currentGO) continue;
				if (Selectables[i].activeInHierarchy == false) continue;

				Button btn = Selectables[i].GetComponent<Button>();
						
				if (btn && !btn.interactable)
				{
					continue;
				}
				
				// Positions are reduced to 2D by dropping z. For example, input (1,0) and an entry
				// at offset (3,3) give 45°, which the default limit still accepts.
				Vector2 offset = Selectables[i].transform.position - currentGO.transform.position;
				Vector2 dir = offset.normalized;
				float angle = Vector2.Angle(input, dir);

				if (angle > MaxAngleConsideration)
				{
					continue;
				}
						
				// Among entries within the angle limit, the nearest by squared distance wins
				// whatever its angle. On a tie the earlier index is kept.
				if (closest.ID < 0)
				{
					closest.GO = Selectables[i];
					closest.ID = i;
					Vector3 direction = Selectables[i].transform.position - currentGO.transform.position;
					closest.Distance = direction.sqrMagnitude;
					closest.Angle = Mathf.Infinity;
				}
				else
				{
					Vector3 direction = Selectables[i].transform.position - currentGO.transform.position;
					float distance = direction.sqrMagnitude;
						
					if (distance < closest.Distance)
					{
						closest.GO = Selectables[i];
						closest.ID = i;
						closest.Distance = distance;
						closest.Angle = angle;
					}
				}
			}
			// Returns -1 when no entry lies within MaxAngleConsideration of the input.
			return closest.ID;
		}

		/// <summary>
		/// Steps the index by one from _input: up and left decrease it, down and right increase it.
		/// In Both mode, vertical input takes precedence over horizontal. The index is not
		/// bounds-checked here.
		/// </summary>
		protected virtual void GetSelectionBasedOnInputDirection()
		{
			switch (InputDirection)
			{
				case Direction.Horizontal:
					if (_input.x > InputTolerance)
					{
						_selectionIndex++;
					}
					else if (_input.x < -InputTolerance)
					{
						_selectionIndex--;
					}
					break;
				case Direction.Vertical:
					if (_input.y > InputTolerance)
					{
						_selectionIndex--;
					}
					else if (_input.y < -InputTolerance)
					{
						_selectionIndex++;
					}
					break;
				case Direction.Both:
					if (_input.y > InputTolerance)
					{
						_selectionIndex--;
					}
					else if (_input.y < -InputTolerance)
					{
						_selectionIndex++;
					}
					else if (_input.x > InputTolerance)
					{
						_selectionIndex++;
					}
					else if (_input.x < -InputTolerance)
					{
						_selectionIndex--;
					}
					break;
			}
		}
	}
}
