using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace CuteRPGPack
{
    // =============================================================================
    // PlayerInputHandler.cs
    // Input provider for the human player. Reads Keyboard.current and
    // Mouse.current every frame (null-safe when a device is missing) and raises
    // the same IInputProvider values and events HunterAIInput raises for a
    // Hunter, so the character's systems need no special player branch.
    //
    // Key map:
    //   W A S D / Arrows    move               Space        jump
    //   F                   attack             Z X C V      skill slots 0-3
    //   4 5 6 7 8 9         emotes 1-6         Left click   target / ground
    //   Right mouse, mouse delta, scroll wheel → camera values
    // Left alone (read by other scripts): E preview menu, 1 2 3 and +/- level
    // test, F1 slow motion, F2 screenshot, Left Shift run.
    //
    // Key notes:
    //   - Left click casts a ray from Camera.main through the mouse. A hit on an
    //     IDamageable (on the collider's object or a parent, not this character)
    //     raises OnTargetClicked; anything else raises OnGroundClickRequested
    //     with the ray, and the receiver does its own ground raycast.
    //   - Double clicks are not detected here: PlayerTargetingSystem turns two
    //     quick target clicks into an attack, MovementDestinationProvider two
    //     quick ground clicks into a run.
    //   - JumpPressed / AttackPressed hold from one Update to the next, so every
    //     reader sees a press once, whatever the script order.
    //   - While blocked nothing gets through: no move, presses, skills, emotes
    //     or clicks.
    // =============================================================================
    public class PlayerInputHandler : MonoBehaviour, IInputProvider
    {
        [Header("Click")]
        [Tooltip("Length of the left-click ray from the main camera.")]
        [SerializeField] private float clickRayDistance = 300f;
        [Tooltip("Layers the left-click ray can hit (monsters and ground).")]
        [SerializeField] private LayerMask clickableLayers = ~0;

        // -------------------------------------------------------------------------
        // IInputProvider — Core Navigation
        // -------------------------------------------------------------------------
        public Vector2 MoveInput { get; private set; } = Vector2.zero;

        // -------------------------------------------------------------------------
        // IInputProvider — One-Frame Impulses
        // -------------------------------------------------------------------------
        public bool JumpPressed   { get; private set; } = false;
        public bool AttackPressed { get; private set; } = false;

        // -------------------------------------------------------------------------
        // IInputProvider — Camera
        // -------------------------------------------------------------------------
        public bool IsRightMouseHeld { get; private set; } = false;
        public Vector2 MouseDelta    { get; private set; } = Vector2.zero;
        public float ScrollDelta     { get; private set; } = 0f;

        // -------------------------------------------------------------------------
        // IInputProvider — Intents
        // -------------------------------------------------------------------------
        public event Action<int> OnEmoteTriggered;
        public event Action<int> OnSkillRequested;
        public event Action<Ray> OnGroundClickRequested;
        public event Action<IDamageable> OnTargetClicked;

        // -------------------------------------------------------------------------
        // Private References
        // -------------------------------------------------------------------------
        // This character's own IDamageable: clicking its body is a ground click.
        private IDamageable _self;

        private void Awake()
        {
            _self = GetComponent<IDamageable>();
        }

        // -------------------------------------------------------------------------
        // IsBlocked
        // -------------------------------------------------------------------------
        // True while the preview menu is open or the character is dead.
        public bool IsBlocked { get; private set; } = false;

        public void SetInputBlocked(bool blocked)
        {
            IsBlocked = blocked;
            if (blocked)
                ClearValues();
        }

        // -------------------------------------------------------------------------
        // Per-Frame Read
        // -------------------------------------------------------------------------
        private void Update()
        {
            if (IsBlocked) return;

            ClearValues();
            ReadKeyboard(Keyboard.current);
            ReadMouse(Mouse.current);
        }

        private void ReadKeyboard(Keyboard kb)
        {
            if (kb == null) return;

            float x = (kb.dKey.isPressed || kb.rightArrowKey.isPressed ? 1f : 0f)
                    - (kb.aKey.isPressed || kb.leftArrowKey.isPressed  ? 1f : 0f);
            float y = (kb.wKey.isPressed || kb.upArrowKey.isPressed    ? 1f : 0f)
                    - (kb.sKey.isPressed || kb.downArrowKey.isPressed  ? 1f : 0f);
            MoveInput = new Vector2(x, y).normalized;

            JumpPressed   = kb.spaceKey.wasPressedThisFrame;
            AttackPressed = kb.fKey.wasPressedThisFrame;

            if (kb.zKey.wasPressedThisFrame) OnSkillRequested?.Invoke(0);
            if (kb.xKey.wasPressedThisFrame) OnSkillRequested?.Invoke(1);
            if (kb.cKey.wasPressedThisFrame) OnSkillRequested?.Invoke(2);
            if (kb.vKey.wasPressedThisFrame) OnSkillRequested?.Invoke(3);

            if (kb.digit4Key.wasPressedThisFrame) OnEmoteTriggered?.Invoke(1);
            if (kb.digit5Key.wasPressedThisFrame) OnEmoteTriggered?.Invoke(2);
            if (kb.digit6Key.wasPressedThisFrame) OnEmoteTriggered?.Invoke(3);
            if (kb.digit7Key.wasPressedThisFrame) OnEmoteTriggered?.Invoke(4);
            if (kb.digit8Key.wasPressedThisFrame) OnEmoteTriggered?.Invoke(5);
            if (kb.digit9Key.wasPressedThisFrame) OnEmoteTriggered?.Invoke(6);
        }

        private void ReadMouse(Mouse mouse)
        {
            if (mouse == null) return;

            IsRightMouseHeld = mouse.rightButton.isPressed;
            MouseDelta       = mouse.delta.ReadValue();
            ScrollDelta      = mouse.scroll.ReadValue().y;

            if (mouse.leftButton.wasPressedThisFrame)
                HandleLeftClick(mouse.position.ReadValue());
        }

        private void HandleLeftClick(Vector2 screenPosition)
        {
            Camera cam = Camera.main;
            if (cam == null) return;

            Ray ray = cam.ScreenPointToRay(screenPosition);

            if (Physics.Raycast(ray, out RaycastHit hit, clickRayDistance, clickableLayers))
            {
                IDamageable target = hit.collider.GetComponentInParent<IDamageable>();
                if (target != null && target != _self)
                {
                    OnTargetClicked?.Invoke(target);
                    return;
                }
            }

            OnGroundClickRequested?.Invoke(ray);
        }

        private void ClearValues()
        {
            MoveInput        = Vector2.zero;
            JumpPressed      = false;
            AttackPressed    = false;
            IsRightMouseHeld = false;
            MouseDelta       = Vector2.zero;
            ScrollDelta      = 0f;
        }
    }
}
