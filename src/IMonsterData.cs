/*
 * Read-only monster settings, grouped as core stats and ranges, then progression and attack
 * timing, then crit and hit-feedback values.
 */
using UnityEngine;

namespace CuteRPGPack
{
    /// <summary>
    /// Serializable monster identity: name, stats, movement, and detection/attack config.
    /// </summary>
    public interface IMonsterData
    {
        /// <summary>
        /// Same signature as INameable.DisplayName, but IMonsterData does not extend INameable.
        /// </summary>
        string DisplayName { get; }

        float MaxHealth { get; }
        float MinDamage { get; }
        float MaxDamage { get; }
        float WalkSpeed { get; }
        float ChaseSpeed { get; }
        float LeashSpeed { get; }
        float DetectionRange { get; }
        float AttackRange { get; }
        float BodyRadius { get; }

        int MonsterLevel { get; }
        /// <summary>
        /// Uses the MonsterTier enum, whose declared values are Normal, Elite and Boss.
        /// </summary>
        MonsterTier MonsterTier { get; }
        float PowerOverride { get; }
        float ExpOverride { get; }
        /// <summary>
        /// Cooldowns are a per-attack array, while AttackCount is a separate integer.
        /// </summary>
        float[] AttackCooldowns { get; }
        float PatrolRadius { get; }
        int AttackCount { get; }

        /// <summary>
        /// These crit and hit-feedback members have the same names and types as the effect settings
        /// in IWeaponClass.
        /// </summary>
        float CritChance { get; }
        float CritMultiplier { get; }
        Color CritFlashColor { get; }
        float CritFlashDuration { get; }
        Color HitFlashColor { get; }
        float HitFlashDuration { get; }
        string HitColorProperty { get; }
        Vector3 HitPunchScale { get; }
        float HitPunchDuration { get; }
        float HitReturnDuration { get; }
        float KnockbackForce { get; }
        float KnockbackDuration { get; }
    }
}
