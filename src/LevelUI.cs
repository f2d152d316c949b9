/*
 * Shows the player's level number and an experience meter made of segmented bar images, driven by
 * events from the level system on the PlayerIdentity instance. Experience events only set a target
 * fill fraction; Update moves the displayed fraction toward it at a fixed rate, redraws segment
 * alphas and punches each segment whose upper edge the fill has just passed. A level-up snaps the
 * meter to empty, sets and pops the level text, and asks the hero menu for weapon or armor
 * upgrades on interval levels. Awake collects the bars, and Start and Update both depend on those
 * arrays existing.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CuteRPGPack
{
    public class LevelUI : MonoBehaviour
    {
        [Header("Level Text")]
        [SerializeField] private TMP_Text levelText;
        [SerializeField] private float popScale    = 1.45f;
        [SerializeField] private float popDuration = 0.22f;

        [Header("Exp Bars")]
        [SerializeField] private Transform expBarsParent;
        /// <summary>
        /// Fill rate in normalized units per second, so at 0.9 an empty meter fills completely in
        /// about 1.1 seconds.
        /// </summary>
        [SerializeField] private float expFillSpeed = 0.9f;

        [Header("Bar Punch")]
        [SerializeField] private float barPunchScale    = 1.25f;
        [SerializeField] private float barPunchDuration = 0.14f;

        [Header("Upgrades")]
        [Tooltip("Weapon upgrade every N levels.")]
        [SerializeField] private int weaponUpgradeInterval = 5;
        [SerializeField] private int armorUpgradeInterval  = 10;
        [Tooltip("Level at which max equipment is reached.")]
        [SerializeField] private int maxLevel = 100;

        /// <summary>
        /// Parallel arrays indexed by child order under expBarsParent, where entry i of each refers
        /// to the same bar; _bars entries are null for children without an Image.
        /// </summary>
        private Image[]     _bars;
        private Transform[] _barTransforms;
        private Vector3[]   _barOriginalScales;
        private Coroutine[] _barPunchRoutines;

        /// <summary>
        /// Fill fractions in 0..1: the displayed one is what is drawn, the target one is what the
        /// last experience event asked for.
        /// </summary>
        private float _displayedNorm;
        private float _targetNorm;
        /// <summary>
        /// Experience span of the current level (earned plus still needed), used as the divisor for
        /// the fill fraction.
        /// </summary>
        private float _maxExpForLevel = 1f;

        private ICharacterLevel _level;
        private HeroMenuController _heroMenu;
        private Coroutine _levelPopRoutine;
        private Vector3 _levelTextOriginalScale;

        private void Awake() => CollectBars();

        private void Start()
        {
            // Captured once so every pop returns to the authored scale, even after an interrupted
            // pop.
            _levelTextOriginalScale = levelText != null ? levelText.transform.localScale : Vector3.one;
            _level = PlayerIdentity.Instance != null
                ? PlayerIdentity.Instance.GetComponent<CharacterLevelSystem>()
                : null;
            _heroMenu = FindAnyObjectByType<HeroMenuController>();

            if (_level != null)
            {
                _level.OnLevelUp  += HandleLevelUp;
                _level.OnExpChanged += HandleExpChanged;

                // Example: 30 earned and 70 still needed gives a span of 100 and a starting
                // fraction of 0.3; displayed is set equal so the meter appears already filled,
                // without animating.
                _maxExpForLevel = _level.CurrentExp + _level.ExpToNextLevel;
                _targetNorm   = _maxExpForLevel > 0 ? _level.CurrentExp / _maxExpForLevel : 0f;
                _displayedNorm = _targetNorm;

                if (levelText != null)
                    levelText.text = _level.Level.ToString();

                RefreshBars(_displayedNorm);
            }
        }

        private void OnDestroy()
        {
            // Nothing was subscribed if Start found no level system.
            if (_level == null) return;
            _level.OnLevelUp  -= HandleLevelUp;
            _level.OnExpChanged -= HandleExpChanged;
        }

        private void Update()
        {
            if (Mathf.Approximately(_displayedNorm, _targetNorm)) return;

            float prev = _displayedNorm;
            _displayedNorm = Mathf.MoveTowards(_displayedNorm, _targetNorm, expFillSpeed * Time.deltaTime);
            RefreshBars(_displayedNorm);
            // The pre-step value is passed so only boundaries crossed during this step punch.
            CheckBarPunches(prev, _displayedNorm);
        }

        // ── Events ───────────────────────────────────────────────────────

        private void HandleExpChanged(int current, int toNext)
        {
            // The divisor is a float, so current / span is a fractional division even though both
            // event arguments are ints.
            _maxExpForLevel = current + toNext;
            _targetNorm   = _maxExpForLevel > 0 ? current / _maxExpForLevel : 0f;
        }

        private void HandleLevelUp(int newLevel)
        {
            // Only the displayed fill resets; the target keeps its last value, so Update refills
            // the meter from empty toward it.
            _displayedNorm = 0f;
            RefreshBars(0f);

            if (levelText != null)
            {
                levelText.text = newLevel.ToString();
                // Stopping a running pop keeps two routines from scaling the text at once.
                if (_levelPopRoutine != null) StopCoroutine(_levelPopRoutine);
                _levelPopRoutine = StartCoroutine(PopRoutine(levelText.transform));
            }

            if (_heroMenu != null)
            {
                // With the defaults, level 10 is a multiple of both 5 and 10, so weapon and armor
                // both upgrade; level 15 upgrades only the weapon.
                if (newLevel % weaponUpgradeInterval == 0)
                    _heroMenu.UpgradeWeapon(newLevel, maxLevel);
                if (newLevel % armorUpgradeInterval == 0)
                    _heroMenu.UpgradeArmor(newLevel, maxLevel);
            }
        }

        // ── Bar helpers ──────────────────────────────────────────────────

        /// <summary>Distributes a [0,1] fill value across the segmented bars.</summary>
        private void RefreshBars(float normValue)
        {
            if (_bars.Length == 0) return;

            float segment = 1f / _bars.Length;
            for (int i = 0; i < _bars.Length; i++)
            {
                if (_bars[i] == null) continue;
                // Example: 5 bars make segments of 0.2; at 0.5, bars 0 and 1 get alpha 1, bar 2
                // gets (0.5 - 0.4) / 0.2 = 0.5, and bars 3 and 4 get 0.
                float alpha = Mathf.Clamp01((normValue - i * segment) / segment);
                var c = _bars[i].color; c.a = alpha; _bars[i].color = c;
            }
        }

        /// <summary>Detects segment boundaries crossed this frame and fires punches.</summary>
        private void CheckBarPunches(float prev, float curr)
        {
            // Only upward crossings punch, because prev must be below the boundary and curr at or
            // above it, so draining never punches. Example: with 5 bars, moving from 0.35 to 0.42
            // passes 0.4 and punches bar 1. With no bars the loop does not run.
            float segment = 1f / _bars.Length;
            for (int i = 0; i < _bars.Length; i++)
            {
                float boundary = (i + 1) * segment;
                if (prev < boundary && curr >= boundary)
                    TriggerBarPunch(i);
            }
        }

        private void TriggerBarPunch(int index)
        {
            if (index >= _barTransforms.Length) return;
            // A new punch on the same bar replaces the old one; because the routine scales from
            // the stored original rather than the current scale, an interrupted punch leaves no
            // drift.
            if (_barPunchRoutines[index] != null) StopCoroutine(_barPunchRoutines[index]);
            _barPunchRoutines[index] = StartCoroutine(BarPunchRoutine(index));
        }

        private IEnumerator BarPunchRoutine(int index)
        {
            Transform t       = _barTransforms[index];
            Vector3   original = _barOriginalScales[index];
            Vector3   punched  = original * barPunchScale;
            float     half     = barPunchDuration * 0.5f;

            float elapsed = 0f;
            // The first half grows and the second half shrinks; Lerp clamps its t, so the last
            // frame's overshoot is harmless, and the final assignment restores the exact original.
            while (elapsed < half)
            {
                elapsed += Time.deltaTime;
                t.localScale = Vector3.Lerp(original, punched, elapsed / half);
                yield return null;
            }
            elapsed = 0f;
            while (elapsed < half)
            {
                elapsed += Time.deltaTime;
                t.localScale = Vector3.Lerp(punched, original, elapsed / half);
                yield return null;
            }
            t.localScale = original;
        }

        // ── Level text pop ───────────────────────────────────────────────

        private IEnumerator PopRoutine(Transform t)
        {
            // Snaps back to the original first, in case a previous pop was stopped partway.
            t.localScale = _levelTextOriginalScale;
            Vector3 original = _levelTextOriginalScale;
            Vector3 big      = original * popScale;
            float   half     = popDuration * 0.5f;

            float elapsed = 0f;
            while (elapsed < half)
            {
                elapsed += Time.deltaTime;
                t.localScale = Vector3.Lerp(original, big, elapsed / half);
                yield return null;
            }
            elapsed = 0f;
            while (elapsed < half)
            {
                elapsed += Time.deltaTime;
                t.localScale = Vector3.Lerp(big, original, elapsed / half);
                yield return null;
            }
            t.localScale = original;
        }

        // ── Bar collection ───────────────────────────────────────────────

        private void CollectBars()
        {
            // Empty arrays keep every loop and Length check working when no parent is assigned.
            if (expBarsParent == null)
            {
                _bars = Array.Empty<Image>();
                _barTransforms = Array.Empty<Transform>();
                _barOriginalScales = Array.Empty<Vector3>();
                _barPunchRoutines = Array.Empty<Coroutine>();
                return;
            }
            // Each child is one segment in hierarchy order; scales are recorded here, before any
            // punch can change them.
            int n = expBarsParent.childCount;
            _bars = new Image[n];
            _barTransforms = new Transform[n];
            _barOriginalScales = new Vector3[n];
            _barPunchRoutines = new Coroutine[n];
            for (int i = 0; i < n; i++)
            {
                Transform child = expBarsParent.GetChild(i);
                _bars[i] = child.GetComponent<Image>();
                _barTransforms[i] = child;
                _barOriginalScales[i] = child.localScale;
            }
        }
    }
}
