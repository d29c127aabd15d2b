namespace SyviNo
{
    /// <summary>
    /// Boss Nadia's sounds: each value is the index of its emitter in the boss's SoundObjects
    /// </summary>
    public enum AISFX
    {
        /// <summary>
        /// Move is emitter index 0. The order here must match the emitter list.
        /// </summary>
        Move,
        Bullet,
        Smash,
        Block,
        Hit
    }
}
