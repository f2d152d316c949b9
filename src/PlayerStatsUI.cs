/*
 * Shows the player's health and energy as segmented bars with optional numeric text, plus the
 * current weapon class's damage range scaled by level. Start looks up the health, energy, level
 * and weapon-class components on the PlayerIdentity object, subscribes to their events and draws
 * the starting values without animating. Change events only store targets and maxima; Update runs
 * Animate for each meter, which eases the displayed value, redraws the bars and reports whether it
 * moved, so the text is rewritten only then. Attack text is recomputed when the class changes and
 * on each level-up.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CuteRPGPack
{
    /// <summary>
    /// Animates player health, energy and displays current attack power.
    /// Speed-based lerp — value-independent.
    /// </summary>
    public class PlayerStatsUI : MonoBehaviour
    {
        // ── Inspector ─────────────────────────────────────────────────────

        [Header("Health Bars")]
        [SerializeField] private Transform healthBarsParent;
        [Tooltip("Lerp speed for bar animation (value-independent). 15 = snappy, 5 = slow.")]
        [SerializeField] private float healthDrainSpeed = 15f;
        [Tooltip("Optional: shows HP value e.g. '120 / 240'.")]
        [SerializeField] private TMP_Text healthValueText;

        [Header("Energy Bars")]
        [SerializeField] private Transform energyBarsParent;
        [Tooltip("Lerp speed for bar animation (value-independent). 15 = snappy, 5 = slow.")]
        [SerializeField] private float energyDrainSpeed = 15f;
        [Tooltip("Optional: shows energy value e.g. '80 / 160'.")]
        [SerializeField] private TMP_Text energyValueText;

        [Header("Attack Power")]
        [Tooltip("Optional: shows damage range e.g. '12 - 22'.")]
        [SerializeField] private TMP_Text attackValueText;
        [SerializeField] private StatScaler statScaler;

        // ── Private state ────────────────────────────────────────────────

        private float _maxHealth = 1f;
        private float _maxEnergy = 1f;

        /// <summary>
        /// Filled in Awake and never null; empty when the matching parent is unassigned.
        /// </summary>
        private Image[] _healthBars;
        private Image[] _energyBars;

        private float _displayedHealth;
        private float _targetHealth;
        private float _displayedEnergy;
        private float _targetEnergy;

        private ICharacterHealth    _health;
        private ICharacterEnergy    _energy;
        private IWeaponClassProvider _classProvider;
        private ICharacterLevel     _levelSystem;
        /// <summary>
        /// Source of MinDamage and MaxDamage for the attack text; while null, RefreshAttackText
        /// leaves the text unchanged.
        /// </summary>
        private IWeaponClass        _currentClass;

        // ── MonoBehaviour ────────────────────────────────────────────────

        private void Awake()
        {
            // Collected in Awake so Start's initial RefreshBars calls have arrays to draw into.
            _healthBars = CollectBars(healthBarsParent);
            _energyBars = CollectBars(energyBarsParent);
        }

        private void Start()
        {
            PlayerIdentity pi = PlayerIdentity.Instance;
            _health        = pi != null ? pi.GetComponent<CharacterHealthSystem>()  : null;
            _energy        = pi != null ? pi.GetComponent<CharacterEnergySystem>()  : null;
            _levelSystem   = pi != null ? pi.GetComponent<CharacterLevelSystem>()   : null;
            _classProvider = pi != null ? pi.GetComponent<IWeaponClassProvider>()   : null;

            if (_health != null)
            {
                _health.OnHealthChanged += HandleHealthChanged;
                _maxHealth = _health.MaxHealth;
                // Displayed and target are set together so the bars start at the real value with
                // no fill animation.
                _displayedHealth = _targetHealth = _health.CurrentHealth;
                RefreshBars(_healthBars, _displayedHealth, _maxHealth);
                RefreshHealthText(_health.CurrentHealth, _health.MaxHealth);
            }

            if (_energy != null)
            {
                _energy.OnEnergyChanged += HandleEnergyChanged;
                _maxEnergy = _energy.MaxEnergy;
                _displayedEnergy = _targetEnergy = _energy.CurrentEnergy;
                RefreshBars(_energyBars, _displayedEnergy, _maxEnergy);
                RefreshEnergyText(_energy.CurrentEnergy, _energy.MaxEnergy);
            }

            if (_classProvider != null)
            {
                _classProvider.OnClassChanged += HandleClassChanged;
                _currentClass = _classProvider.Current;
                RefreshAttackText();
            }

            // A level-up only matters here through the attack multiplier; health and energy arrive
            // through their own events.
            if (_levelSystem != null)
                _levelSystem.OnLevelUp += HandleLevelUp;
        }

        private void OnDestroy()
        {
            if (_health        != null) _health.OnHealthChanged -= HandleHealthChanged;
            if (_energy        != null) _energy.OnEnergyChanged -= HandleEnergyChanged;
            if (_classProvider != null) _classProvider.OnClassChanged -= HandleClassChanged;
            if (_levelSystem   != null) _levelSystem.OnLevelUp -= HandleLevelUp;
        }

        private void Update()
        {
            bool healthChanged = Animate(ref _displayedHealth, _targetHealth,
                healthDrainSpeed, _healthBars, _maxHealth);
            bool energyChanged = Animate(ref _displayedEnergy, _targetEnergy,
                energyDrainSpeed, _energyBars, _maxEnergy);

            // Text follows the displayed value, so the numbers count along with the bar instead of
            // jumping.
            if (healthChanged) RefreshHealthText(_displayedHealth, _maxHealth);
            if (energyChanged) RefreshEnergyText(_displayedEnergy, _maxEnergy);
        }

        // ── Event handlers ───────────────────────────────────────────────

        private void HandleHealthChanged(float current, float max)
        {
            _maxHealth    = max;
            _targetHealth = current;
        }

        private void HandleEnergyChanged(float current, float max)
        {
            _maxEnergy    = max;
            _targetEnergy = current;
        }

        private void HandleClassChanged(IWeaponClass weaponClass)
        {
            _currentClass = weaponClass;
            RefreshAttackText();
        }

        private void HandleLevelUp(int level) => RefreshAttackText();

        private void RefreshHealthText(float current, float max)
        {
            if (healthValueText == null) return;
            // Ceiling on current keeps a fractional remainder visible, so 0.4 shows as 1.
            healthValueText.text = $"{Mathf.CeilToInt(current)} / {Mathf.RoundToInt(max)}";
        }

        private void RefreshEnergyText(float current, float max)
        {
            if (energyValueText == null) return;
            energyValueText.text = $"{Mathf.CeilToInt(current)} / {Mathf.RoundToInt(max)}";
        }

        private void RefreshAttackText()
        {
            if (attackValueText == null || _currentClass == null) return;
            // A missing level system counts as level 1, and a missing statScaler as multiplier 1.
            // Example: class damage 12–22 with a level multiplier of 1.5 gives "18 - 33".
            int level = _levelSystem?.Level ?? 1;
            float levelMult = statScaler != null ? statScaler.GetMultiplier(level) : 1f;
            int min = Mathf.RoundToInt(_currentClass.MinDamage * levelMult);
            int max = Mathf.RoundToInt(_currentClass.MaxDamage * levelMult);
            attackValueText.text = $"{min} - {max}";
        }

        // ── Bar helpers ──────────────────────────────────────────────────

        /// <summary>
        /// Lerp-animates displayed toward target regardless of value magnitude.
        /// Returns true when the displayed value changed this frame.
        /// </summary>
        /// <returns>True if the displayed value moved this frame.</returns>
        private static bool Animate(ref float displayed, float target, float speed,
            Image[] bars, float max)
        {
            // Returns early while settled, so nothing is redrawn.
            if (Mathf.Approximately(displayed, target)) return false;
            displayed = Mathf.Lerp(displayed, target, speed * Time.deltaTime);
            // Snaps to the target once within 0.01, since Lerp alone never quite reaches it.
            if (Mathf.Abs(displayed - target) < 0.01f) displayed = target;
            RefreshBars(bars, displayed, max);
            return true;
        }

        /// <summary>Distributes displayed value across segmented bar images.</summary>
        private static void RefreshBars(Image[] bars, float displayed, float max)
        {
            if (bars.Length == 0 || max <= 0f) return;
            // Example: max 240 over 8 bars gives 30 per bar; displayed 120 fills bars 0–3 and
            // leaves 4–7 at alpha 0, while 135 gives bar 4 an alpha of 15/30 = 0.5.
            float segment = max / bars.Length;
            for (int i = 0; i < bars.Length; i++)
            {
                if (bars[i] == null) continue;
                float segFill = Mathf.Clamp(displayed - i * segment, 0f, segment);
                float alpha   = segFill / segment;
                var c = bars[i].color; c.a = alpha; bars[i].color = c;
            }
        }

        private static Image[] CollectBars(Transform parent)
        {
            // Children without an Image leave null entries, which RefreshBars skips.
            if (parent == null) return Array.Empty<Image>();
            Image[] result = new Image[parent.childCount];
            for (int i = 0; i < parent.childCount; i++)
                result[i] = parent.GetChild(i).GetComponent<Image>();
            return result;
        }
    }
}
