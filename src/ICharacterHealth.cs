/*
 * Contract for character health: current and maximum values, a dead flag, damage, healing and
 * revival, with events for death, health changes and damage taken.
 */
using System;

namespace CuteRPGPack
{
    public interface ICharacterHealth
    {
        float CurrentHealth { get; }
        float MaxHealth { get; }
        bool IsDead { get; }

        event Action OnDied;
        event Action<float, float> OnHealthChanged;
        event Action<float> OnDamaged;

        void TakeDamage(float amount);
        void Heal(float amount);
        void Revive();
    }
}
