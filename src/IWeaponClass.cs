/*
 * Read-only definition of one weapon class: Animator holding layer, attack clips and sounds,
 * starting stats, combat numbers, hit effects and per-skill FX lookup. WeaponEquipHandler passes
 * WeaponClassData assets from its entries to WeaponClassProvider.SetCurrentClass and compares them
 * with the provider's Current as IWeaponClass.
 */
using UnityEngine;

namespace CuteRPGPack
{
    public interface IWeaponClass
    {
        string ClassName { get; }
        int HoldingLayerIndex { get; }
        float HoldingWeight { get; }
        /// <summary>
        /// ICharacterAnimator documents attack indices 0 to 4 played from the current class clips,
        /// and IAnimatorLayerController.PlayAttack takes an index together with this class.
        /// </summary>
        AnimationClip[] AttackClips { get; }
        AudioClip[] AttackSounds { get; }
        float AttackVolume { get; }
        AudioClip[] AttackHitSounds { get; }
        float AttackHitVolume { get; }

        // Starting stats
        int   StartingLevel  { get; }
        int   StartingExp    { get; }
        float StartingHealth { get; }
        float StartingEnergy { get; }

        // Combat stats
        float AttackRange            { get; }
        /// <summary>
        /// Cooldowns and skill energy costs are separate per-index arrays;
        /// IInputProvider.OnSkillRequested carries a 0-based skill index.
        /// </summary>
        float[] AttackCooldowns      { get; }
        float[] SkillEnergyCosts     { get; }
        float MinDamage              { get; }
        float MaxDamage              { get; }
        float CritChance             { get; }
        float CritMultiplier         { get; }

        // Effect settings
        Color CritFlashColor         { get; }
        float CritFlashDuration      { get; }
        Color HitFlashColor          { get; }
        float HitFlashDuration       { get; }
        string HitColorProperty      { get; }
        Vector3 HitPunchScale        { get; }
        float HitPunchDuration       { get; }
        float HitReturnDuration      { get; }
        float KnockbackForce         { get; }
        float KnockbackDuration      { get; }

        SkillFXData GetSkillFX(int index);
    }
}
