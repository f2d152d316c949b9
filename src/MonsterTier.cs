namespace CuteRPGPack
{
    /// <summary>
    /// Visual rank of a monster; controls the Inspector badge shown in-game.
    /// </summary>
    public enum MonsterTier
    {
        /// <summary>
        /// Reordering members changes the integer stored for each tier.
        /// </summary>
        Normal,
        Elite,
        Boss
    }
}
