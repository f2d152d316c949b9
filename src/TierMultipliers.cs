/*
 * Serializable trio of HP, damage and EXP multipliers that shows in the Inspector, each defaulting
 * to 1.
 */
using System;
using UnityEngine;

namespace CuteRPGPack
{
    [Serializable]
    public class TierMultipliers
    {
        [Tooltip("HP multiplier")]
        public float hp = 1f;
        [Tooltip("Damage multiplier")]
        public float damage = 1f;
        [Tooltip("EXP multiplier")]
        public float exp = 1f;
    }
}
