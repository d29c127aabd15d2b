/*
 * Unlocks player abilities and items by name: TCM_UnlockPlayer permits melee, jump or dash, adds a
 * coupon, or adds inventoryToAdd to the main inventory if it is not already there. The player
 * reference is filled at the end of the frame after enable, so calls made before that find _player
 * null.
 */
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using SyviNo;
using UnityEngine;

public class TCM_UnlockPlayerAbility : MonoBehaviour
{
    public InventoryItem inventoryToAdd;

    protected TCM_GameManager _gamemanager;
    protected List<int> tempCheckList;
    protected Character _player;
    
    private void OnEnable()
    {
        StartCoroutine(DelayInitialize());
    }

    /// <summary>
    /// Names are case-sensitive, and unknown names do nothing. "emailBlaster" also calls
    /// SwitchWeapon, while "UnlockWeapon" only adds the item.
    /// </summary>
    public void TCM_UnlockPlayer(string s_unlockName)
    {
        switch (s_unlockName)
        {
            case "melee":
                _player.gameObject.GetComponent<TCM_CharacterMeleeAttack>().PermitAbility(true);
                break;
            case "jump":
                _player.gameObject.GetComponent<TCM_CharacterJump>().PermitAbility(true);
                break;
            case "dash":
                _player.gameObject.GetComponent<CharacterDash>().PermitAbility(true);
                break;
            case "emailBlaster":
                _gamemanager = (TCM_GameManager)TCM_GameManager.Instance;
                tempCheckList = _gamemanager.MainInventory.InventoryContains(inventoryToAdd.ItemID);
                // An empty result means no slot holds the item ID, so it is added once with
                // quantity 1 and repeated unlocks do not stack it.
                if (tempCheckList.Count == 0)
                {
                    _gamemanager.MainInventory.AddItem(inventoryToAdd, 1);
                }
                
                _player.gameObject.GetComponent<CharacterInventory>().SwitchWeapon();
                break;
            case "coupon":
                _player.gameObject.GetComponent<TCM_Player>().Coupon += 1;
                break;
            case "UnlockWeapon":
                _gamemanager = (TCM_GameManager)TCM_GameManager.Instance;
                tempCheckList = _gamemanager.MainInventory.InventoryContains(inventoryToAdd.ItemID);
                if (tempCheckList.Count == 0)
                {
                    _gamemanager.MainInventory.AddItem(inventoryToAdd, 1);
                }

                break;
        }
    }
    

    private System.Collections.IEnumerator DelayInitialize()
    {
        yield return new WaitForEndOfFrame();
        // Uses the first player in LevelManager's list, read after the frame ends.
        _player = LevelManager.Instance.Players[0];
    }
    
}
