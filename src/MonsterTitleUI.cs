/*
 * Shows a HUD block for the monster the player has selected: name with level, a difficulty label
 * and color, health bars, health numbers and a damage range. Start subscribes to the targeting
 * system and input provider on the PlayerIdentity object; each new selection subscribes to the
 * chosen IDamageable's health and death events after dropping the previous target's. Handlers only
 * set target values for alpha and health, and Update eases the canvas alpha and the displayed
 * health toward them, redrawing bars and text only when the shown health moved. Ground clicks,
 * deaths and invalid selections hide the block by fading it out.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CuteRPGPack
{
    /// <summary>
    /// Monster HUD title block. Subscribes to <see cref="PlayerTargetingSystem"/> and
    /// displays the selected monster's name, fading in/out and draining its health bars.
    /// </summary>
    public class MonsterTitleUI : MonoBehaviour
    {
        // ── Inspector ─────────────────────────────────────────────────────

        [Header("References")]
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private TMP_Text    nameText;
        [Tooltip("Optional: shows difficulty label. Can be null.")]
        [SerializeField] private TMP_Text    difficultyText;

        [Header("Difficulty Colors")]
        [SerializeField] private Color colorRed    = new Color(1.0f, 0.2f,  0.2f);
        [SerializeField] private Color colorOrange = new Color(1.0f, 0.5f,  0.0f);
        [SerializeField] private Color colorYellow = new Color(1.0f, 0.85f, 0.0f);
        [SerializeField] private Color colorGreen  = new Color(0.4f, 1.0f,  0.4f);
        [SerializeField] private Color colorBlue   = new Color(0.4f, 0.7f,  1.0f);
        [Tooltip("Fixed color for boss tier monsters.")]
        [SerializeField] private Color colorBoss   = new Color(0.7f, 0.2f,  1.0f);

        [Header("Difficulty Thresholds")]
        [Tooltip("Monster level delta for Red (Incredibly Tough).")]
        [SerializeField] private int thresholdRed    =  10;
        [Tooltip("Monster level delta for Orange (Very Tough).")]
        [SerializeField] private int thresholdOrange =  5;
        [Tooltip("Monster level delta for Yellow (Tough).")]
        [SerializeField] private int thresholdYellow =  1;
        [Tooltip("Monster level delta for Blue (Easy Prey).")]
        [SerializeField] private int thresholdBlue   = -3;

        [Header("Fade")]
        [SerializeField] private float fadeInSpeed   = 6f;
        /// <summary>
        /// Lerp factors per second; Update uses the fade-in speed whenever alpha is below its
        /// target.
        /// </summary>
        [SerializeField] private float fadeOutSpeed  = 3f;
        [SerializeField] [Range(0f, 1f)]
        private float visibleAlpha = 200f / 255f;

        [SerializeField] private Transform healthBarsParent;
        [Header("Health Bars")]
        [Tooltip("Lerp speed for bar animation (value-independent). 15 = snappy, 5 = slow.")]
        [SerializeField] private float healthDrainSpeed = 15f;
        [Tooltip("Optional: shows HP value e.g. '1500 / 1500'.")]
        [SerializeField] private TMP_Text healthValueText;
        [Tooltip("Optional: shows damage range e.g. '37 - 90'.")]
        [SerializeField] private TMP_Text attackValueText;

        // ── Private state ────────────────────────────────────────────────

        [SerializeField] private StatScaler statScaler;

        private PlayerTargetingSystem _targeting;
        private IInputProvider        _input;
        /// <summary>
        /// The only monster whose events are subscribed; UnsubscribeFromTarget clears it.
        /// </summary>
        private IDamageable           _currentTarget;
        private CharacterLevelSystem  _playerLevel;
        private Image[]               _bars;
        private float                 _displayedHealth;
        private float                 _targetHealth;
        private float                 _maxHealth;
        /// <summary>
        /// Desired canvas alpha; Show and Hide set only this value, and Update performs the fade.
        /// </summary>
        private float                 _alphaTarget;

        // ── MonoBehaviour ────────────────────────────────────────────────

        private void Awake()
        {
            // Starts fully transparent so nothing is visible before the first selection.
            if (canvasGroup != null) canvasGroup.alpha = 0f;
            _alphaTarget = 0f;

            if (healthBarsParent != null)
            {
                // One Image per child, in child order; children without an Image leave null
                // entries, which RefreshBars skips.
                _bars = new Image[healthBarsParent.childCount];
                for (int i = 0; i < healthBarsParent.childCount; i++)
                    _bars[i] = healthBarsParent.GetChild(i).GetComponent<Image>();
            }
            else
            {
                _bars = Array.Empty<Image>();
            }

            _displayedHealth = 0f;
            _targetHealth    = 0f;
            // Zero health against a max of 1 means any redraw before the first selection draws
            // empty bars.
            _maxHealth       = 1f;
        }

        private void Start()
        {
            if (_bars.Length == 0)
                Debug.LogWarning("[MonsterTitleUI] No health bars found. Assign Health Bars Parent.", this);

            PlayerIdentity pi = PlayerIdentity.Instance;
            _playerLevel = pi != null ? pi.GetComponent<CharacterLevelSystem>() : null;
            _targeting   = pi != null ? pi.GetComponent<PlayerTargetingSystem>() : null;

            if (_targeting != null)
            {
                _targeting.OnTargetSelected += HandleTargetSelected;
                // The input provider is looked up only when targeting exists, so ground clicks
                // hide the block only in that case.
                _input = pi != null ? pi.GetComponent<IInputProvider>() : null;
                if (_input != null)  _input.OnGroundClickRequested += HandleGroundClick;
            }
            else
            {
                Debug.LogWarning(
                    "[MonsterTitleUI] PlayerTargetingSystem not found. Is PlayerIdentity assigned?", this);
            }
        }

        private void OnDestroy()
        {
            if (_targeting != null) _targeting.OnTargetSelected -= HandleTargetSelected;
            if (_input     != null) _input.OnGroundClickRequested -= HandleGroundClick;
            // Also drops the subscription to the current monster's events.
            UnsubscribeFromTarget();
        }

        private void Update()
        {
            // Canvas group fade: in fast, out slow
            if (canvasGroup != null)
            {
                // With the defaults the block fades in twice as fast as it fades out (6 vs 3).
                float speed = canvasGroup.alpha < _alphaTarget ? fadeInSpeed : fadeOutSpeed;
                canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, _alphaTarget, Time.deltaTime * speed);
            }

            // Health bar animation (speed-based, value-independent)
            float prevDisplayed  = _displayedHealth;
            _displayedHealth = Mathf.Lerp(_displayedHealth, _targetHealth, healthDrainSpeed * Time.deltaTime);
            // Lerp alone only approaches the target asymptotically, so the displayed value snaps
            // once it is within 0.01. Example: a gap of 100 at speed 15 and deltaTime 0.016 closes
            // 24, leaving 76.
            if (Mathf.Abs(_displayedHealth - _targetHealth) < 0.01f)
                _displayedHealth = _targetHealth;
            // Bars and text are redrawn only on frames where the shown value moved.
            if (!Mathf.Approximately(prevDisplayed, _displayedHealth))
            {
                RefreshBars();
                RefreshHealthText(_displayedHealth, _maxHealth);
            }
        }

        // ── Event handlers ───────────────────────────────────────────────

        private void HandleTargetSelected(Transform targetTransform)
        {
            // A cleared selection, a target without IDamageable, or a dead target all hide the
            // block.
            if (targetTransform == null) { Hide(); return; }

            IDamageable d = targetTransform.GetComponent<IDamageable>();
            if (d == null || d.IsDead) { Hide(); return; }

            // Reselecting the same monster keeps its subscriptions and does not reset the
            // displayed health, so a running drain continues.
            bool isNew = _currentTarget != d;
            if (isNew)
            {
                UnsubscribeFromTarget();
                _currentTarget = d;
                _currentTarget.OnHealthChanged += HandleHealthChanged;
                _currentTarget.OnDied          += HandleTargetDied;
            }

            MonsterController mc = targetTransform.GetComponent<MonsterController>();
            string baseName = targetTransform.GetComponent<INameable>()?.DisplayName ?? string.Empty;

            if (mc != null)
            {
                // Missing monster data or a missing player level system both fall back to level 1.
                // Example: monster 12 vs player 10 gives diff 2, shown as "Tough" in yellow.
                int monsterLevel = mc.Data?.MonsterLevel ?? 1;
                int playerLevel  = _playerLevel?.Level   ?? 1;
                int diff         = monsterLevel - playerLevel;
                bool isBoss      = mc.Data?.MonsterTier == MonsterTier.Boss;

                Color diffColor  = isBoss ? colorBoss : GetDifficultyColor(diff);
                string diffLabel = isBoss ? "Boss"    : GetDifficultyLabel(diff);

                if (nameText != null)
                {
                    nameText.text  = $"{baseName}  Lv.{monsterLevel}";
                    nameText.color = diffColor;
                }
                if (difficultyText != null)
                {
                    difficultyText.text  = diffLabel;
                    difficultyText.color = diffColor;
                }
            }
            else
            {
                // Targets without a MonsterController show a plain white name with no level and an
                // empty difficulty label.
                if (nameText != null)   { nameText.text = baseName; nameText.color = Color.white; }
                if (difficultyText != null) difficultyText.text = string.Empty;
            }

            _maxHealth     = _currentTarget.MaxHealth;
            _targetHealth  = _currentTarget.CurrentHealth;
            // For a new target the displayed health jumps to the current value, so the bar does
            // not animate from the previous monster's health.
            if (isNew)
                _displayedHealth = _targetHealth;

            RefreshBars();
            // Text shows the actual health at once; Update then rewrites it from the displayed
            // value while the bar moves.
            RefreshHealthText(_currentTarget.CurrentHealth, _currentTarget.MaxHealth);
            if (mc != null) RefreshAttackText(mc.Data);
            Show();
        }

        private void HandleHealthChanged(float current, float max)
        {
            _maxHealth    = max;
            _targetHealth = current;
        }

        private void HandleTargetDied()
        {
            // The bar drains to empty while the block fades; the subscription remains until
            // another selection or OnDestroy.
            _targetHealth = 0f;
            Hide();
        }

        private void HandleGroundClick(Ray _) => Hide();

        // ── Bar helpers ──────────────────────────────────────────────────

        /// <summary>Distributes displayed HP across segmented bar images.</summary>
        private void RefreshBars()
        {
            // Example: max 1500 over 10 bars gives 150 per bar; at 1000 HP bars 0–5 are full
            // (900), bar 6 gets 100/150 ≈ 0.67, and the rest get 0.
            if (_bars.Length == 0 || _maxHealth <= 0f) return;
            float segment = _maxHealth / _bars.Length;
            for (int i = 0; i < _bars.Length; i++)
            {
                if (_bars[i] == null) continue;
                float fillInSegment = Mathf.Clamp(_displayedHealth - i * segment, 0f, segment);
                float alpha = fillInSegment / segment;
                var c = _bars[i].color; c.a = alpha; _bars[i].color = c;
            }
        }

        // ── Difficulty ───────────────────────────────────────────────────

        private Color GetDifficultyColor(int diff)
        {
            if (diff >= thresholdRed)    return colorRed;
            if (diff >= thresholdOrange) return colorOrange;
            if (diff >= thresholdYellow) return colorYellow;
            if (diff >= thresholdBlue)   return colorGreen;
            return colorBlue;
        }

        private string GetDifficultyLabel(int diff)
        {
            if (diff >= thresholdRed)    return "Incredibly Tough";
            if (diff >= thresholdOrange) return "Very Tough";
            if (diff >= thresholdYellow) return "Tough";
            if (diff >= thresholdBlue)   return "Decent Challenge";
            return "Easy Prey";
        }

        private void RefreshHealthText(float current, float max)
        {
            if (healthValueText == null) return;
            // Ceiling on the current value means a fractional remainder such as 0.3 shows as 1,
            // not 0.
            healthValueText.text = $"{Mathf.CeilToInt(current)} / {Mathf.RoundToInt(max)}";
        }

        private void RefreshAttackText(IMonsterData data)
        {
            if (attackValueText == null || data == null) return;
            float levelMult = statScaler != null ? statScaler.GetMultiplier(data.MonsterLevel) : 1f;
            float tierMult = statScaler != null ? statScaler.GetTierMultipliers(data.MonsterTier).damage : 1f;
            // Example: damage 10–20, level multiplier 1.5, tier damage 2 and power override 1 give
            // a total of 3 and the text "30 - 60". Without a statScaler both multipliers are 1.
            float total   = levelMult * tierMult * data.PowerOverride;
            int min = Mathf.RoundToInt(data.MinDamage * total);
            int max = Mathf.RoundToInt(data.MaxDamage * total);
            attackValueText.text = $"{min} - {max}";
        }

        // ── Helpers ──────────────────────────────────────────────────────

        private void Show() => _alphaTarget = visibleAlpha;
        private void Hide() => _alphaTarget = 0f;

        private void UnsubscribeFromTarget()
        {
            // Does nothing when no target is held.
            if (_currentTarget == null) return;
            _currentTarget.OnHealthChanged -= HandleHealthChanged;
            _currentTarget.OnDied          -= HandleTargetDied;
            _currentTarget = null;
        }
    }
}
