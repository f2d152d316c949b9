/*
 * Drives a body-part visibility submenu: the body icon fades the main menu out and this menu in,
 * the exit button reverses that, and each part icon toggles one body part on the character
 * customizer. Each entry keeps its own visible flag. The flag is reset to true at start, read back
 * from the customizer each time the menu opens, and flipped on click, and the icon is recoloured
 * after every change. Only one menu switch coroutine runs at a time; starting a new one stops the
 * old one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CuteRPGPack
{
    /// <summary>
    /// One toggle row. partSuffix is the key passed to the customizer's get and set calls, and
    /// isVisible holds the last known state used for colouring.
    /// </summary>
    [Serializable]
    public class BodyPartEntry
    {
        [Tooltip("Icon Image with UIFeedback")]
        public Image icon;
        [Tooltip("Part name suffix after '_'. E.g. Head, Chest, Arm, Belly, Legs, Foot, Hands")]
        public string partSuffix;

        [HideInInspector] public bool isVisible = true;
    }

    public class BodyVisibilityController : MonoBehaviour
    {
        [Header("Menu References")]
        [Tooltip("Main menu CanvasGroup")]
        [SerializeField] private CanvasGroup menu1CanvasGroup;
        [Tooltip("Body visibility menu CanvasGroup")]
        [SerializeField] private CanvasGroup bodyVisibilityMenuCanvasGroup;
        [Tooltip("Body icon that opens this menu")]
        [SerializeField] private Image bodyIcon;
        [Tooltip("Exit button inside body visibility menu")]
        [SerializeField] private Image exitButton;

        [Header("Character")]
        [SerializeField] private CharacterCustomizer customizer;

        [Header("Fade")]
        [SerializeField] private float fadeDuration = 0.25f;

        [Header("Body Part Icons")]
        [SerializeField] private List<BodyPartEntry> bodyParts = new List<BodyPartEntry>();

        [Header("Icon Colors")]
        [SerializeField] private Color visibleColor = new Color(0.3f, 0.85f, 0.3f, 1f);
        [SerializeField] private Color hiddenColor = new Color(0.85f, 0.2f, 0.2f, 1f);

        /// <summary>
        /// Guards OpenMenu and CloseMenu so repeated clicks don't restart a switch that is already
        /// done or under way.
        /// </summary>
        private bool _isOpen;
        private Coroutine _fadeRoutine;

        void Start()
        {
            SetCanvasGroupState(bodyVisibilityMenuCanvasGroup, false, true);
            SetCanvasGroupState(menu1CanvasGroup, true, true);
            _isOpen = false;

            foreach (var entry in bodyParts)
            {
                entry.isVisible = true;
                RefreshIconColor(entry);
            }

            AddClick(bodyIcon, OpenMenu);
            AddClick(exitButton, CloseMenu);
            foreach (var entry in bodyParts)
            {
                // In C#, each foreach iteration gets its own entry variable, so every lambda
                // toggles the entry it was built for.
                AddClick(entry.icon, () => TogglePart(entry));
            }
        }

        public void OpenMenu()
        {
            if (_isOpen) return;
            _isOpen = true;

            // Icons are resynced before the fade so their colours match the customizer's current
            // state, not just the toggles made here.
            SyncIconsFromCustomizer();
            FadeSwitch(menu1CanvasGroup, false, bodyVisibilityMenuCanvasGroup, true);
        }

        public void CloseMenu()
        {
            if (!_isOpen) return;
            _isOpen = false;

            FadeSwitch(bodyVisibilityMenuCanvasGroup, false, menu1CanvasGroup, true);
        }

        private void TogglePart(BodyPartEntry entry)
        {
            entry.isVisible = !entry.isVisible;
            customizer?.SetBodyPartVisible(entry.partSuffix, entry.isVisible);
            RefreshIconColor(entry);
        }

        private void RefreshIconColor(BodyPartEntry entry)
        {
            if (entry.icon == null) return;
            Color c = entry.isVisible ? visibleColor : hiddenColor;
            // The hover tint sits a quarter of the way to white. The default green (0.3, 0.85,
            // 0.3) becomes about (0.475, 0.89, 0.475).
            Color hover = Color.Lerp(c, Color.white, 0.25f);
            // When the icon has a UIFeedback, the colours go through its SetColors with the
            // lightened tint as the middle argument; otherwise the Image colour is set directly.
            var fb = entry.icon.GetComponent<UIFeedback>();
            if (fb != null)
                fb.SetColors(c, hover, c);
            else
                entry.icon.color = c;
        }

        private void SyncIconsFromCustomizer()
        {
            if (customizer == null) return;
            foreach (var entry in bodyParts)
            {
                entry.isVisible = customizer.GetBodyPartVisible(entry.partSuffix);
                RefreshIconColor(entry);
            }
        }

        private void FadeSwitch(CanvasGroup fadeOut, bool outActive, CanvasGroup fadeIn, bool inActive)
        {
            // Stopping the previous routine leaves its groups at whatever alpha they had reached,
            // and the new routine starts fadeOut from that alpha.
            if (_fadeRoutine != null) StopCoroutine(_fadeRoutine);
            _fadeRoutine = StartCoroutine(FadeSwitchRoutine(fadeOut, fadeIn));
        }

        private IEnumerator FadeSwitchRoutine(CanvasGroup fadeOut, CanvasGroup fadeIn)
        {
            float elapsed = 0f;
            float startAlphaOut = fadeOut.alpha;

            // The incoming group starts invisible and unclickable, and becomes interactive only
            // after the loop ends.
            fadeIn.alpha = 0f;
            fadeIn.interactable = false;
            fadeIn.blocksRaycasts = false;

            while (elapsed < fadeDuration)
            {
                // Unscaled time keeps the fade running while Time.timeScale is 0. With
                // fadeDuration 0.25 and 0.1 s elapsed, t is 0.4, so fadeOut is at 60% of its start
                // alpha and fadeIn at 0.4. A fadeDuration of zero or less skips the loop and snaps
                // straight to the end state.
                elapsed += Time.unscaledDeltaTime;
                float t = Mathf.Clamp01(elapsed / fadeDuration);
                fadeOut.alpha = Mathf.Lerp(startAlphaOut, 0f, t);
                fadeIn.alpha = Mathf.Lerp(0f, 1f, t);
                yield return null;
            }

            SetCanvasGroupState(fadeOut, false, true);
            SetCanvasGroupState(fadeIn, true, true);
            _fadeRoutine = null;
        }

        private static void SetCanvasGroupState(CanvasGroup cg, bool active, bool immediate)
        {
            if (cg == null) return;
            cg.alpha = active ? 1f : 0f;
            cg.interactable = active;
            cg.blocksRaycasts = active;
        }

        private static void AddClick(Image image, Action action)
        {
            // Reuses the image's UIFeedback or adds one, so a click target needs nothing but the
            // Image.
            if (image == null || action == null) return;
            var feedback = image.GetComponent<UIFeedback>();
            if (feedback == null) feedback = image.gameObject.AddComponent<UIFeedback>();
            feedback.SetOnClick(action);
        }
    }
}
