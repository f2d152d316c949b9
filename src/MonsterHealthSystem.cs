/*
 * Tracks a monster's health, applies damage and regenerates health after a quiet period. Until
 * Initialize runs, health is 0, so IsDead is true and damage is ignored. TakeDamage resets the
 * regen timer and raises OnHealthChanged, then either OnDied or OnDamaged with a hit animation.
 */
using UnityEngine;

namespace CuteRPGPack
{
    public class MonsterHealthSystem : MonoBehaviour, IDamageable
    {
        [Header("Health Regen")]
        [Tooltip("Seconds after last hit before regen starts.")]
        [SerializeField] private float regenDelay = 5f;
        [Tooltip("Regen per second as fraction of max HP. 0.02 = 2%/s.")]
        [SerializeField] private float regenPercent = 0.02f;
        [Tooltip("Target point for projectile and impact FX. Assign a bone or empty object.")]
        [SerializeField] private Transform hitPoint;

        private HitFlashEffect _hitFlash;
        private MonsterAnimator _animator;
        private float _regenTimer;

        public float CurrentHealth { get; private set; }
        public float MaxHealth { get; private set; }
        public bool IsDead => CurrentHealth <= 0f;
        public Transform HitPoint => hitPoint;

        public event System.Action OnDied;
        public event System.Action OnDamaged;
        public event System.Action<float, float> OnHealthChanged;

        private void Awake()
        {
            _hitFlash = GetComponent<HitFlashEffect>();
            _animator = GetComponent<MonsterAnimator>();
        }

        public void Initialize(float maxHealth)
        {
            MaxHealth = maxHealth;
            CurrentHealth = maxHealth;
            _regenTimer = 0f;
        }

        private void Update()
        {
            // Regen halts while dead, at full health or when regenPercent is zero or less, and the
            // timer does not advance then.
            if (IsDead || CurrentHealth >= MaxHealth || regenPercent <= 0f)
                return;

            _regenTimer += Time.deltaTime;

            if (_regenTimer >= regenDelay)
            {
                // Scaled by frame time: with 100 max health and 0.02, about 2 health returns per
                // second once 5 seconds pass without a hit.
                float regenAmount = MaxHealth * regenPercent * Time.deltaTime;
                CurrentHealth = Mathf.Min(MaxHealth, CurrentHealth + regenAmount);
                OnHealthChanged?.Invoke(CurrentHealth, MaxHealth);
            }
        }

        public void TakeDamage(float amount)
        {
            if (IsDead || amount <= 0f)
                return;

            _regenTimer = 0f;
            // Health floors at 0, so overkill damage cannot push it negative.
            CurrentHealth = Mathf.Max(0f, CurrentHealth - amount);
            OnHealthChanged?.Invoke(CurrentHealth, MaxHealth);

            if (IsDead)
                OnDied?.Invoke();
            else
            {
                OnDamaged?.Invoke();
                _animator?.TriggerGetDamage();
            }
        }
    }
}
