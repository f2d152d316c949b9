/*
 * Drives the player's face by passing numbered expression suffixes to CharacterCustomizer. Health,
 * level, energy, respawn and targeting events start short temporary expressions through
 * SetTemporary. It runs one coroutine at a time, which only an equal or higher priority can
 * replace: 1 for chatter and attacks, 2 for damage and low energy, 3 for level-up. Update tracks
 * the combat state and counts down to random chatter. Death and respawn set the face directly, and
 * TemporaryRoutine restores the idle, combat or worried face when a temporary one ends.
 */
using System.Collections;
using UnityEngine;

namespace CuteRPGPack
{
    public class PlayerExpressionHandler : MonoBehaviour
    {
        [Header("States")]
        [Min(1)]
        [SerializeField]
        private int defaultExpressionSuffix = 2;

        private static readonly int[] IdleRandomSuffixes = { 2, 7, 8, 14, 15, 16, 20 };

        [Min(1)]
        [SerializeField]
        private int combatExpressionSuffix = 9;

        private static readonly int[] CombatRandomSuffixes = { 5, 10, 12, 13 };

        [Header("Events")]
        [Min(1)]
        [SerializeField]
        private int levelUpExpressionSuffix = 20;

        /// <summary>
        /// Normal hits pick from this pool; a hit over 15% of max health picks from
        /// HeavyDamageSuffixes instead.
        /// </summary>
        private static readonly int[] DamageSuffixes = { 3, 5, 6, 10, 11 };
        private static readonly int[] HeavyDamageSuffixes = { 12, 13 };
    
        // 18 = dizzy body effect, 17 = KO body effect
        private const int SfxKO = 17;
        private const int SfxDizzy = 18;
        private const int SfxWorried = 3;
        private const int SfxFurious = 12;

        /// <summary>
        /// Thresholds are fractions of the maximum: with 0.2 and MaxHealth 100, a hit taken at 19
        /// health shows the dizzy face.
        /// </summary>
        [Header("Thresholds")]
        [Range(0.01f, 0.4f)]
        [SerializeField] 
        private float dizzyHpThreshold = 0.2f;

        [Range(0.01f, 0.4f)]
        [SerializeField] 
        private float dizzyEnergyThreshold = 0.2f;
        [Range(0.1f, 0.8f)]
        [SerializeField] 
        private float worriedHpThreshold = 0.5f;

        /// <summary>
        /// Looked up on the same GameObject; any of them may be missing, which only switches off
        /// the events it would feed.
        /// </summary>
        private CharacterCustomizer _customizer;
        private ICharacterHealth _health;
        private ICharacterLevel _levelSystem;
        private CharacterEnergySystem _energy;
        private PlayerRespawnSystem _respawn;
        private PlayerTargetingSystem _targeting;

        private Coroutine _expressionRoutine;

        // Priority of current temporary expression, state never overrides anything above 0
        private int _expressionPriority;

        private float _idleExpressionTimer;
        private float _lastEnergy;
        private bool _isDead;
        private bool _wasInCombat;

        private void Awake()
        {
            _customizer = GetComponent<CharacterCustomizer>();
            _health = GetComponent<ICharacterHealth>();
            _levelSystem = GetComponent<ICharacterLevel>();
            _energy = GetComponent<CharacterEnergySystem>();
            _respawn = GetComponent<PlayerRespawnSystem>();
            _targeting = GetComponent<PlayerTargetingSystem>();
        }

        private void Start()
        {
            if (_health != null)
            {
                _health.OnDamaged += HandleDamaged;
                _health.OnDied += HandleDied;
            }

            if (_levelSystem != null)
                _levelSystem.OnLevelUp += HandleLevelUp;

            if (_energy != null)
            {
                _lastEnergy = _energy.CurrentEnergy;
                _energy.OnEnergyChanged += HandleEnergyChanged;
            }

            if (_respawn != null)
                _respawn.OnRespawned += HandleRespawned;

            if (_targeting != null)
                _targeting.OnAttackRequested += HandleAttackRequested;

            _idleExpressionTimer = Random.Range(3f, 8f);
        }

        private void OnDestroy()
        {
            if (_health != null)
            {
                _health.OnDamaged -= HandleDamaged;
                _health.OnDied -= HandleDied;
            }

            if (_levelSystem != null)
                _levelSystem.OnLevelUp -= HandleLevelUp;

            if (_energy != null)
                _energy.OnEnergyChanged -= HandleEnergyChanged;

            if (_respawn != null)
                _respawn.OnRespawned -= HandleRespawned;

            if (_targeting != null)
                _targeting.OnAttackRequested -= HandleAttackRequested;
        }

        private void Update()
        {
            // While dead nothing here runs, so the KO face stays until HandleRespawned.
            if (_isDead) return;

            bool inCombat = _targeting != null && _targeting.CurrentTarget != null;

            // State transitions (priorities below 3 are interruptible)
            if (inCombat != _wasInCombat)
            {
                _wasInCombat = inCombat;
                // A level-up (priority 3) keeps playing; _wasInCombat is still updated, and
                // TemporaryRoutine picks the matching face when it ends.
                if (_expressionPriority < 3)
                {
                    CancelExpressionRoutine();
                    if (inCombat)
                    {
                        // With worriedHpThreshold 0.5, 40 of 100 health gives 0.4, so the worried
                        // face replaces the combat one.
                        bool lowHp = _health != null && _health.CurrentHealth / _health.MaxHealth < worriedHpThreshold;
                        SetSuffix(lowHp ? SfxWorried : combatExpressionSuffix);
                    }
                    else
                    {
                        SetSuffix(defaultExpressionSuffix);
                        _idleExpressionTimer = Random.Range(3f, 8f);
                    }
                }
            }

            // Random idle expression (coroutine occupies priority 1 during chatter)
            if (_expressionPriority == 0)
            {
                // The countdown freezes while any temporary expression holds priority, so the gap
                // between chatters counts from the end of the last one.
                _idleExpressionTimer -= Time.deltaTime;
                if (_idleExpressionTimer <= 0f)
                {
                    if (inCombat)
                    {
                        _idleExpressionTimer = Random.Range(5f, 15f);
                        SetTemporary(CombatRandomSuffixes[Random.Range(0, CombatRandomSuffixes.Length)], Random.Range(1f, 2.5f), 1);
                    }
                    else
                    {
                        _idleExpressionTimer = Random.Range(4f, 12f);
                        SetTemporary(IdleRandomSuffixes[Random.Range(0, IdleRandomSuffixes.Length)], Random.Range(1.5f, 3f), 1);
                    }
                }
            }
        }

        private void HandleDamaged(float amount)
        {
            if (_isDead) return;

            int suffix;
            // Low health beats hit size: at 15 of 100 health with threshold 0.2 even a 1-point hit
            // shows dizzy; otherwise 20 damage of 100 (0.2 > 0.15) picks a heavy-damage face.
            if (_health.CurrentHealth / _health.MaxHealth < dizzyHpThreshold)
                suffix = SfxDizzy;
            else if (amount / _health.MaxHealth > 0.15f)
                suffix = HeavyDamageSuffixes[Random.Range(0, HeavyDamageSuffixes.Length)];
            else
                suffix = DamageSuffixes[Random.Range(0, DamageSuffixes.Length)];

            // Overrides chatter and attacks for 1.5 seconds but is ignored during a level-up.
            SetTemporary(suffix, 1.5f, 2);
        }

        private void HandleDied()
        {
            // Set first so SetTemporary and the damage and energy handlers refuse new expressions
            // from here on.
            _isDead = true;
            // Cleared so the first Update after respawn sees a combat transition if a target is
            // still selected.
            _wasInCombat = false;
            CancelExpressionRoutine();
            SetSuffix(SfxKO);
        }

        private void HandleRespawned()
        {
            _isDead = false;
            _wasInCombat = false;
            _idleExpressionTimer = Random.Range(2f, 5f);
            CancelExpressionRoutine();
            SetSuffix(defaultExpressionSuffix);
        }

        private void HandleAttackRequested(IDamageable target)
        {
            // Same priority as chatter, so it replaces a running chatter and restarts on repeated
            // attack requests.
            SetTemporary(SfxFurious, 2f, 1);
        }

        private void HandleLevelUp(int newLevel)
        {
            // Only another level-up can replace this, and Update's combat transitions leave it
            // alone.
            SetTemporary(levelUpExpressionSuffix, 3f, 3);
        }

        private void HandleEnergyChanged(float current, float max)
        {
            if (_isDead) return;

            bool isDrain = current < _lastEnergy;
            _lastEnergy = current;

            // Only a drop into the low zone counts: with max 100 and threshold 0.2, going from 25
            // to 18 shows dizzy, while regenerating from 18 to 19 does not.
            if (isDrain && current / max < dizzyEnergyThreshold)
                SetTemporary(SfxDizzy, 2f, 2);
        }

        private void SetSuffix(int suffix)
        {
            // Leaves any running coroutine and its priority alone; when that routine ends it
            // overwrites this face.
            _customizer?.SetExpressionBySuffix(suffix);
        }

        // Plays a temporary expression; higher priority always wins, equal priority restarts the timer
        private void SetTemporary(int suffix, float duration, int priority)
        {
            if (_customizer == null || _isDead) return;
            // While a routine runs, lower priority is dropped; equal or higher cancels it and
            // starts over with the new duration.
            if (_expressionRoutine != null && priority < _expressionPriority) return;

            CancelExpressionRoutine();
            _expressionPriority = priority;
            _expressionRoutine = StartCoroutine(TemporaryRoutine(suffix, duration));
        }

        private IEnumerator TemporaryRoutine(int suffix, float duration)
        {
            _customizer.SetExpressionBySuffix(suffix);
            yield return new WaitForSeconds(duration);
            // Bookkeeping is cleared first so Update's idle countdown resumes even if no fallback
            // face is set below.
            _expressionRoutine = null;
            _expressionPriority = 0;

            if (_isDead) yield break;
            bool inCombat = _targeting != null && _targeting.CurrentTarget != null;
            bool lowHp = _health != null && _health.CurrentHealth / _health.MaxHealth < worriedHpThreshold;
            // Fallback order: worried when in combat with low health, the combat face when only in
            // combat, otherwise the default face.
            if (inCombat && lowHp) SetSuffix(SfxWorried);
            else SetSuffix(inCombat ? combatExpressionSuffix : defaultExpressionSuffix);
        }

        private void CancelExpressionRoutine()
        {
            if (_expressionRoutine == null) return;
            StopCoroutine(_expressionRoutine);
            _expressionRoutine = null;
            // Priority returns to 0 so a following SetTemporary or the idle countdown is not
            // blocked by the stopped expression.
            _expressionPriority = 0;
        }
    }
}
