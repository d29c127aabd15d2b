/*
 * Keeps a character's energy between zero and a maximum. While energy is below the maximum, it
 * refills by one point each recovery period. Every change is sent to the GUI manager when the
 * owner is a player.
 */
using UnityEngine;
using MoreMountains.Tools;
using UnityEngine.Events;
using MoreMountains.CorgiEngine;

namespace SyviNo
{
	public class TCM_Energy : MonoBehaviour
	{
		public int InitialEnergy = 10;
		public int DefaultMaxEnergy = 10;
		public int KillEnemyReward = 1;
		public bool RecoveryActive = true;
		public float RecoveryDuration = 1;

		protected TCM_GUIManager _guiManager;
		protected Character _character;
		protected float _lastRecoveryTime;

		[MMReadOnly]
		public int _currentEnergy;
		[MMReadOnly]
		public int _maximumEnergy;

		public int CurrentEnergy { get { return _currentEnergy; } set 
				{ 
					_currentEnergy = Mathf.Clamp(value, 0, _maximumEnergy);
					UpdateEnergyDisplay();
				} 
			}
		public int MaximumEnergy { get { return _maximumEnergy; }  set 
				{ 
					_maximumEnergy = value;
					_currentEnergy = Mathf.Clamp(_currentEnergy, 0, _maximumEnergy);
					UpdateEnergyDisplay();
				} 
			}

		protected void Start()
		{
			Initialization();
		}

		protected void Update()
		{
			// While energy is full the timer keeps resetting, so a refill comes one full
			// RecoveryDuration after energy first drops: with a duration of 1, a drop at 5 regains
			// a point just after 6.
			if (CurrentEnergy == MaximumEnergy)
			{
				_lastRecoveryTime = Time.time;
			}
			else
			{
				if (RecoveryActive && CurrentEnergy < MaximumEnergy)
				{
					if (Time.time - _lastRecoveryTime > RecoveryDuration)
					{
						_lastRecoveryTime = Time.time;
						CurrentEnergy += 1;
					}
				}
			}
		}

		protected virtual void Initialization()
		{
			// The maximum is set before the current value so the clamp uses it: an InitialEnergy
			// of 12 with a maximum of 10 starts at 10. Both setters run before the GUI manager is
			// fetched, so their display calls do nothing.
			MaximumEnergy = DefaultMaxEnergy;
			CurrentEnergy = InitialEnergy;
			_guiManager = TCM_GUIManager.Instance as TCM_GUIManager;
			_character = GetComponent<Character>();
			UpdateEnergyDisplay();
		}

		public void ResetEnergyToMaxEnergy()
		{
			CurrentEnergy = MaximumEnergy;
			UpdateEnergyDisplay();
		}

		public void RewardEnergy()
		{
			CurrentEnergy += KillEnemyReward;
			if (CurrentEnergy > MaximumEnergy)
				CurrentEnergy = MaximumEnergy;
		}

		public void UpdateEnergyDisplay()
		{
			if ((_guiManager != null) && (_character.CharacterType == Character.CharacterTypes.Player))
				_guiManager.UpdateEnergyDisplay(_character.PlayerID, _currentEnergy, _maximumEnergy);
		}

		public void EnergyWarning(float EnergyNeeded)
		{
			if ((_guiManager != null) && (_character.CharacterType == Character.CharacterTypes.Player))
				_guiManager.EnergyWarning(_character.PlayerID, EnergyNeeded, _currentEnergy);
		}
	}
}
