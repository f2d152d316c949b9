/*
 * Keeps a pool of energy that UseEnergy spends and that RestoreEnergy and a delayed per-frame
 * regen refill. MaxEnergy is a base value times a level multiplier from the StatScaler. The base
 * starts as the inspector value and is replaced by the weapon class's starting energy whenever the
 * class changes. Each level-up rescales the maximum and refills the pool. Sibling components are
 * fetched in Awake, but events are subscribed in Start, so class or level events raised before
 * Start are not seen here.
 */
using System;
using UnityEngine;

namespace CuteRPGPack
{
    /// <summary>
    /// Character energy system: MaxEnergy scales with level using StatScaler.
    /// </summary>
    public class CharacterEnergySystem : MonoBehaviour, ICharacterEnergy
    {
        [Header("Configuration")]
        [SerializeField] private float maxEnergy = 100f;

        [SerializeField] StatScaler statScaler;

        [Header("Energy Regen")]
        [Tooltip("Seconds after last skill use before regen starts.")]
        [SerializeField] float regenDelay = 2f;
        [Tooltip("Energy regen per second as fraction of max. 0.05 = 5%/s.")]
        [SerializeField] float regenPercent = 0.05f;

        public float CurrentEnergy { get; private set; }
        public float MaxEnergy => maxEnergy;
        public event Action<float, float> OnEnergyChanged;

        float _regenTimer;
        float _baseEnergy;
        IWeaponClassProvider _classProvider;
        ICharacterLevel _levelSystem;

        private void Awake()
        {
            // The unscaled base is captured before maxEnergy is ever overwritten, so ScaleEnergy
            // always multiplies from the base and does not compound: with base 100, multipliers
            // 1.2 and then 1.5 give 120 and then 150, not 180.
            _baseEnergy = maxEnergy;
            CurrentEnergy = maxEnergy;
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
            // A level-up refills energy to the new maximum and restarts the regen delay.
            maxEnergy = ScaleEnergy(newLevel);
            CurrentEnergy = maxEnergy;
            _regenTimer = 0f;
            OnEnergyChanged?.Invoke(CurrentEnergy, MaxEnergy);
        }

        void InitializeFromClass(IWeaponClass weaponClass)
        {
            if (weaponClass == null) return;
            _baseEnergy = weaponClass.StartingEnergy;
            // Without a level system the multiplier for level 1 is used.
            maxEnergy = ScaleEnergy(_levelSystem?.Level ?? 1);
            CurrentEnergy = maxEnergy;
            _regenTimer = 0f;
            OnEnergyChanged?.Invoke(CurrentEnergy, MaxEnergy);
        }

        float ScaleEnergy(int level)
        {
            // With no scaler assigned the multiplier is 1, so the maximum equals the base.
            float mult = statScaler != null ? statScaler.GetEnergyMultiplier(level) : 1f;
            return _baseEnergy * mult;
        }

        void Update()
        {
            // Regen stops at full energy and does not advance the timer. The timer is reset only
            // by spending, leveling or a class change, so regen resumes without delay once energy
            // drops by other means.
            if (CurrentEnergy >= maxEnergy || regenPercent <= 0f) return;
            _regenTimer += Time.deltaTime;
            if (_regenTimer < regenDelay) return;
            // Regen adds a fixed fraction of max per second. With max 100 and 0.05 that is 5 per
            // second, or 0.1 in a 0.02 s frame, so an empty pool fills in 20 s after the 2 s
            // delay.
            RestoreEnergy(maxEnergy * regenPercent * Time.deltaTime);
        }

        public bool UseEnergy(float amount)
        {
            // A zero or negative cost succeeds without changing energy or raising the event.
            if (amount <= 0f) return true;
            // A cost larger than the current energy fails and changes nothing, including the regen
            // timer.
            if (CurrentEnergy < amount) return false;

            CurrentEnergy = Mathf.Max(0f, CurrentEnergy - amount);
            // Spending restarts the regen delay.
            _regenTimer = 0f;
            OnEnergyChanged?.Invoke(CurrentEnergy, MaxEnergy);
            return true;
        }

        public void RestoreEnergy(float amount)
        {
            if (amount <= 0f) return;

            // Restores are capped at the maximum, and the change event fires even when energy was
            // already full.
            CurrentEnergy = Mathf.Min(maxEnergy, CurrentEnergy + amount);
            OnEnergyChanged?.Invoke(CurrentEnergy, MaxEnergy);
        }
    }
}
