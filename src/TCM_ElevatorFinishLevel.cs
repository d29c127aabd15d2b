/*
 * Finishes a level through an elevator. After checking the remaining uses, the button action
 * activates the zone and starts a timed routine. The routine walks the player in, closes the
 * elevator, then opens a level selector or loads the next level.
 */
namespace SyviNo {

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.InventoryEngine;

public class TCM_ElevatorFinishLevel : FinishLevel
{
    [Header("Elevator Settings")]
    public TCM_ElevatorMiniGame ElevatorMiniGame;
    public bool ShowLevelSelectorMenu;
    public Canvas LevelSelectorMenu;

    public override void TriggerButtonAction()
    {
        // if the zone can't be used anymore, we prompt an error
        if (!CheckNumberOfUses())
        {
            PromptError();
            return;
        }
        
        _staying = true;
        ActivateZone();
        StartCoroutine(ElevatorRoutine());

        ElevatorMiniGame.DeactivateElevator();
    }

    protected virtual IEnumerator ElevatorRoutine() {
        // Only a character with TCM_Player gets the sequence. The two one-second waits put 2
        // seconds between entering and leaving.
        TCM_Player player = _currentCharacter.GetComponent<TCM_Player>();
        if(player) {
            player.EnterElevator();
            yield return new WaitForSeconds(1f);

            ElevatorMiniGame.CloseElevator(); 
            yield return new WaitForSeconds(1f);

            if (ShowLevelSelectorMenu) {
                LevelSelectorMenu.gameObject.SetActive(true);
            } else {
                GoToNextLevel();    
            }
        }
    }

    
}
}
