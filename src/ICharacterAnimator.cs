namespace CuteRPGPack
{
    /// <summary>
    /// Bridges CharacterStateMachine events to the Animator component.
    /// Handles parameter setting, weapon layer swapping, and IsAttacking lifecycle.
    /// </summary>
    public interface ICharacterAnimator
    {
        void OnMove(float speed);
        void OnJump();
        void OnLand();
        /// <summary>
        /// Receives the new class so holding layers and attack overrides can be swapped to match
        /// it.
        /// </summary>
        void OnWeaponChanged(IWeaponClass weaponClass);
        /// <summary>Plays attack at the given index (0–4) using the current weapon class clips.</summary>
        void OnAttack(int attackIndex);
        void OnDeath();
        void OnRevive();
    }
}
