/*
 * Keeps the most recently clicked living enemy as CurrentTarget. It raises OnTargetSelected on
 * each valid click and OnAttackRequested when the same target is clicked again within 0.3 s.
 * Targets that die are dropped each frame. Clicks arrive from an IInputProvider on the same
 * object, and the subscription follows the component's enabled state.
 */
using System;
using UnityEngine;

namespace CuteRPGPack
{
    /// <summary>
    /// Tracks the player's current enemy target.
    /// Primary attack target = last clicked enemy.
    /// Double-click target = request attack.
    /// </summary>
    public class PlayerTargetingSystem : MonoBehaviour
    {
        const float DoubleClickThreshold = 0.3f;

        public IDamageable CurrentTarget { get; private set; }

        public event Action<IDamageable> OnAttackRequested;
        public event Action<Transform> OnTargetSelected;

        IInputProvider _input;
        float _lastClickTime;
        IDamageable _lastClickedTarget;

        void Awake()
        {
            _input = GetComponent<IInputProvider>();
        }

        void OnEnable()
        {
            // An input provider must be present on this object, or this line throws.
            _input.OnTargetClicked += HandleTargetClicked;
        }

        void OnDisable()
        {
            _input.OnTargetClicked -= HandleTargetClicked;
        }

        void Update()
        {
            // Clearing both fields means the first click after a kill never counts as a second
            // click.
            if (CurrentTarget != null && CurrentTarget.IsDead)
            {
                CurrentTarget = null;
                _lastClickedTarget = null;
            }
        }

        void HandleTargetClicked(IDamageable damageable)
        {
            if (damageable == null || damageable.IsDead) return;

            // This is compared before the click time is updated. Clicks on the same enemy at 1.00
            // s and 1.25 s differ by 0.25, which is below 0.3, so an attack is requested.
            bool secondClick = damageable == _lastClickedTarget && Time.time - _lastClickTime < DoubleClickThreshold;

            CurrentTarget = damageable;
            _lastClickedTarget = damageable;
            _lastClickTime = Time.time;
            // Targets that are not Components report a null transform.
            OnTargetSelected?.Invoke((damageable as Component)?.transform);

            if (secondClick)
                OnAttackRequested?.Invoke(damageable);
        }

        public void ClearTarget()
        {
            CurrentTarget = null;
            _lastClickedTarget = null;
        }
    }
}
