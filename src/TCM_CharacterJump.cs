using MoreMountains.CorgiEngine;

namespace SyviNo
{
    /// <summary>
    /// The player's jump, which the game unlocks
    /// </summary>
    public class TCM_CharacterJump : CharacterJump
    {
    }
}
