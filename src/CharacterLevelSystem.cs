/*
 * Tracks level and experience. Advancing from level L costs L times expPerLevel, and any surplus
 * carries over. A class change sets the level and experience from the class and raises OnLevelUp
 * even when the level did not rise, which lets level listeners rescale their stats. The internal
 * increase and decrease methods jump levels directly, discard experience and also raise OnLevelUp.
 */
using System;
using UnityEngine;

namespace CuteRPGPack
{
    /// <summary>
    /// Character level system. Subscribes to IWeaponClassProvider and applies class-specific
    /// StartingLevel and StartingExp whenever the class changes.
    /// </summary>
    public class CharacterLevelSystem : MonoBehaviour, ICharacterLevel
    {
        [Header("Configuration")]
        [SerializeField] private int startingLevel = 1;
        [SerializeField] private int maxLevel = 100;
        [SerializeField] private int expPerLevel = 10;

        [Header("Effects")]
        [Tooltip("Level-up particle. Play On Awake must be disabled.")]
        [SerializeField] private ParticleSystem levelUpParticle;

        public int Level { get; private set; }
        public int CurrentExp { get; private set; }
        /// <summary>
        /// This is the experience still needed. At level 3 with expPerLevel 10 and 12 experience,
        /// it is 30 − 12 = 18.
        /// </summary>
        public int ExpToNextLevel => (Level * expPerLevel) - CurrentExp;

        public event Action<int> OnLevelUp;
        public event Action<int, int> OnExpChanged;

        private IWeaponClassProvider _classProvider;

        private void Awake()
        {
            // The inspector value is clamped into 1..maxLevel.
            Level = Mathf.Clamp(startingLevel, 1, maxLevel);
            CurrentExp = 0;
            _classProvider = GetComponent<IWeaponClassProvider>();
        }

        private void Start()
        {
            if (_classProvider != null)
                _classProvider.OnClassChanged += InitializeFromClass;
        }

        private void OnDestroy()
        {
            if (_classProvider != null)
                _classProvider.OnClassChanged -= InitializeFromClass;
        }

        private void InitializeFromClass(IWeaponClass weaponClass)
        {
            if (weaponClass == null) return;
            Level = Mathf.Clamp(weaponClass.StartingLevel, 1, maxLevel);
            // Negative starting experience becomes 0. No level-up check runs here, so experience
            // above the threshold is only applied on the next AddExperience.
            CurrentExp = Mathf.Max(0, weaponClass.StartingExp);
            // This fires even if the level is unchanged or lower, so health and energy rebuild
            // from the class's base values.
            OnLevelUp?.Invoke(Level);
            OnExpChanged?.Invoke(CurrentExp, ExpToNextLevel);
        }

        public void AddExperience(int amount)
        {
            // At the maximum level, experience is ignored entirely.
            if (amount <= 0 || Level >= maxLevel) return;

            CurrentExp += amount;
            CheckLevelUp();
            OnExpChanged?.Invoke(CurrentExp, ExpToNextLevel);
        }

        private void CheckLevelUp()
        {
            // The loop handles multi-level gains. From level 1 with expPerLevel 10, gaining 35
            // spends 10 (level 2, 25 left), then 20 (level 3, 5 left), then stops because 30 is
            // needed.
            while (Level < maxLevel && CurrentExp >= Level * expPerLevel)
            {
                CurrentExp -= Level * expPerLevel;
                Level++;
                PlayLevelUpEffect();
                OnLevelUp?.Invoke(Level);
                // Reaching the cap discards leftover experience.
                if (Level >= maxLevel) { CurrentExp = 0; return; }
            }
        }

        private void PlayLevelUpEffect()
        {
            if (levelUpParticle == null) return;
            // Stopping and clearing first restarts the effect from the beginning on rapid
            // consecutive level-ups.
            levelUpParticle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            levelUpParticle.Play();
        }

        internal void IncreaseLevel(int amount = 1)
        {
            // The level is capped at maxLevel, experience is reset and OnLevelUp is raised even
            // when the level did not change.
            Level = Mathf.Min(maxLevel, Level + amount);
            CurrentExp = 0;
            OnLevelUp?.Invoke(Level);
        }

        internal void DecreaseLevel(int amount = 1)
        {
            // The level is floored at 1, and the event named OnLevelUp is raised for decreases
            // too.
            Level = Mathf.Max(1, Level - amount);
            CurrentExp = 0;
            OnLevelUp?.Invoke(Level);
        }
    }
}
