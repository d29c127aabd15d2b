/*
 * Cycles an elevator between opening and closing at random intervals while it is activated.
 * Opening plays the Open animation, enables the next-level trigger and shows the crowd; closing
 * disables the trigger and schedules the next arrival. Start needs a TCM_ElevatorFinishLevel on
 * the trigger and tells it whether to show the level selector.
 */
using UnityEngine;
using MoreMountains.CorgiEngine;

namespace SyviNo
{
	public class TCM_ElevatorMiniGame : MonoBehaviour
	{
		public BoxCollider2D LoadNextLevelTrigger;
		public GameObject Crowd;

		protected Animator _animator;
		protected bool _elevatorHasArrived = false;
		protected TCM_ElevatorFinishLevel _finishLevel;

		public bool StartActivated = true;
		public bool IsLobbyElevator = false;
		public int ChanceOfElevatorBeingEmpty = 30;

		public float ElevatorOpenDuration = 1.0f;
		public float MinElevatorArriveDelay = 1.0f;
		public float MaxElevatorArriveDelay = 2.0f;

		protected bool _activated = true;
		protected float _elevatorArriveTime = 1.0f;

		protected virtual void Start()
		{
			_animator = GetComponent<Animator>();
			LoadNextLevelTrigger.enabled = false;
			_finishLevel = LoadNextLevelTrigger.GetComponent<TCM_ElevatorFinishLevel>();
			_finishLevel.ShowLevelSelectorMenu = IsLobbyElevator;
			_elevatorHasArrived = false;
			if (StartActivated)
				ActivateElevator();
			else
				DeactivateElevator();
		}

		protected virtual void Update()
		{
			if (!_activated) return;

			if (_elevatorHasArrived == true)
			{
				// The open time is counted from the scheduled arrival, not from the frame the
				// doors opened: an arrival at 10 with a duration of 1 closes after 11, and the
				// next arrival falls between 12 and 13.
				if (Time.time - _elevatorArriveTime > ElevatorOpenDuration)
				{
					CloseElevator();
					_elevatorArriveTime = Time.time + Random.Range(MinElevatorArriveDelay, MaxElevatorArriveDelay);
				}
			}
			else
			{
				if (Time.time - _elevatorArriveTime > 0.0f)
				{
					OpenElevator();
				}
			}

		}

		public virtual void ActivateElevator()
		{
			_activated = true;
			_elevatorArriveTime = Time.time + Random.Range(MinElevatorArriveDelay, MaxElevatorArriveDelay);
		}

		public virtual void DeactivateElevator()
		{
			_activated = false;
		}

		public virtual void OpenElevator()
		{
			_animator.SetTrigger("Open");
			LoadNextLevelTrigger.enabled = true;
			Crowd.SetActive(true);
			_elevatorHasArrived = true;
		}

		public virtual void CloseElevator()
		{
			_animator.SetTrigger("Close");
			// Clearing Open stops an unconsumed open trigger from reopening the doors.
			_animator.ResetTrigger("Open");
			LoadNextLevelTrigger.enabled = false;
			_elevatorHasArrived = false;
		}
	}
}
