/*
 * Level and experience contract; WeaponEquipHandler subscribes EquipForLevel to OnLevelUp and
 * reads Level once in Start.
 */
using System;

namespace CuteRPGPack
{
    public interface ICharacterLevel
    {
        int Level { get; }
        int CurrentExp { get; }
        int ExpToNextLevel { get; }

        event Action<int> OnLevelUp;
        event Action<int, int> OnExpChanged;

        void AddExperience(int amount);
    }
}
