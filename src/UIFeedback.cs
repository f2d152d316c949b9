/*
 * Gives a UI Image hover, press and selection feedback. Pointer events set flags and a target
 * colour. Update eases the scale and colour toward their targets each frame. Unscaled time keeps
 * the animation running while Time.timeScale is zero. A click plays a sound and runs the single
 * action stored by SetOnClick, and setters let other code change the selection state and the
 * palette.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CuteRPGPack
{
    [RequireComponent(typeof(Image))]
    public class UIFeedback : MonoBehaviour,
        IPointerEnterHandler,
        IPointerExitHandler,
        IPointerDownHandler,
        IPointerUpHandler,
        IPointerClickHandler
    {
        [Header("Scale")]
        [SerializeField] private float hoverScale = 1.12f;
        [SerializeField] private float pressScale = 0.88f;
        [SerializeField] private float scaleSpeed = 14f;

        [Header("Colors")]
        [SerializeField] private Color normalColor = Color.white;
        [SerializeField] private Color hoverColor = new Color(1f, 1f, 0.75f, 1f);
        [SerializeField] private Color selectedColor = new Color(1f, 0.82f, 0.18f, 1f);
        [SerializeField] private float colorSpeed = 10f;

        [Header("Selected Pulse")]
        [SerializeField] private bool pulseWhenSelected = true;
        [SerializeField] private float pulseAmount = 0.05f;
        [SerializeField] private float pulseSpeed = 1.6f;

        private Image _image;
        private Vector3 _originalScale;
        private bool _isHovered;
        private bool _isPressed;
        private bool _isSelected;
        /// <summary>
        /// Awake fills this only while it still has the default clear colour, so a target set
        /// earlier is kept.
        /// </summary>
        private Color _targetColor;
        private Action _onClick;

        private void Awake()
        {
            _image = GetComponent<Image>();
            // Every scale target is a multiple of this scale, captured once in Awake.
            _originalScale = transform.localScale;
            if (_targetColor == default)
                _targetColor = normalColor;
        }

        private void OnEnable()
        {
            // Enabling snaps the image straight to the target colour, with no fade.
            if (_image)
                _image.color = _targetColor;
        }

        private void Update()
        {
            UpdateScale();
            UpdateColor();
        }

        private void UpdateScale()
        {
            Vector3 target;

            // Priority: pressed, then hovered, then selected pulse, then rest.
            if (_isPressed)
                target = _originalScale * pressScale;
            else if (_isHovered)
                target = _originalScale * hoverScale;
            else if (pulseWhenSelected && _isSelected)
                target = _originalScale * (1f + Mathf.Sin(Time.unscaledTime * pulseSpeed * Mathf.PI * 2f) * pulseAmount);
            else
                target = _originalScale;

            // Lerping from the current value gives exponential easing: at 60 fps with scaleSpeed
            // 14, each frame closes about 23% of the remaining gap.
            transform.localScale = Vector3.Lerp(transform.localScale, target, Time.unscaledDeltaTime * scaleSpeed);
        }

        private void UpdateColor()
        {
            if (_image)
                _image.color = Color.Lerp(_image.color, _targetColor, Time.unscaledDeltaTime * colorSpeed);
        }

        public void OnPointerEnter(PointerEventData e)
        {
            _isHovered = true;
            _targetColor = hoverColor;
            UIAudioHandler.PlayHover();
        }

        public void OnPointerExit(PointerEventData e)
        {
            _isHovered = false;
            // Leaving also clears the press, so dragging off does not leave the icon shrunk.
            _isPressed = false;
            _targetColor = _isSelected ? selectedColor : normalColor;
        }

        public void OnPointerDown(PointerEventData e)
        {
            _isPressed = true;
        }

        public void OnPointerUp(PointerEventData e)
        {
            _isPressed = false;
            // On release, selection beats hover for the colour.
            _targetColor = _isSelected ? selectedColor : (_isHovered ? hoverColor : normalColor);
        }

        public void OnPointerClick(PointerEventData e)
        {
            UIAudioHandler.PlayClick();
            _onClick?.Invoke();
        }

        public void SetOnClick(Action action)
        {
            _onClick = action;
        }

        public void SetSelected(bool selected)
        {
            _isSelected = selected;
            // While hovered, the hover colour stays; the new state takes effect on pointer exit.
            if (!_isHovered)
                _targetColor = selected ? selectedColor : normalColor;
        }

        public void SetNormalColor(Color color)
        {
            normalColor = color;
            if (!_isHovered && !_isSelected)
                _targetColor = color;
        }

        public void SetColors(Color normal, Color hover, Color selected)
        {
            normalColor = normal;
            hoverColor = hover;
            selectedColor = selected;
            if (!_isHovered)
                _targetColor = _isSelected ? selectedColor : normalColor;
        }

        /// <summary>
        /// All three palette colours and the current target get the new alpha. The image is written
        /// at once, so the change does not fade.
        /// </summary>
        public void SetAlpha(float alpha, bool immediate = false)
        {
            normalColor = new Color(normalColor.r, normalColor.g, normalColor.b, alpha);
            hoverColor = new Color(hoverColor.r, hoverColor.g, hoverColor.b, alpha);
            selectedColor = new Color(selectedColor.r, selectedColor.g, selectedColor.b, alpha);
            _targetColor = new Color(_targetColor.r, _targetColor.g, _targetColor.b, alpha);
            if (_image)
                _image.color = _targetColor;
        }

        public void ResetScale()
        {
            // Snaps back to the cached scale; Update keeps easing from there on the next frame.
            transform.localScale = _originalScale;
        }
    }
}
