namespace CuteRPGPack
{
    /// <summary>
    /// Manages the Animator's weapon-holding layers and attack animation overrides.
    /// </summary>
    public interface IAnimatorLayerController
    {
        /// <summary>True while an attack state is active on the Animator.</summary>
        bool IsAttackPlaying { get; }

        /// <summary>Enables the layer mapped to the given weapon class and applies its animation overrides.</summary>
        void SetHoldingLayer(IWeaponClass weaponClass);

        /// <summary>Disables all holding layers (use when no class or death).</summary>
        void ClearHoldingLayers();

        /// <summary>
        /// Plays the attack at the given index using the weapon class clips.
        /// The clip plays once, after which the Animator naturally returns to idle/move.
        /// </summary>
        void PlayAttack(int index, IWeaponClass weaponClass);
    }
}
