/*
 * Tracks hit points through damage, healing, revival and delayed regen. MaxHealth is a base value
 * times a level multiplier from the StatScaler. The base is replaced by the weapon class's
 * starting health when the class changes, and each level-up rescales the maximum and refills
 * health. OnHealthChanged reports (current, max) after each change after Awake. OnDamaged reports
 * the requested hit amount. OnDied fires when a hit brings health to zero. Class and level events
 * are subscribed in Start and removed in OnDestroy.
 */
using System;
using UnityEngine;

namespace CuteRPGPack
{
    /// <summary>
    /// Character health system: MaxHealth comes from WeaponClass, scales with level.
    /// </summary>
    public class CharacterHealthSystem : MonoBehaviour, ICharacterHealth, IDamageable
    {
        [Header("Configuration")]
        [SerializeField] private float maxHealth = 100f;

        [SerializeField] StatScaler statScaler;

        [Header("Health Regen")]
        [Tooltip("Seconds after last hit before regen starts.")]
        [SerializeField] float regenDelay = 8f;
        [Tooltip("HP regen per second as fraction of max. 0.01 = 1%/s.")]
        [SerializeField] float regenPercent = 0.01f;

        /// <summary>
        /// This component exposes no dedicated hit point and always returns null.
        /// </summary>
        public Transform HitPoint => null;

        public float CurrentHealth { get; private set; }
        public float MaxHealth => maxHealth;
        /// <summary>
        /// TakeDamage clamps health at 0, so death is reached at exactly zero.
        /// </summary>
        public bool IsDead => CurrentHealth <= 0f;

        public event Action OnDied;
        public event Action<float, float> OnHealthChanged;
        public event Action<float> OnDamaged;

        private HitFlashEffect _hitFlash;
        private IWeaponClassProvider _classProvider;
        private ICharacterLevel _levelSystem;
        private float _baseHealth;
        private float _regenTimer;

        private void Awake()
        {
            // The unscaled base is kept apart from maxHealth so that each rescale multiplies the
            // original base rather than an already scaled value.
            _baseHealth = maxHealth;
            CurrentHealth = maxHealth;
            _hitFlash = GetComponent<HitFlashEffect>();
            _classProvider = GetComponent<IWeaponClassProvider>();
            _levelSystem = GetComponent<ICharacterLevel>();
        }

        private void Start()
        {
            if (_classProvider != null)
                _classProvider.OnClassChanged += InitializeFromClass;

            if (_levelSystem != null)
                _levelSystem.OnLevelUp += HandleLevelUp;
        }

        private void OnDestroy()
        {
            if (_classProvider != null)
                _classProvider.OnClassChanged -= InitializeFromClass;
            if (_levelSystem != null)
                _levelSystem.OnLevelUp -= HandleLevelUp;
        }

        void HandleLevelUp(int newLevel)
        {
            // A level-up refills health even when the character is dead, which makes IsDead false
            // again without going through Revive.
            maxHealth = ScaleHealth(newLevel);
            CurrentHealth = maxHealth;
            OnHealthChanged?.Invoke(CurrentHealth, MaxHealth);
        }

        void InitializeFromClass(IWeaponClass weaponClass)
        {
            if (weaponClass == null) return;
            _baseHealth = weaponClass.StartingHealth;
            // Without a level system the multiplier for level 1 is used.
            maxHealth = ScaleHealth(_levelSystem?.Level ?? 1);
            CurrentHealth = maxHealth;
            OnHealthChanged?.Invoke(CurrentHealth, MaxHealth);
        }

        float ScaleHealth(int level)
        {
            // This uses the scaler's general multiplier, and 1 when no scaler is assigned.
            float mult = statScaler != null ? statScaler.GetMultiplier(level) : 1f;
            return _baseHealth * mult;
        }

        void Update()
        {
            // Regen is suppressed while dead or full. Otherwise it starts after the delay passes
            // without a hit. With max 200 and 0.01 it restores 2 HP per second once 8 s have
            // passed.
            if (IsDead || CurrentHealth >= MaxHealth || regenPercent <= 0f) return;
            _regenTimer += Time.deltaTime;
            if (_regenTimer < regenDelay) return;
            float regen = MaxHealth * regenPercent * Time.deltaTime;
            CurrentHealth = Mathf.Min(MaxHealth, CurrentHealth + regen);
            OnHealthChanged?.Invoke(CurrentHealth, MaxHealth);
        }

        public void TakeDamage(float amount)
        {
            // Hits on a dead character are ignored, so OnDied is raised only once per death.
            if (IsDead || amount <= 0f) return;

            _regenTimer = 0f; // reset regen delay on hit
            CurrentHealth = Mathf.Max(0f, CurrentHealth - amount);
            OnHealthChanged?.Invoke(CurrentHealth, MaxHealth);
            // This receives the requested amount, not the amount actually removed. A 50 hit on 30
            // health leaves 0 and reports 50.
            OnDamaged?.Invoke(amount);

            if (IsDead)
                OnDied?.Invoke();
        }

        public void Heal(float amount)
        {
            // A dead character cannot be healed; Revive is required.
            if (IsDead || amount <= 0f) return;

            CurrentHealth = Mathf.Min(MaxHealth, CurrentHealth + amount);
            OnHealthChanged?.Invoke(CurrentHealth, MaxHealth);
        }

        public void Revive()
        {
            // Revive does not check IsDead, sets health to the current scaled maximum and leaves
            // the regen timer unchanged.
            CurrentHealth = maxHealth;
            OnHealthChanged?.Invoke(CurrentHealth, MaxHealth);
        }
    }
}
