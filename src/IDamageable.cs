/*
 * Contract for anything that can be hit, with health values, death state and a HitPoint transform;
 * IInputProvider.OnTargetClicked delivers clicked objects as this type.
 */
using System;
using UnityEngine;

namespace CuteRPGPack
{
    public interface IDamageable
    {
        float CurrentHealth { get; }
        float MaxHealth { get; }
        bool IsDead { get; }
        Transform HitPoint { get; }

        event Action OnDied;
        event Action<float, float> OnHealthChanged;

        void TakeDamage(float amount);
    }
}
