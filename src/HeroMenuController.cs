/*
 * Drives a character-customization menu by turning UI images into clickable controls that call a
 * CharacterCustomizer, and keeps selection highlights, level labels and section toggles in step
 * with its state. Start sets the toggle sections, initializes the customizer, attaches UIFeedback
 * components, registers click closures and then refreshes the displays, in that order. Picking a
 * class may also apply a suggested armor type, unless the user already chose armor by hand while
 * that class was current. NPC mode is entered by the NPC arrows or toggle, and weapon, armor and
 * class actions leave it and restore the highlights. A level change that alters a displayed level
 * plays a scale pop on its TMP label, restarting any pop already running.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;

namespace CuteRPGPack
{
    public class HeroMenuController : MonoBehaviour
    {
        [Header("Character")]
        [SerializeField] private CharacterCustomizer customizer;

        [Header("Starting State")]
        [SerializeField] private WeaponClassData startingClass;
        [SerializeField] private ArmorType startingArmorType;
        /// <summary>
        /// One-based; the armor arrows cycle this value through 1..ArmorLevelCount.
        /// </summary>
        [SerializeField] private int startingArmorLevel = 1;
        [SerializeField] private CharacterGender startingGender;

        [Header("Classes")]
        [Tooltip("Add one class per row. Extendable to any number of classes including Wizard.")]
        [SerializeField] private List<ClassEntry> classes = new List<ClassEntry>();

        [Header("Armor Type Icons")]
        [SerializeField] private Image heavyArmorIcon;
        [SerializeField] private Image lightArmorIcon;
        [SerializeField] private Image robeIcon;

        [Header("Weapon Navigation")]
        [SerializeField] private Image weaponLevelRArrow;
        [SerializeField] private Image weaponLevelLArrow;

        [Header("Armor Level Navigation")]
        [SerializeField] private Image protectorLevelRArrow;
        [SerializeField] private Image protectorLevelLArrow;

        [Header("Gender")]
        [SerializeField] private Image genderChangeArrow;
        /// <summary>
        /// The male color is used only outside NPC mode with a male gender; every other case,
        /// including NPC mode, gets the female color.
        /// </summary>
        [SerializeField] private Color maleColor   = new Color(0.4f, 0.75f, 1f);
        [SerializeField] private Color femaleColor = new Color(1f, 0.5f, 0.75f);

        [Tooltip("Images that receive the gender color. Assign freely from the Inspector.")]
        [SerializeField] private Image[] genderColoredImages;

        [Header("Color (Body)")]
        [SerializeField] private Image colorChangeArrowR;
        [SerializeField] private Image colorChangeArrowL;

        [Header("Hair")]
        [SerializeField] private Image hairChangeArrowR;
        [SerializeField] private Image hairChangeArrowL;

        [Header("Beard")]
        [SerializeField] private Image beardChangeArrowR;
        [SerializeField] private Image beardChangeArrowL;

        [Header("Expression")]
        [SerializeField] private Image expressionChangeArrowR;
        [SerializeField] private Image expressionChangeArrowL;

        [Header("Eye")]
        [SerializeField] private Image eyeChangeArrowR;
        [SerializeField] private Image eyeChangeArrowL;

        [Header("NPC")]
        [SerializeField] private Image npcChangeArrowR;
        [SerializeField] private Image npcChangeArrowL;

        [Header("Level Displays")]
        [Tooltip("Weapon level display. groupSize=2 (2 weapons per level)")]
        [SerializeField] private LevelColorDisplay weaponLevelDisplay = new LevelColorDisplay();

        [Tooltip("Armor level display. groupSize=1")]
        [SerializeField] private LevelColorDisplay protectorLevelDisplay = new LevelColorDisplay();

        [Header("Toggleable Sections")]
        [SerializeField] private ToggleableSection hairSection;
        [SerializeField] private ToggleableSection beardSection;
        [SerializeField] private ToggleableSection npcSection;
        [SerializeField] private List<ExtraToggleSection> extraSections;

        [Header("Class Armor Suggestions")]
        [SerializeField] private List<ClassArmorSuggestion> classArmorSuggestions;

        [Header("TMP Pop Animation")]
        [SerializeField] private float popScale    = 1.35f;
        [SerializeField] private float popDuration = 0.18f;

        // --- Runtime --------------------------------------------------

        private int _currentArmorLevel;
        /// <summary>
        /// Remembered so the class highlight can be restored after leaving NPC mode.
        /// </summary>
        private WeaponClassData _currentClass;

        /// <summary>
        /// Parallel to classes; an entry is null where the class icon is unassigned, and
        /// SelectInGroup skips nulls.
        /// </summary>
        private UIFeedback[] _classFeedbacks;
        private UIFeedback   _heavyFB;
        private UIFeedback   _lightFB;
        private UIFeedback   _robeFB;
        /// <summary>
        /// Fixed order: heavy, light, robe. SelectProtectorFeedback picks one of these.
        /// </summary>
        private UIFeedback[] _protectorFeedbacks;
        private UIFeedback   _genderFB;

        /// <summary>
        /// Classes whose armor type the user picked by hand; entries are only ever added, so from
        /// then on suggestions stop applying to that class.
        /// </summary>
        private readonly HashSet<WeaponClassData> _armorOverrides = new HashSet<WeaponClassData>();

        // Per-TMP scale cache and coroutine handles
        private readonly Dictionary<TMP_Text, Vector3> _tmpOriginalScales = new Dictionary<TMP_Text, Vector3>();

        private Coroutine _weaponPopRoutine;
        private Coroutine _protectorPopRoutine;

        // --- Lifecycle ------------------------------------------------

        private void Start()
        {
            // Sections are set before Initialize so that the hair and beard visibility calls below
            // read the startActive values.
            _currentArmorLevel = startingArmorLevel;
            _currentClass      = startingClass;

            InitSection(hairSection);
            InitSection(beardSection);
            InitSection(npcSection);
            customizer.Initialize(startingClass, startingArmorType, startingGender, startingArmorLevel);
            // A missing section counts as visible.
            customizer.SetHairVisible(hairSection?.isActive    ?? true);
            customizer.SetBeardVisible(beardSection?.isActive  ?? true);

            // SetupFeedbacks must come before RefreshAllDisplays, which reads _classFeedbacks and
            // the armor feedbacks through ClassDataToFeedback and SelectProtectorFeedback.
            SetupFeedbacks();
            RegisterClicks();
            RefreshAllDisplays();
        }

        // --- Setup ----------------------------------------------------

        private void SetupFeedbacks()
        {
            _classFeedbacks = new UIFeedback[classes.Count];
            for (int i = 0; i < classes.Count; i++)
            {
                // Adds a UIFeedback to the class icon if it has none; the result is stored by
                // index for highlighting.
                _classFeedbacks[i] = GetOrAdd(classes[i].icon);
            }

            _heavyFB = GetOrAdd(heavyArmorIcon);
            _lightFB = GetOrAdd(lightArmorIcon);
            _robeFB  = GetOrAdd(robeIcon);
            _protectorFeedbacks = new[] { _heavyFB, _lightFB, _robeFB };

            _genderFB = GetOrAdd(genderChangeArrow);

            // These results are discarded; the components are added so that click and alpha calls
            // later go through UIFeedback.
            GetOrAdd(weaponLevelRArrow);
            GetOrAdd(weaponLevelLArrow);
            GetOrAdd(protectorLevelRArrow);
            GetOrAdd(protectorLevelLArrow);
            GetOrAdd(colorChangeArrowR);
            GetOrAdd(colorChangeArrowL);
            GetOrAdd(hairChangeArrowR);
            GetOrAdd(hairChangeArrowL);
            GetOrAdd(beardChangeArrowR);
            GetOrAdd(beardChangeArrowL);
            GetOrAdd(expressionChangeArrowR);
            GetOrAdd(expressionChangeArrowL);
            GetOrAdd(eyeChangeArrowR);
            GetOrAdd(eyeChangeArrowL);
            GetOrAdd(npcChangeArrowR);
            GetOrAdd(npcChangeArrowL);
            GetOrAdd(hairSection?.icon);
            GetOrAdd(beardSection?.icon);
            GetOrAdd(npcSection?.icon);
        }

        private void RegisterClicks()
        {
            for (int i = 0; i < classes.Count; i++)
            {
                // The copy gives each closure its own index; all closures would otherwise share
                // the loop variable. classes[idx] is read at click time, not at registration.
                int idx = i;
                SetClick(classes[idx].icon, () => SelectClass(classes[idx].classData, _classFeedbacks[idx]));
            }

            SetClick(heavyArmorIcon, () => SelectArmorType(ArmorType.HeavyArmor, _heavyFB));
            SetClick(lightArmorIcon, () => SelectArmorType(ArmorType.LightArmor, _lightFB));
            SetClick(robeIcon,       () => SelectArmorType(ArmorType.Robe,       _robeFB));

            SetClick(weaponLevelRArrow, () =>
            {
                // NPC mode is left before the weapon changes, so the customizer steps a normal
                // character's weapon.
                ExitNPCModeIfActive();
                customizer.NextWeapon();
                UpdateWeaponLevelDisplay();
            });
            SetClick(weaponLevelLArrow, () =>
            {
                ExitNPCModeIfActive();
                customizer.PrevWeapon();
                UpdateWeaponLevelDisplay();
            });

            SetClick(protectorLevelRArrow, () =>
            {
                ExitNPCModeIfActive();
                NextArmorLevel();
                UpdateProtectorLevelDisplay();
            });
            SetClick(protectorLevelLArrow, () =>
            {
                ExitNPCModeIfActive();
                PrevArmorLevel();
                UpdateProtectorLevelDisplay();
            });

            SetClick(genderChangeArrow, OnGenderClicked);

            // Body, hair, beard, expression and eye arrows do not leave NPC mode; only weapon,
            // armor and class actions do.
            SetClick(colorChangeArrowR, () => customizer.NextBody());
            SetClick(colorChangeArrowL, () => customizer.PrevBody());

            SetClick(hairChangeArrowR, () => customizer.NextHair());
            SetClick(hairChangeArrowL, () => customizer.PrevHair());

            SetClick(beardChangeArrowR, () => customizer.NextBeard());
            SetClick(beardChangeArrowL, () => customizer.PrevBeard());

            SetClick(expressionChangeArrowR, () =>
            {
                customizer.NextExpression();
                // An expression change can switch the eye arrows between dimmed and full alpha.
                RefreshEyeArrows();
            });
            SetClick(expressionChangeArrowL, () =>
            {
                customizer.PrevExpression();
                RefreshEyeArrows();
            });

            SetClick(eyeChangeArrowR, () => customizer.NextEyeColor());
            SetClick(eyeChangeArrowL, () => customizer.PrevEyeColor());

            // NPC mode is entered first so that NextNPC and PrevNPC act on an NPC.
            SetClick(npcChangeArrowR, () => { EnsureNPCMode(); customizer.NextNPC(); });
            SetClick(npcChangeArrowL, () => { EnsureNPCMode(); customizer.PrevNPC(); });

            SetClick(hairSection?.icon,  HandleHairToggle);
            SetClick(beardSection?.icon, HandleBeardToggle);
            SetClick(npcSection?.icon,   HandleNPCToggle);

            if (extraSections != null)
            {
                foreach (var e in extraSections)
                {
                    RegisterExtraSection(e);
                }
            }
        }

        // --- External tune API ----------------------------------------

        public bool TryGetArmorSuggestion(WeaponClassData classData, out ArmorType armorType)
        {
            // Returns null when the list is null or has no entry for the class.
            var entry = classArmorSuggestions?.Find(s => s.classData == classData);
            if (entry != null) { armorType = entry.suggestedArmorType; return true; }
            // A placeholder only; the method returns false, so callers should not use this value.
            armorType = ArmorType.HeavyArmor;
            return false;
        }

        public void UpgradeWeapon(int level, int maxLevel)
        {
            ExitNPCModeIfActive();

            int count = customizer.GetCurrentWeaponCount();
            if (count <= 1) return;

            // Maps level/maxLevel onto weapon indices 0..count-1, e.g. level 3, maxLevel 4, count
            // 5: 0.75 × 4 = 3, so index 3. Levels above maxLevel clamp to the last index, and a
            // maxLevel of 0 divides by 1.
            int newIndex = Mathf.RoundToInt(Mathf.Clamp01((float)level / Mathf.Max(1, maxLevel)) * (count - 1));
            customizer.SetWeaponIndexClamped(newIndex);
            UpdateWeaponLevelDisplay();
        }

        public void UpgradeArmor(int level, int maxLevel)
        {
            ExitNPCModeIfActive();

            int count = customizer.ArmorLevelCount;
            // With one or no armor level there is nothing to scale, but NPC mode has already been
            // left.
            if (count <= 1) return;

            float normalized = Mathf.Clamp01((float)level / Mathf.Max(1, maxLevel));
            // Same mapping as the weapon, shifted to one-based levels: level 1, maxLevel 2, count
            // 3 gives 0.5 × 2 = 1, plus 1, so armor level 2.
            _currentArmorLevel = Mathf.Clamp(Mathf.RoundToInt(normalized * (count - 1)) + 1, 1, count);
            customizer.SetArmorLevel(_currentArmorLevel);
            UpdateProtectorLevelDisplay();
        }

        // --- Actions --------------------------------------------------

        private void SelectClass(WeaponClassData classData, UIFeedback feedback)
        {
            // A class row without data is ignored and leaves all highlights unchanged.
            if (classData == null) return;
            ExitNPCModeIfActive();

            _currentClass = classData;
            customizer.SetClass(classData);
            SelectInGroup(_classFeedbacks, feedback);

            // The suggestion applies only while the user has not chosen armor by hand for this
            // class.
            if (!_armorOverrides.Contains(classData))
            {
                var entry = classArmorSuggestions?.Find(s => s.classData == classData);
                if (entry != null)
                {
                    customizer.SetArmorType(entry.suggestedArmorType);
                    SelectProtectorFeedback(entry.suggestedArmorType);
                }
            }

            // The weapon label is refreshed because the class change can change the weapon index.
            UpdateWeaponLevelDisplay();
        }

        private void SelectArmorType(ArmorType type, UIFeedback feedback)
        {
            ExitNPCModeIfActive();

            // Marks the current class as overridden; with no current class nothing is recorded,
            // but the armor type still changes.
            if (_currentClass != null) _armorOverrides.Add(_currentClass);
            customizer.SetArmorType(type);
            SelectInGroup(_protectorFeedbacks, feedback);
        }

        private void NextArmorLevel()
        {
            int count = customizer.ArmorLevelCount;
            // Wraps forward: with count 3, level 3 gives 3 % 3 + 1 = 1, and level 1 gives 2.
            _currentArmorLevel = (_currentArmorLevel % count) + 1;
            customizer.SetArmorLevel(_currentArmorLevel);
        }

        private void PrevArmorLevel()
        {
            int count = customizer.ArmorLevelCount;
            // Wraps backward: level 1, or below, goes to count.
            _currentArmorLevel = _currentArmorLevel <= 1 ? count : _currentArmorLevel - 1;
            customizer.SetArmorLevel(_currentArmorLevel);
        }

        private void OnGenderClicked()
        {
            customizer.ToggleGender();
            UpdateGenderColor();
        }

        private void UpdateGenderColor()
        {
            // In NPC mode the female color is used whatever the stored gender is.
            Color c = (!customizer.IsNPCMode && customizer.CurrentGender == CharacterGender.Male)
                ? maleColor : femaleColor;

            if (genderColoredImages == null) return;
            foreach (var img in genderColoredImages)
            {
                if (img != null) img.color = c;
            }
        }

        // --- Displays -------------------------------------------------

        private void UpdateWeaponLevelDisplay()
        {
            if (weaponLevelDisplay == null) return;
            // The pop is gated on the returned display level, so a step that keeps the same level
            // leaves the label still.
            int newDisplayLevel = weaponLevelDisplay.UpdateByIndex(customizer.WeaponIndex);
            if (newDisplayLevel != _lastWeaponLevel)
            {
                _lastWeaponLevel = newDisplayLevel;
                PopTMP(weaponLevelDisplay.text, ref _weaponPopRoutine);
            }
        }
        /// <summary>
        /// -1 never matches a real level, and RefreshAllDisplays updates the displays without
        /// setting these fields, so the first arrow press after Start always pops.
        /// </summary>
        private int _lastWeaponLevel     = -1;
        private int _lastProtectorLevel  = -1;


        private void UpdateProtectorLevelDisplay()
        {
            if (protectorLevelDisplay == null) return;
            int newDisplayLevel = protectorLevelDisplay.UpdateByLevel(_currentArmorLevel);
            if (newDisplayLevel != _lastProtectorLevel)
            {
                _lastProtectorLevel = newDisplayLevel;
                PopTMP(protectorLevelDisplay.text, ref _protectorPopRoutine);
            }

        }

        private void PopTMP(TMP_Text tmp, ref Coroutine routine)
        {
            if (tmp == null) return;

            if (!_tmpOriginalScales.ContainsKey(tmp))
            {
                // Only recorded the first time, so a pop started mid-animation does not save an
                // enlarged scale as the original.
                _tmpOriginalScales[tmp] = tmp.transform.localScale;
            }

            if (routine != null)
            {
                // Stops the running pop so two coroutines do not fight over the same transform;
                // the new one starts again from the original scale.
                StopCoroutine(routine);
            }

            // The ref writes the new handle back into the matching field.
            routine = StartCoroutine(PopRoutine(tmp, _tmpOriginalScales[tmp]));
        }


        private IEnumerator PopRoutine(TMP_Text tmp, Vector3 original)
        {
            // If popDuration is 0 both loops are skipped and only the final reset runs.
            float half    = popDuration * 0.5f;
            float elapsed = 0f;

            while (elapsed < half)
            {
                // Unscaled time keeps the pop running when Time.timeScale is 0.
                elapsed += Time.unscaledDeltaTime;
                // elapsed/half can exceed 1 on the last frame; Vector3.Lerp clamps t, so the scale
                // stops at its target.
                tmp.transform.localScale = Vector3.Lerp(original, original * popScale, elapsed / half);
                yield return null;
            }

            elapsed = 0f;
            while (elapsed < half)
            {
                elapsed += Time.unscaledDeltaTime;
                tmp.transform.localScale = Vector3.Lerp(original * popScale, original, elapsed / half);
                yield return null;
            }

            // Snaps exactly to the original, removing any leftover from frame-time rounding.
            tmp.transform.localScale = original;
        }

        // --- NPC -------------------------------------------------------

        private void EnsureNPCMode()
        {
            // Does nothing when already in NPC mode, so repeated NPC arrow presses do not replay
            // the icon fade or clear the highlights again.
            if (customizer.IsNPCMode) return;

            if (npcSection != null)
            {
                npcSection.isActive = true;
                SetSectionIconAlpha(npcSection, 1f, immediate: false);
            }
            SetNPCIconSelected(true);
            // Class and armor highlights are cleared because they do not apply to an NPC.
            SelectInGroup(_classFeedbacks,     null);
            SelectInGroup(_protectorFeedbacks, null);
            customizer.EnterNPCMode();
            // Called after EnterNPCMode so that IsNPCMode is already true and the NPC color is
            // chosen.
            UpdateGenderColor();
        }

        private void ExitNPCModeIfActive()
        {
            if (!customizer.IsNPCMode) return;

            if (npcSection != null)
            {
                npcSection.isActive = false;
                // Fades the NPC icon back to its dimmed alpha rather than setting it at once.
                SetSectionIconAlpha(npcSection, npcSection.dimmedAlpha, immediate: false);
            }
            SetNPCIconSelected(false);
            customizer.ExitNPCMode();
            UpdateGenderColor();
            // Highlights are rebuilt from the remembered class and the customizer's current armor
            // type, not from the starting values.
            SelectInGroup(_classFeedbacks,     ClassDataToFeedback(_currentClass));
            SelectProtectorFeedback(customizer.CurrentArmorType);
        }

        private void SetNPCIconSelected(bool selected)
        {
            // Covers both a missing section and a section without an icon.
            if (npcSection?.icon == null) return;
            var fb = npcSection.icon.GetComponent<UIFeedback>();
            fb?.SetSelected(selected);
        }

        private void HandleHairToggle()
        {
            // The section's canToggle flag is read at click time, so it can be changed while the
            // menu runs.
            if (!CanToggle(hairSection)) return;
            hairSection.isActive = !hairSection.isActive;
            SetSectionIconAlpha(hairSection, hairSection.isActive ? 1f : hairSection.dimmedAlpha);
            customizer.SetHairVisible(hairSection.isActive);
        }

        private void HandleBeardToggle()
        {
            if (!CanToggle(beardSection)) return;
            beardSection.isActive = !beardSection.isActive;
            SetSectionIconAlpha(beardSection, beardSection.isActive ? 1f : beardSection.dimmedAlpha);
            customizer.SetBeardVisible(beardSection.isActive);
        }

        /// <summary>
        /// Does what EnsureNPCMode and ExitNPCModeIfActive do, driven by the toggle state instead
        /// of the customizer's mode.
        /// </summary>
        private void HandleNPCToggle()
        {
            if (!CanToggle(npcSection)) return;
            npcSection.isActive = !npcSection.isActive;
            SetSectionIconAlpha(npcSection, npcSection.isActive ? 1f : npcSection.dimmedAlpha);
            SetNPCIconSelected(npcSection.isActive);

            if (npcSection.isActive)
            {
                SelectInGroup(_classFeedbacks,     null);
                SelectInGroup(_protectorFeedbacks, null);
                customizer.EnterNPCMode();
            }
            else
            {
                customizer.ExitNPCMode();
                SelectInGroup(_classFeedbacks,     ClassDataToFeedback(_currentClass));
                SelectProtectorFeedback(customizer.CurrentArmorType);
            }
            UpdateGenderColor();
        }

        // --- Extra Sections -------------------------------------------

        private void RegisterExtraSection(ExtraToggleSection extra)
        {
            if (extra == null) return;
            // Each extra section is reset to its start state when it is registered, and its icon
            // alpha is set without animation.
            extra.isActive = extra.startActive;
            SetExtraIconAlpha(extra, extra.isActive ? 1f : extra.dimmedAlpha, immediate: true);
            if (extra.targetObject != null)
            {
                // The target object's active state follows isActive; without a target, only the
                // icon changes.
                extra.targetObject.SetActive(extra.isActive);
            }

            SetClick(extra.icon, () =>
            {
                // Clicks are ignored while canToggle is false, but the icon still has a click
                // handler.
                if (!extra.canToggle) return;
                extra.isActive = !extra.isActive;
                SetExtraIconAlpha(extra, extra.isActive ? 1f : extra.dimmedAlpha);
                if (extra.targetObject != null)
                {
                    extra.targetObject.SetActive(extra.isActive);
                }
            });
        }

        // --- Display refresh ------------------------------------------

        private void RefreshAllDisplays()
        {
            // Highlights come from the serialized starting values, which match the customizer only
            // because Start just initialized it with them.
            var fb = ClassDataToFeedback(startingClass);
            SelectInGroup(_classFeedbacks, fb);
            SelectProtectorFeedback(startingArmorType);
            UpdateGenderColor();
            RefreshEyeArrows();
            // Assumes the weapon index is 0 right after Initialize; the return value is not
            // stored, so _lastWeaponLevel stays -1.
            weaponLevelDisplay?.UpdateByIndex(0);
            protectorLevelDisplay?.UpdateByLevel(startingArmorLevel);
        }

        private void SelectProtectorFeedback(ArmorType type)
        {
            // Any other armor type maps to null, which clears every armor highlight.
            var fb = type == ArmorType.HeavyArmor ? _heavyFB
                   : type == ArmorType.LightArmor ? _lightFB
                   : type == ArmorType.Robe       ? _robeFB
                   : null;
            SelectInGroup(_protectorFeedbacks, fb);
        }

        private UIFeedback ClassDataToFeedback(WeaponClassData data)
        {
            // The first row whose class matches wins; with no match, null is returned and the
            // highlight is cleared.
            for (int i = 0; i < classes.Count; i++)
                if (classes[i].classData == data) return _classFeedbacks[i];
            return null;
        }

        // --- Helpers --------------------------------------------------

        private static void InitSection(ToggleableSection section)
        {
            if (section == null) return;
            section.isActive = section.startActive;
            SetSectionIconAlpha(section, section.isActive ? 1f : section.dimmedAlpha, immediate: true);
        }

        private static void SetSectionIconAlpha(ToggleableSection section, float alpha, bool immediate = false)
        {
            // Uses UIFeedback.SetAlpha when the icon has one, and otherwise writes the alpha
            // straight into the image color.
            if (section?.icon == null) return;
            var fb = section.icon.GetComponent<UIFeedback>();
            if (fb != null) { fb.SetAlpha(alpha, immediate); return; }
            var c = section.icon.color; c.a = alpha; section.icon.color = c;
        }

        private static void SetExtraIconAlpha(ExtraToggleSection extra, float alpha, bool immediate = false)
        {
            if (extra?.icon == null) return;
            var fb = extra.icon.GetComponent<UIFeedback>();
            if (fb != null) { fb.SetAlpha(alpha, immediate); return; }
            var c = extra.icon.color; c.a = alpha; extra.icon.color = c;
        }

        private static bool CanToggle(ToggleableSection section)
            => section != null && section.canToggle;

        private void RefreshEyeArrows()
        {
            // Exception expressions only dim the eye arrows to 0.3; their clicks still reach
            // NextEyeColor and PrevEyeColor.
            float alpha = customizer.IsExceptionExpression ? 0.3f : 1f;
            SetArrowAlpha(eyeChangeArrowR, alpha);
            SetArrowAlpha(eyeChangeArrowL, alpha);
        }

        private static void SetArrowAlpha(Image arrow, float alpha)
        {
            if (arrow == null) return;
            var fb = arrow.GetComponent<UIFeedback>();
            if (fb != null) { fb.SetAlpha(alpha, false); return; }
            var c = arrow.color; c.a = alpha; arrow.color = c;
        }

        private static UIFeedback GetOrAdd(Image image)
        {
            if (image == null) return null;
            var fb = image.GetComponent<UIFeedback>();
            // Adds the component only once; later calls return the same instance, so calling this
            // again is idempotent.
            if (fb == null) fb = image.gameObject.AddComponent<UIFeedback>();
            return fb;
        }

        /// <summary>
        /// A null image, for example a missing section icon, gets no handler.
        /// </summary>
        private static void SetClick(Image image, Action action)
            => GetOrAdd(image)?.SetOnClick(action);

        private static void SelectInGroup(UIFeedback[] group, UIFeedback selected)
        {
            if (group == null) return;
            // Passing null deselects the whole group; null entries are skipped.
            foreach (var fb in group) fb?.SetSelected(fb == selected);
        }
    }
}
