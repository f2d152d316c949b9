/*
 * Controls which child objects of a modular character are active. Every setter stores an index or
 * flag and then calls Apply. Apply recomputes the active state of both gender models, the NPC
 * models and every weapon list from the whole stored state, so each change is drawn from scratch.
 * Next/Prev methods wrap their index, direct setters clamp it, and ApplyModel clamps again against
 * the lists of the model being shown. Class and weapon changes go to a WeaponClassProvider on the
 * same object when there is one. Armor changes that alter the type or level, and every gender
 * toggle, raise OnArmorChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CuteRPGPack
{
    /// <summary>
    /// One gender's model: a root that is shown only for that gender, with its body variants, hairs, beards,
    /// armor levels per armor type and the face/eye renderers that show expressions and eye colours.
    /// </summary>
    [Serializable]
    public class GenderModelEntry
    {
        [Tooltip("Parent of everything below. Active only while this gender is chosen and NPC mode is off.")]
        public GameObject root;
        public List<GameObject> bodies = new List<GameObject>();
        public List<GameObject> hairs = new List<GameObject>();
        public List<GameObject> beards = new List<GameObject>();

        [Tooltip("One object per armor level (level 1 first). Its children are the parts, named '<something>_<PartSuffix>'.")]
        public List<GameObject> heavyArmorLevels = new List<GameObject>();
        public List<GameObject> lightArmorLevels = new List<GameObject>();
        public List<GameObject> robeLevels = new List<GameObject>();

        [Tooltip("Receives the expression material.")]
        public Renderer face;
        [Tooltip("Receives the eye colour material. Hidden for exception expressions.")]
        public Renderer eyes;
    }

    /// <summary>
    /// Modular hero model: shows one body, hair, beard, armor level and weapon of the chosen gender and class,
    /// sets the face and eye materials, and swaps the hero for NPC models.
    /// Hands the class on to the WeaponClassProvider so stats, animator layer and skill bar follow it.
    /// </summary>
    public class CharacterCustomizer : MonoBehaviour
    {
        [Header("Models")]
        [SerializeField] private GenderModelEntry maleModel = new GenderModelEntry();
        [SerializeField] private GenderModelEntry femaleModel = new GenderModelEntry();
        [Tooltip("NPC models shown instead of the hero in NPC mode.")]
        [SerializeField] private List<GameObject> npcModels = new List<GameObject>();

        [Header("Weapons")]
        [Tooltip("Weapon progression (and optional secondary) per class.")]
        [SerializeField] private List<WeaponClassEntry> weaponClasses = new List<WeaponClassEntry>();

        [Header("Face")]
        [Tooltip("Face material per expression. Index 0 = Idle ... 16 = KO, 17 = Dizzy ... 19 = Bored. Suffix = index + 1.")]
        [SerializeField] private List<Material> expressions = new List<Material>();
        [Tooltip("Expression indices whose face draws its own eyes (closed, X, spiral): the eyes are hidden.")]
        [SerializeField] private List<int> exceptionExpressions = new List<int> { 15, 16, 17 };
        [SerializeField] private List<Material> eyeColors = new List<Material>();

        public event Action OnArmorChanged;

        public int WeaponIndex { get; private set; }
        public ArmorType CurrentArmorType { get; private set; }
        public CharacterGender CurrentGender { get; private set; }
        public bool IsNPCMode { get; private set; }

        /// <summary>
        /// This depends on both the current gender and the current armor type, so it changes when
        /// either of them changes.
        /// </summary>
        public int ArmorLevelCount => ArmorLevels(CurrentModel).Count;
        public int HairCount => CurrentModel.hairs.Count;
        public int BeardCount => CurrentModel.beards.Count;
        public int EyeColorCount => eyeColors.Count;
        public bool IsExceptionExpression => exceptionExpressions.Contains(_expressionIndex);

        private WeaponClassProvider _classProvider;
        private WeaponClassEntry _weaponEntry;
        /// <summary>
        /// Stored 1-based and turned into a list index in ApplyModel. Starting at 1 keeps it valid
        /// before Initialize runs.
        /// </summary>
        private int _armorLevel = 1;
        private int _bodyIndex;
        private int _hairIndex;
        private int _beardIndex;
        private int _npcIndex;
        private int _expressionIndex;
        private int _eyeColorIndex;
        private bool _hairVisible = true;
        private bool _beardVisible = true;
        /// <summary>
        /// Holds the part suffixes to hide. An empty set shows every part of the current armor
        /// level.
        /// </summary>
        private readonly HashSet<string> _hiddenParts = new HashSet<string>();

        private GenderModelEntry CurrentModel => CurrentGender == CharacterGender.Male ? maleModel : femaleModel;

        private void Awake()
        {
            // This may be null when no WeaponClassProvider is on the object. Every use goes
            // through ?. so the customizer still works without one.
            _classProvider = GetComponent<WeaponClassProvider>();
        }

        // --- Setup ----------------------------------------------------

        public void Initialize(WeaponClassData classData, ArmorType armorType, CharacterGender gender, int armorLevel)
        {
            CurrentGender = gender;
            CurrentArmorType = armorType;
            // Gender and armor type are set first because ArmorLevelCount reads them. For example,
            // level 7 with five levels becomes 5. With no levels at all, Max(1, 0) keeps it at 1.
            _armorLevel = Mathf.Clamp(armorLevel, 1, Mathf.Max(1, ArmorLevelCount));
            SetClass(classData);
        }

        // --- Class and weapons ----------------------------------------

        public void SetClass(WeaponClassData classData)
        {
            // If no entry matches, _weaponEntry is null. The weapon count is then 0 and Apply
            // hides the weapons of every class.
            _weaponEntry = weaponClasses.Find(e => e.WeaponClass == classData);
            WeaponIndex = 0;
            Apply();
            // Apply has already shown the new weapon by the time the provider is told. The
            // provider hears the class first and then the visual change.
            _classProvider?.SetCurrentClass(classData);
            _classProvider?.NotifyWeaponVisualChanged();
        }

        public int GetCurrentWeaponCount()
        {
            // A missing entry or a missing weapon list both count as zero weapons.
            return _weaponEntry?.Weapons?.Count ?? 0;
        }

        /// <summary>
        /// Going past the last weapon wraps to 0, and going back from 0 wraps to the last. With
        /// zero weapons, the index stays 0.
        /// </summary>
        public void NextWeapon() => SetWeapon(Wrap(WeaponIndex + 1, GetCurrentWeaponCount()));
        public void PrevWeapon() => SetWeapon(Wrap(WeaponIndex - 1, GetCurrentWeaponCount()));
        /// <summary>
        /// Unlike Next/Prev, this clamps instead of wrapping: index 9 with four weapons becomes 3.
        /// </summary>
        public void SetWeaponIndexClamped(int index) => SetWeapon(ClampIndex(index, GetCurrentWeaponCount()));

        private void SetWeapon(int index)
        {
            WeaponIndex = index;
            Apply();
            _classProvider?.NotifyWeaponVisualChanged();
        }

        // --- Armor and gender -----------------------------------------

        public void SetArmorType(ArmorType type)
        {
            // An unchanged type returns early, so neither Apply nor OnArmorChanged runs.
            if (type == CurrentArmorType) return;
            CurrentArmorType = type;
            _armorLevel = Mathf.Clamp(_armorLevel, 1, Mathf.Max(1, ArmorLevelCount));
            Apply();
            OnArmorChanged?.Invoke();
        }

        /// <summary>
        /// Armor levels are 1-based; clamped to ArmorLevelCount.
        /// </summary>
        public void SetArmorLevel(int level)
        {
            level = Mathf.Clamp(level, 1, Mathf.Max(1, ArmorLevelCount));
            // The comparison comes after clamping. With the level at 1, SetArmorLevel(0) clamps to
            // 1 and does nothing.
            if (level == _armorLevel) return;
            _armorLevel = level;
            Apply();
            OnArmorChanged?.Invoke();
        }

        public void ToggleGender()
        {
            CurrentGender = CurrentGender == CharacterGender.Male ? CharacterGender.Female : CharacterGender.Male;

            // Keep the chosen options; a model with fewer entries shows its nearest one (see ApplyModel)
            _armorLevel = Mathf.Clamp(_armorLevel, 1, Mathf.Max(1, ArmorLevelCount));
            // The stored body, hair and beard indices are not changed, so toggling back shows the
            // same choices again. OnArmorChanged fires even when the level did not change.
            Apply();
            OnArmorChanged?.Invoke();
        }

        /// <summary>
        /// Parts are stored by suffix alone. The same hidden set applies to every armor type, level
        /// and gender whenever that level is shown.
        /// </summary>
        public void SetBodyPartVisible(string partSuffix, bool visible)
        {
            if (visible) _hiddenParts.Remove(partSuffix);
            else _hiddenParts.Add(partSuffix);
            Apply();
        }

        public bool GetBodyPartVisible(string partSuffix)
        {
            return !_hiddenParts.Contains(partSuffix);
        }

        // --- Body, hair, beard ----------------------------------------

        public void NextBody() => SetBody(Wrap(_bodyIndex + 1, CurrentModel.bodies.Count));
        public void PrevBody() => SetBody(Wrap(_bodyIndex - 1, CurrentModel.bodies.Count));

        private void SetBody(int index)
        {
            _bodyIndex = index;
            Apply();
        }

        public void NextHair() => SetHairIndex(Wrap(_hairIndex + 1, HairCount));
        public void PrevHair() => SetHairIndex(Wrap(_hairIndex - 1, HairCount));

        /// <summary>
        /// The index is clamped against the current gender's hair count at the time it is set.
        /// </summary>
        public void SetHairIndex(int index)
        {
            _hairIndex = ClampIndex(index, HairCount);
            Apply();
        }

        /// <summary>
        /// The hair index is kept, so showing the hair again brings back the same hair.
        /// </summary>
        public void SetHairVisible(bool visible)
        {
            _hairVisible = visible;
            Apply();
        }

        public void NextBeard() => SetBeardIndex(Wrap(_beardIndex + 1, BeardCount));
        public void PrevBeard() => SetBeardIndex(Wrap(_beardIndex - 1, BeardCount));

        public void SetBeardIndex(int index)
        {
            _beardIndex = ClampIndex(index, BeardCount);
            Apply();
        }

        public void SetBeardVisible(bool visible)
        {
            _beardVisible = visible;
            Apply();
        }

        // --- Face -----------------------------------------------------

        public void NextExpression() => SetExpressionIndex(Wrap(_expressionIndex + 1, expressions.Count));
        public void PrevExpression() => SetExpressionIndex(Wrap(_expressionIndex - 1, expressions.Count));

        public void SetExpressionIndex(int index)
        {
            _expressionIndex = ClampIndex(index, expressions.Count);
            Apply();
        }

        /// <summary>
        /// Suffixes are 1-based names of the same faces: suffix = index + 1 (17 = KO, 18 = Dizzy).
        /// </summary>
        public void SetExpressionBySuffix(int suffix) => SetExpressionIndex(suffix - 1);

        public void NextEyeColor() => SetEyeColorIndex(Wrap(_eyeColorIndex + 1, EyeColorCount));
        public void PrevEyeColor() => SetEyeColorIndex(Wrap(_eyeColorIndex - 1, EyeColorCount));

        public void SetEyeColorIndex(int index)
        {
            _eyeColorIndex = ClampIndex(index, EyeColorCount);
            Apply();
        }

        // --- NPC ------------------------------------------------------

        public void EnterNPCMode()
        {
            // Both gender roots and all weapons are hidden while NPC mode is on. Every hero
            // setting is kept, so ExitNPCMode restores the same look.
            IsNPCMode = true;
            Apply();
        }

        public void ExitNPCMode()
        {
            IsNPCMode = false;
            Apply();
        }

        public void NextNPC()
        {
            // This also works outside NPC mode. The chosen NPC only appears after EnterNPCMode.
            _npcIndex = Wrap(_npcIndex + 1, npcModels.Count);
            Apply();
        }

        public void PrevNPC()
        {
            _npcIndex = Wrap(_npcIndex - 1, npcModels.Count);
            Apply();
        }

        // --- Model ----------------------------------------------------

        private void Apply()
        {
            // Both models are processed so the one not chosen has its root switched off. In NPC
            // mode both roots are off.
            ApplyModel(maleModel,   !IsNPCMode && CurrentGender == CharacterGender.Male);
            ApplyModel(femaleModel, !IsNPCMode && CurrentGender == CharacterGender.Female);
            ShowOnly(npcModels, IsNPCMode ? _npcIndex : -1);

            foreach (WeaponClassEntry entry in weaponClasses)
            {
                // Only the entry of the current class shows WeaponIndex. Secondary weapons use the
                // same index, so they pair with the primaries by position.
                int index = !IsNPCMode && entry == _weaponEntry ? WeaponIndex : -1;
                ShowOnly(entry.Weapons, index);
                ShowOnly(entry.SecondaryWeapons, index);
            }
        }

        private void ApplyModel(GenderModelEntry model, bool shown)
        {
            if (model.root != null) model.root.SetActive(shown);
            if (!shown) return;

            // Clamping here leaves the stored index alone. A model with fewer bodies shows its
            // last one while the stored choice survives for the other model.
            ShowOnly(model.bodies, ClampIndex(_bodyIndex, model.bodies.Count));
            ShowOnly(model.hairs,  _hairVisible  ? ClampIndex(_hairIndex, model.hairs.Count)   : -1);
            ShowOnly(model.beards, _beardVisible ? ClampIndex(_beardIndex, model.beards.Count) : -1);

            // Converts to a 0-based index. The lists of the two armor types not in use get -1,
            // which hides all of their entries.
            int level = _armorLevel - 1;
            ShowOnly(model.heavyArmorLevels, CurrentArmorType == ArmorType.HeavyArmor ? level : -1);
            ShowOnly(model.lightArmorLevels, CurrentArmorType == ArmorType.LightArmor ? level : -1);
            ShowOnly(model.robeLevels,       CurrentArmorType == ArmorType.Robe       ? level : -1);

            List<GameObject> levels = ArmorLevels(model);
            // A level beyond the list, such as level 1 with an empty list, skips the part
            // visibility step.
            if (level < levels.Count && levels[level] != null)
            {
                foreach (Transform part in levels[level].transform)
                {
                    // A part named "Plate_Helmet" gives the suffix "Helmet". A name with no '_'
                    // gives cut -1, so the whole name is used.
                    int cut = part.name.LastIndexOf('_');
                    part.gameObject.SetActive(GetBodyPartVisible(part.name.Substring(cut + 1)));
                }
            }

            // ClampIndex returns 0 for an empty list, so this bound check is what stops indexing
            // an empty expression list.
            if (model.face != null && _expressionIndex < expressions.Count)
                model.face.sharedMaterial = expressions[_expressionIndex];

            if (model.eyes != null)
            {
                // The eye colour material is still assigned while the eyes are hidden, so it is
                // already set when they reappear.
                model.eyes.gameObject.SetActive(!IsExceptionExpression);
                if (_eyeColorIndex < eyeColors.Count) model.eyes.sharedMaterial = eyeColors[_eyeColorIndex];
            }
        }

        private List<GameObject> ArmorLevels(GenderModelEntry model)
        {
            return CurrentArmorType == ArmorType.HeavyArmor ? model.heavyArmorLevels
                 : CurrentArmorType == ArmorType.LightArmor ? model.lightArmorLevels
                 : model.robeLevels;
        }

        /// <summary>
        /// An index of -1, or any index outside the list, hides every entry. Null entries are
        /// skipped.
        /// </summary>
        private static void ShowOnly(List<GameObject> objects, int index)
        {
            if (objects == null) return;
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i] != null) objects[i].SetActive(i == index);
            }
        }

        private static int Wrap(int index, int count)
        {
            // In C#, % keeps the sign of the left operand, so count is added to bring negative
            // values into range. Wrap(-1, 3) = (-1 + 3) % 3 = 2, and Wrap(3, 3) = 0.
            return count > 0 ? (index % count + count) % count : 0;
        }

        private static int ClampIndex(int index, int count)
        {
            // ClampIndex(9, 4) = 3 and ClampIndex(-1, 4) = 0. A count of 0 yields 0, which is not
            // a valid index, so callers check the count before indexing.
            return Mathf.Clamp(index, 0, Mathf.Max(0, count - 1));
        }
    }
}
