/*
 * Contract for a character's energy pool, with current and maximum values, a change event,
 * spending and restoring.
 */
using System;

namespace CuteRPGPack
{
    public interface ICharacterEnergy
    {
        float CurrentEnergy { get; }
        float MaxEnergy { get; }
        event Action<float, float> OnEnergyChanged;

        bool UseEnergy(float amount);
        void RestoreEnergy(float amount);
    }
}
