/*
 * Serializable data holders for a class selector UI: toggleable icon sections, class entries,
 * class-to-armor suggestions and a level display. Only LevelColorDisplay has behavior; it maps an
 * index or level onto a clamped level number and a color between two tints, then writes both to
 * its text and images. The other classes only hold Inspector settings and isActive flags.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CuteRPGPack
{
    // ─────────────────────────────────────────────────────
    // Section — toggleable icon with dimmed state (AGI / ARM / LVL)
    // ─────────────────────────────────────────────────────

    [Serializable]
    public class ToggleableSection
    {
        public Image icon;
        /// <summary>
        /// Hidden from the Inspector; nothing in these classes sets it.
        /// </summary>
        [HideInInspector] public bool isActive;

        [Tooltip("Can this section be toggled by clicking?")]
        public bool canToggle = true;

        [Range(0f, 1f)]
        public float dimmedAlpha = 0.4f;

        [Tooltip("Should this section start active?")]
        public bool startActive = true;
    }

    // ─────────────────────────────────────────────────────
    // ExtraToggleSection — toggleable icon + external GameObject (RNG / CRT)
    // ─────────────────────────────────────────────────────

    [Serializable]
    public class ExtraToggleSection
    {
        public Image icon;
        /// <summary>
        /// GameObject paired with this icon, alongside the icon's own state.
        /// </summary>
        public GameObject targetObject;
        [HideInInspector] public bool isActive;

        public bool canToggle = true;

        [Range(0f, 1f)]
        public float dimmedAlpha = 0.4f;

        public bool startActive = true;
    }

    // ─────────────────────────────────────────────────────
    // Class entry
    // ─────────────────────────────────────────────────────

    [Serializable]
    public class ClassEntry
    {
        public Image icon;
        public WeaponClassData classData;
    }

    // ─────────────────────────────────────────────────────
    // Class & Armor Suggestion — links WeaponClassData to suggested armor
    // ─────────────────────────────────────────────────────

    [Serializable]
    public class ClassArmorSuggestion
    {
        public WeaponClassData classData;

        [Tooltip("Suggested armor type when this class is selected")]
        public ArmorType suggestedArmorType;
    }

    // ─────────────────────────────────────────────────────
    // Level color display
    // ─────────────────────────────────────────────────────

    [Serializable]
    public class LevelColorDisplay
    {
        [Tooltip("TextMeshPro UI element that displays the level")]
        public TMP_Text text;

        [Tooltip("Images that receive the gradient color")]
        public Image[] coloredImages;

        [Tooltip("Color at level 1")]
        public Color minColor = Color.white;

        [Tooltip("Color at maximum level")]
        public Color maxColor = new Color(1f, 0.6f, 0.1f);

        [Tooltip("Maximum level value")]
        public int maxLevel = 10;

        [Tooltip("How many indices represent one level? Weapon = 2, Armor = 1")]
        public int groupSize = 1;

        public int UpdateByIndex(int index)
        {
            // Integer division groups indices: with groupSize 2, indices 0 and 1 give level 1, 2
            // and 3 give level 2, and index 25 gives 13, clamped to maxLevel.
            int lvl = Mathf.Clamp((index / Mathf.Max(1, groupSize)) + 1, 1, maxLevel);
            Apply(lvl);
            return lvl;
        }

        public int UpdateByLevel(int level)
        {
            // Returns the clamped level, so callers see the value actually shown.
            int lvl = Mathf.Clamp(level, 1, maxLevel);
            Apply(lvl);
            return lvl;
        }

        public void Apply(int level)
        {
            // With maxLevel 10, level 4 gives t = 3/9, about 0.33 of the way from minColor to
            // maxColor.
            float t = Mathf.InverseLerp(1, maxLevel, level);
            Color tintColor = Color.Lerp(minColor, maxColor, t);

            if (text != null)
            {
                text.text = level.ToString();
                text.color = tintColor;
            }

            if (coloredImages != null)
            {
                // Null array entries are skipped.
                foreach (var img in coloredImages)
                {
                    if (img != null)
                    {
                        img.color = tintColor;
                    }
                }
            }
        }
    }
}
