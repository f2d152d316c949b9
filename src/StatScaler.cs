/*
 * Turns levels into gameplay multipliers. HP, energy, speed, skill cost and crit bonuses all
 * follow one curve that rises from level 1 to maxLevel, shaped by growthExponent. It also scales
 * damage taken by how far the player outlevels the monster, returns per-tier multipliers, and
 * computes EXP rewards from monster level and tier and from the level gap between player and
 * monster.
 */
using UnityEngine;

namespace CuteRPGPack
{
    [CreateAssetMenu(fileName = "StatScaler", menuName = "CuteRPGPack/Stat Scaler")]
    public class StatScaler : ScriptableObject
    {
        [Header("Stat Scaling")]
        [SerializeField] private int maxLevel = 100;

        [Tooltip("HP/damage multiplier at max level. Level 1 = 1x. E.g. 5 = 5x at level 100.")]
        [SerializeField] private float maxHpMultiplier = 5f;

        [Tooltip("Max energy multiplier at max level. Level 1 = 1x. E.g. 2.5 = 2.5x at level 100.")]
        [SerializeField] private float energyMaxMultiplier = 2.5f;

        [Tooltip("Skill energy cost multiplier at max level. Level 1 = 1x. E.g. 3 = skills cost 3x more at max level.")]
        [SerializeField] private float skillCostMaxMultiplier = 3f;

        [Tooltip("Movement speed multiplier at max level. Keep low; 1.3-1.5 recommended.")]
        [SerializeField] private float speedMaxMultiplier = 1.4f;

        [Tooltip("Growth curve shape. 0.5=steep early curve (monsters hit harder early, easier late game), 1.0=linear, 2.0=gentle early curve (easy start, harder late game). Recommended: 1.5")]
        [SerializeField] private float growthExponent = 1.5f;

        [Header("Critical Hit Scaling")]
        [Tooltip("Crit chance bonus added at max level. E.g. 10 = +10%.")]
        [SerializeField, Range(0f, 100f)] private float critChanceBonusMaxPercent = 10f;
        [Tooltip("Crit multiplier bonus added at max level. E.g. 50 = +0.5x.")]
        [SerializeField, Range(0f, 500f)] private float critMultiplierBonusMaxPercent = 50f;

        [Header("Damage Reduction (Player vs Monster Level)")]
        [Tooltip("Damage reduced per level the player is above the monster. E.g. 4 = 4% per level.")]
        [SerializeField, Range(0f, 20f)] private float damageReductionPerLevelPercent = 4f;
        [Tooltip("Maximum damage reduction cap. E.g. 75 = up to 75% reduction.")]
        [SerializeField, Range(0f, 100f)] private float maxDamageReductionPercent = 75f;

        [Header("Monster Tier Multipliers")]
        [Tooltip("Base EXP per monster level. E.g. 20 = 100 EXP at level 5. Recommended: 20")]
        [SerializeField] private float expPerMonsterLevel = 20f;

        [SerializeField] private TierMultipliers normalTier = new TierMultipliers { hp = 1f, damage = 1f, exp = 1f };
        [SerializeField] private TierMultipliers eliteTier  = new TierMultipliers { hp = 2f, damage = 1.5f, exp = 1.5f };
        [SerializeField] private TierMultipliers bossTier   = new TierMultipliers { hp = 3f, damage = 2.5f, exp = 2f };

        [Header("EXP System")]
        [Tooltip("Bonus EXP starts when monster is this many levels above player.")]
        [SerializeField] private int expBonusDiffMin = 1;
        [Tooltip("Full bonus when monster is this many levels above player.")]
        [SerializeField] private int expBonusDiffMax = 3;
        [Tooltip("EXP bonus multiplier in the bonus range. E.g. 1.3 = 30% bonus.")]
        [SerializeField] private float expBonusMultiplier = 1.3f;
        [Tooltip("Penalty starts when monster is this many levels above player.")]
        [SerializeField] private int expPenaltyDiffThreshold = 10;
        [Tooltip("EXP penalty multiplier. E.g. 0.5 = 50% less EXP.")]
        [SerializeField] private float expPenaltyMultiplier = 0.5f;
        [Tooltip("EXP drops to zero when monster is this many levels below player. Recommended: -20")]
        [SerializeField] private int expZeroDiff = -20;

        public int MaxLevel => maxLevel;
        public float MaxHpMultiplier => maxHpMultiplier;

        public float GetMultiplier(int level)
        {
            return Evaluate(level, maxHpMultiplier);
        }

        public float GetEnergyMultiplier(int level)
        {
            return Evaluate(level, energyMaxMultiplier);
        }

        public float GetSpeedMultiplier(int level)
        {
            return Evaluate(level, speedMaxMultiplier);
        }

        public float GetSkillCostMultiplier(int level)
        {
            return Evaluate(level, skillCostMaxMultiplier);
        }

        public float GetCritChanceBonus(int level)
        {
            // Uses the same curve as Evaluate but starts from zero: at maxLevel the default adds
            // 10 / 100 = 0.10 crit chance.
            return Mathf.Pow(Mathf.Clamp01((level - 1f) / Mathf.Max(1, maxLevel - 1)), growthExponent) * (critChanceBonusMaxPercent / 100f);
        }

        public float GetCritMultiplierBonus(int level)
        {
            // At maxLevel the default adds 50 / 100 = 0.5 to the crit multiplier.
            return Mathf.Pow(Mathf.Clamp01((level - 1f) / Mathf.Max(1, maxLevel - 1)), growthExponent) * (critMultiplierBonusMaxPercent / 100f);
        }

        public float GetDamageReceivedMultiplier(int playerLevel, int monsterLevel)
        {
            int levelDiff = playerLevel - monsterLevel;
            // Monsters at or above the player's level deal full damage.
            if (levelDiff <= 0) return 1f;
            // Example: player level 10 against monster level 4 is 6 × 0.04 = 0.24, giving 0.76. A
            // 20-level gap would be 0.80 but is capped at 0.75, giving 0.25.
            float reduction = Mathf.Clamp(levelDiff * (damageReductionPerLevelPercent / 100f), 0f, maxDamageReductionPercent / 100f);
            return 1f - reduction;
        }

        public TierMultipliers GetTierMultipliers(MonsterTier tier)
        {
            switch (tier)
            {
                case MonsterTier.Elite: return eliteTier;
                case MonsterTier.Boss:  return bossTier;
                // Any tier other than Elite or Boss uses the normal multipliers.
                default:                return normalTier;
            }
        }

        public int GetAutoExpReward(int monsterLevel, MonsterTier tier, float powerOverride)
        {
            float tierExpMult = GetTierMultipliers(tier).exp;
            float baseExp = expPerMonsterLevel * monsterLevel * tierExpMult * powerOverride;
            // At level 5 with powerOverride 1, this gives 20 × 5 = 100 for Normal, 150 for Elite
            // and 200 for Boss; the result is never below 1.
            return Mathf.Max(1, Mathf.RoundToInt(baseExp));
        }

        public int GetExpReward(int baseExp, int playerLevel, int monsterLevel)
        {
            // Positive when the monster is a higher level than the player.
            int levelDiff = monsterLevel - playerLevel;
            float expMult;

            // Branches run from the largest gap downward: penalty, fading bonus, full bonus, bonus
            // ramp, then a shrinking reward for lower-level monsters.
            if (levelDiff >= expPenaltyDiffThreshold)
                expMult = expPenaltyMultiplier;
            else if (levelDiff > expBonusDiffMax)
            {
                // With defaults, a gap of 6 gives t = 3 / 7 ≈ 0.43 and a multiplier of about 1.3 −
                // 0.8 × 0.43 ≈ 0.96, sliding from the bonus toward the penalty.
                float t = (float)(levelDiff - expBonusDiffMax) / Mathf.Max(1, expPenaltyDiffThreshold - expBonusDiffMax);
                expMult = Mathf.Lerp(expBonusMultiplier, expPenaltyMultiplier, t);
            }
            else if (levelDiff >= expBonusDiffMin)
                expMult = expBonusMultiplier;
            else if (levelDiff >= 0)
            {
                // With the default minimum of 1, only a gap of 0 reaches this branch, giving t = 0
                // and a multiplier of 1.
                float t = expBonusDiffMin > 0 ? (float)levelDiff / expBonusDiffMin : 0f;
                expMult = Mathf.Lerp(1f, expBonusMultiplier, t);
            }
            else
            {
                // A monster 10 levels below the player gives t = 10 / 20 = 0.5 and half the EXP;
                // 20 or more levels below gives zero. A non-negative expZeroDiff makes any
                // lower-level monster give zero.
                float t = expZeroDiff < 0 ? Mathf.Clamp01((float)(-levelDiff) / (-expZeroDiff)) : 1f;
                expMult = Mathf.Lerp(1f, 0f, t);
            }

            // Clamps at 0 so a negative baseExp never yields negative EXP.
            return Mathf.Max(0, Mathf.RoundToInt(baseExp * expMult));
        }

        private float Evaluate(int level, float targetMax)
        {
            // Example with defaults: level 50 gives (49 / 99)^1.5 ≈ 0.348, so HP scales to about 1
            // + 4 × 0.348 ≈ 2.39. Max(1, maxLevel − 1) avoids dividing by zero when maxLevel is 1,
            // and Clamp01 keeps levels below 1 at 1x and levels above maxLevel at the maximum.
            float normalized = Mathf.Pow(Mathf.Clamp01((level - 1f) / Mathf.Max(1, maxLevel - 1)), growthExponent);
            return Mathf.Lerp(1f, targetMax, normalized);
        }
    }
}
