// Stand-in for the Corgi Engine's CharacterInventory: not the real Corgi Engine.
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    public class CharacterInventory : CharacterAbility
    {
        public virtual void SwitchWeapon() { }
    }
}
