/*
 * Drives the scene's fog colour from a time-of-day clock. Update advances the hour when automatic,
 * blends between the four colours for the current quarter of the day, and writes the result to
 * RenderSettings only when it differs from the last applied colour, then notifies
 * onFogColorChanged subscribers. SetTimeOfDay freezes the clock.
 */
using UnityEngine;
using System;

namespace CuteRPGPack
{
    public class DynamicFogController : MonoBehaviour
    {
        [Header("Time of Day")]
        [Range(0f, 24f)] public float timeOfDay = 12f;
        public bool autoAdvanceTime = true;
        /// <summary>
        /// Game hours per real second; at 0.5 a full 24-hour cycle takes 48 seconds.
        /// </summary>
        public float timeScale = 0.5f;

        [Header("Colors")]
        public Color dawnColor = new Color(1f, 0.5f, 0.2f);
        public Color dayColor = new Color(0.7f, 0.8f, 1f);
        public Color duskColor = new Color(1f, 0.4f, 0.1f);
        public Color nightColor = new Color(0.05f, 0.05f, 0.15f);

        public Action<Color> onFogColorChanged;

        private Color _currentColor;

        private void OnEnable()
        {
            RenderSettings.fog = true;
            _currentColor = RenderSettings.fogColor;
        }

        private void Update()
        {
            // The modulo wraps past midnight: 23.9 plus a 0.25-hour step gives 24.15, stored as
            // 0.15.
            if (autoAdvanceTime)
                timeOfDay = (timeOfDay + Time.deltaTime * timeScale) % 24f;

            ApplyFogColor(GetTimeOfDayColor(timeOfDay));
        }

        /// <summary>
        /// Each six-hour quarter blends linearly between its two key colours; hour 9 is (9 - 6) / 6
        /// = 0.5, halfway from dawn to day. Hour 24, reachable through SetTimeOfDay, maps to pure
        /// night.
        /// </summary>
        private Color GetTimeOfDayColor(float hour)
        {
            if (hour < 6f)   return Color.Lerp(nightColor, dawnColor, hour / 6f);
            if (hour < 12f)  return Color.Lerp(dawnColor, dayColor, (hour - 6f) / 6f);
            if (hour < 18f)  return Color.Lerp(dayColor, duskColor, (hour - 12f) / 6f);
            return Color.Lerp(duskColor, nightColor, (hour - 18f) / 6f);
        }

        private void ApplyFogColor(Color color)
        {
            if (_currentColor == color) return;
            _currentColor = color;
            RenderSettings.fogColor = color;
            onFogColorChanged?.Invoke(color);
        }

        public void SetFogEnabled(bool enabled) => RenderSettings.fog = enabled;

        public void SetTimeOfDay(float hour)
        {
            timeOfDay = Mathf.Clamp(hour, 0f, 24f);
            autoAdvanceTime = false;
        }
    }
}
