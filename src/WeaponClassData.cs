/*
 * Stores one weapon class's configuration as an asset and exposes it read-only through
 * IWeaponClass. It holds the animation layer and clips, attack and hit sounds with their volumes,
 * per-slot skill FX, starting stats, combat and crit values, and hit feedback tuning. The per-slot
 * arrays share the attack slot index, and HitFlashEffect.Initialize copies the punch, flash
 * duration and knockback values from here.
 */
using UnityEngine;

namespace CuteRPGPack
{
    [CreateAssetMenu(fileName = "NewWeaponClass", menuName = "CuteRPGPack/Weapon Class")]
    public class WeaponClassData : ScriptableObject, IWeaponClass
    {
        [SerializeField] private string className;
        [SerializeField] private int holdingLayerIndex;

        /// <summary>
        /// Range limits Inspector input to 0..1.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float holdingWeight = 0.5f;

        /// <summary>
        /// The index is the attack slot; attackSounds, attackHitSounds and skillFX use the same
        /// index.
        /// </summary>
        [SerializeField] private AnimationClip[] attackClips;
        [SerializeField] private int startingExp;

        [Header("Attack Audio - Start (swing / bow draw)")]
        [Tooltip("Plays when the attack starts. Index matches the attack slot.")]
        [SerializeField] private AudioClip[] attackSounds;

        [Header("Attack Audio - Hit Moment (arrow release / impact)")]
        [Tooltip("Plays on the OnAttackHit animation event. Arrow release sound for bow; can be left empty for melee.")]
        [SerializeField] private AudioClip[] attackHitSounds;

        [Header("Skill FX")]
        [Tooltip("FX definition per skill slot. Index matches the attack slot.")]
        [SerializeField] private SkillFXData[] skillFX;

        [Header("Starting Stats")]
        [SerializeField] private int startingLevel = 1;
        [SerializeField] private float startingHealth = 100f;
        [SerializeField] private float startingEnergy = 100f;

        [Header("Combat")]
        [SerializeField] private float attackRange = 2f;
        /// <summary>
        /// Defaults to three entries, one cooldown per attack slot.
        /// </summary>
        [SerializeField] private float[] attackCooldowns = new float[] { 1f, 1f, 1f };
        /// <summary>
        /// Energy cost per skill slot, parallel to attackCooldowns.
        /// </summary>
        [SerializeField] private float[] skillEnergyCosts = new float[] { 10f, 10f, 10f };
        [SerializeField] private float minDamage = 10f;
        [SerializeField] private float maxDamage = 20f;

        [Header("Critical Hit")]
        [SerializeField] private float critChance = 0.15f;
        [SerializeField] private float critMultiplier = 2f;
        [SerializeField] private Color critFlashColor = new Color(1f, 0.85f, 0f, 1f);
        [SerializeField] private float critFlashDuration = 0.4f;

        public string ClassName => className;
        public int HoldingLayerIndex => holdingLayerIndex;
        public float HoldingWeight => holdingWeight;
        public AnimationClip[] AttackClips => attackClips;
        public AudioClip[] AttackSounds => attackSounds;
        /// <summary>
        /// Backed by a field declared further down; declaration order does not affect access.
        /// </summary>
        public float AttackVolume => attackVolume;
        public AudioClip[] AttackHitSounds => attackHitSounds;
        public float AttackHitVolume => attackHitVolume;
        public int StartingLevel => startingLevel;
        public int StartingExp => startingExp;
        public float StartingHealth => startingHealth;
        public float StartingEnergy => startingEnergy;
        public float AttackRange => attackRange;
        public float[] AttackCooldowns => attackCooldowns;
        public float[] SkillEnergyCosts => skillEnergyCosts;
        public float MinDamage => minDamage;
        public float MaxDamage => maxDamage;
        public float CritChance => critChance;
        public float CritMultiplier => critMultiplier;
        public Color CritFlashColor => critFlashColor;
        public float CritFlashDuration => critFlashDuration;

        public SkillFXData GetSkillFX(int index)
        {
            // Returns null for a missing array or an out-of-range index, so callers must handle
            // null instead of catching an exception.
            if (skillFX == null || index < 0 || index >= skillFX.Length)
                return null;
            return skillFX[index];
        }

        /// <summary>
        /// These serialize like the fields above; their position only changes where they appear in
        /// the Inspector.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float attackVolume = 0.85f;
        [SerializeField, Range(0f, 1f)] private float attackHitVolume = 0.9f;

        [Header("Hit Feedback")]
        [SerializeField] private Color hitFlashColor = new Color(1f, 0.25f, 0.25f, 1f);
        [SerializeField] private float hitFlashDuration = 0.12f;
        [SerializeField] private string hitColorProperty = "_BaseColor";
        /// <summary>
        /// A per-axis factor that HitFlashEffect's punch applies to the resting scale: 1.15 widens
        /// and 0.85 shortens.
        /// </summary>
        [SerializeField] private Vector3 hitPunchScale = new Vector3(1.15f, 0.85f, 1.15f);
        [SerializeField] private float hitPunchDuration = 0.08f;
        [SerializeField] private float hitReturnDuration = 0.1f;
        /// <summary>
        /// Copied into HitFlashEffect, which pushes the agent with this force, fading to zero over
        /// knockbackDuration.
        /// </summary>
        [SerializeField] private float knockbackForce = 2f;
        [SerializeField] private float knockbackDuration = 0.15f;

        public Color HitFlashColor => hitFlashColor;
        public float HitFlashDuration => hitFlashDuration;
        public string HitColorProperty => hitColorProperty;
        public Vector3 HitPunchScale => hitPunchScale;
        public float HitPunchDuration => hitPunchDuration;
        public float HitReturnDuration => hitReturnDuration;
        public float KnockbackForce => knockbackForce;
        public float KnockbackDuration => knockbackDuration;
    }
}
