using UnityEngine;

namespace CuteRPGPack
{
    // =============================================================================
    // SkillFXData.cs
    // Visual and movement configuration for a single ClassSkillData.fxData slot.
    // Assign projectile/impact VFX prefabs here and tune wobble to match the
    // skill's weight. Leave projectilePrefab null to deal instant damage with
    // no travel phase — useful for AoE self-casts like Whirlwind.
    //
    // Prefab guidance:
    //   projectilePrefab — moving VFX (Trail Renderer + Particles). Keep it small;
    //                      the Hunter's position is the spawn point + GroundOffset.
    //   impactPrefab     — one-shot burst (Explosion particles). Plays on target
    //                      contact or instantly if no projectile is set.
    // =============================================================================
    [System.Serializable]
    public class SkillFXData
    {
        /// <summary>
        /// With null here there is no travel phase, so projectileSpeed and the wobble fields are
        /// ignored for that skill.
        /// </summary>
        [Tooltip("Projectile prefab (Trail, Particle, etc.). Null = instant damage.")]
        public GameObject projectilePrefab;

        [Tooltip("Spawned on hit or at target position. Optional.")]
        public GameObject impactPrefab;

        [Tooltip("Projectile speed. Only used when projectilePrefab is set.")]
        public float projectileSpeed = 15f;

        /// <summary>
        /// Wobble only bends the path sideways. At amplitude 0 the frequency has no visible effect.
        /// </summary>
        [Header("Wobble")]
        [Tooltip("Side-to-side wave amplitude. 0 = straight travel.")]
        public float wobbleAmplitude = 0f;

        [Tooltip("Wave frequency (oscillations per travel distance).")]
        public float wobbleFrequency = 3f;
    }
}
