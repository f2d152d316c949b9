/*
 * Holds one monster type's tuning as an asset created from the editor's create menu, exposing each
 * serialized field through a read-only property. The state classes read WalkSpeed for patrol,
 * ChaseSpeed for chase, AttackRange for the chase-to-attack switch, PatrolRadius for picking
 * patrol points and AttackCooldowns for attack timing.
 */
using UnityEngine;

namespace CuteRPGPack
{
    [CreateAssetMenu(fileName = "NewMonster", menuName = "CuteRPGPack/Monster Data")]
    public class MonsterData : ScriptableObject, IMonsterData
    {
        [Header("Identity")]
        [SerializeField] private string displayName = "Monster";

        [Header("Health")]
        [SerializeField] private float maxHealth = 100f;

        [Header("Level & Tier")]
        [Tooltip("Fixed monster level.")]
        [SerializeField] private int monsterLevel = 1;
        [Tooltip("Normal: standard mob. Elite: mini-boss strength. Boss: special strong enemy.")]
        [SerializeField] private MonsterTier monsterTier = MonsterTier.Normal;
        [Tooltip("1.0 = fully automatic. >1.0 stronger, <1.0 weaker.")]
        [SerializeField] private float powerOverride = 1f;
        [Tooltip("Separate EXP multiplier. 0 = use powerOverride. >0 overrides EXP calculation.")]
        [SerializeField] private float expOverride = 0f;

        [Header("Damage")]
        [SerializeField] private float minDamage = 5f;
        [SerializeField] private float maxDamage = 10f;

        [Header("Movement")]
        [SerializeField] private float walkSpeed = 2f;
        [SerializeField] private float chaseSpeed = 5f;
        [SerializeField] private float leashSpeed = 8f;

        [Header("Behaviour")]
        [SerializeField] private float detectionRange = 8f;
        /// <summary>
        /// Chase switches to attack at this distance, and attack returns to chase only beyond it
        /// plus 0.5.
        /// </summary>
        [SerializeField] private float attackRange = 1.5f;
        /// <summary>
        /// Each entry is one attack slot with its own cooldown in seconds; three entries give three
        /// slots that the attack state cycles through.
        /// </summary>
        [SerializeField] private float[] attackCooldowns = { 1.5f, 1.5f, 1.5f };
        [Tooltip("Physical body radius. Increase for large monsters.")]
        [SerializeField] private float bodyRadius = 0.5f;
        /// <summary>
        /// Patrol points are picked at random inside a circle of this radius around the spawn point
        /// on the horizontal plane.
        /// </summary>
        [SerializeField] private float patrolRadius = 5f;
        [SerializeField] private int attackCount = 3;

        [Header("Critical Hit")]
        [SerializeField] private float critChance = 0.10f;
        [SerializeField] private float critMultiplier = 2.0f;
        [SerializeField] private Color critFlashColor = new Color(1f, 0.5f, 0f, 1f);
        [SerializeField] private float critFlashDuration = 0.4f;

        [Header("Hit Feedback")]
        [SerializeField] private Color hitFlashColor = new Color(1f, 0.25f, 0.25f, 1f);
        [SerializeField] private float hitFlashDuration = 0.12f;
        [SerializeField] private string hitColorProperty = "_BaseColor";
        [SerializeField] private Vector3 hitPunchScale = new Vector3(1.15f, 0.85f, 1.15f);
        [SerializeField] private float hitPunchDuration = 0.08f;
        [SerializeField] private float hitReturnDuration = 0.10f;
        [SerializeField] private float knockbackForce = 2f;
        [SerializeField] private float knockbackDuration = 0.15f;

        public string DisplayName => displayName;
        public float MaxHealth => maxHealth;
        public float MinDamage => minDamage;
        public float MaxDamage => maxDamage;
        public float WalkSpeed => walkSpeed;
        public float ChaseSpeed => chaseSpeed;
        public float LeashSpeed => leashSpeed;
        public float DetectionRange => detectionRange;
        public float AttackRange => attackRange;
        public float BodyRadius => bodyRadius;

        public int MonsterLevel => monsterLevel;
        public MonsterTier MonsterTier => monsterTier;
        public float PowerOverride => powerOverride;
        public float ExpOverride => expOverride;
        /// <summary>
        /// The live array itself is returned, so changes made through it alter the asset's data.
        /// </summary>
        public float[] AttackCooldowns => attackCooldowns;
        public float PatrolRadius => patrolRadius;
        public int AttackCount => attackCount;
        public float CritChance => critChance;
        public float CritMultiplier => critMultiplier;
        public Color CritFlashColor => critFlashColor;
        public float CritFlashDuration => critFlashDuration;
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
