using UnityEngine;
using CuteRPGPack;

// =============================================================================
// HunterAIInput.cs
// Input provider for an AI-driven Hunter character. Raises the same
// IInputProvider events a player's input would, so the character's systems
// need no special branch for automated control. Commands are issued by
// HunterBrain.
//
// Key notes:
//   - FireTargetClicked(IDamageable) is the Hunter analog of a player click.
//     It always receives a live IDamageable, never a raycast hit.
//   - PressAttack() sets a one-frame impulse that is cleared in LateUpdate.
//   - RequestSkill(int) raises OnSkillRequested for the given slot.
//   - CancelTargetAttack() raises a ground-click ray at the Hunter's own
//     position.
// =============================================================================
public class HunterAIInput : MonoBehaviour, IInputProvider
{
    // -------------------------------------------------------------------------
    // IInputProvider — Core Navigation
    // -------------------------------------------------------------------------
    public Vector2 MoveInput { get; private set; } = Vector2.zero;

    // -------------------------------------------------------------------------
    // IInputProvider — One-Frame Impulses
    // -------------------------------------------------------------------------
    // Hunter is a ground hero; jump stays false but the property is present to
    // satisfy the interface and allow CharacterController to read it safely.
    public bool JumpPressed => false;

    // Set by PressAttack(), cleared at the end of every frame.
    public bool AttackPressed { get; private set; } = false;

    // -------------------------------------------------------------------------
    // IInputProvider — Camera & UI (No-ops for a 3D AI body)
    // -------------------------------------------------------------------------
    // These exist purely to satisfy the interface so callers that already handle
    // IInputProvider don't need a special Hunter branch.
    public bool IsRightMouseHeld        => false;
    public Vector2 MouseDelta           => Vector2.zero;
    public float ScrollDelta            => 0f;

    // -------------------------------------------------------------------------
    // IInputProvider — Intents
    // -------------------------------------------------------------------------
    public event System.Action<int> OnEmoteTriggered;
    public event System.Action<int> OnSkillRequested;
    public event System.Action<Ray> OnGroundClickRequested;
    public event System.Action<IDamageable> OnTargetClicked;

    // -------------------------------------------------------------------------
    // Command Surface — Called by HunterBrain
    // -------------------------------------------------------------------------
    public void PressAttack()
    {
        // A blocked command is dropped, not queued, so it has no effect after input is unblocked
        // again.
        if (IsBlocked) return;
        AttackPressed = true;
    }

    // FireTargetClicked(IDamageable) — always a live IDamageable. Never null,
    // never a raycast hit.
    public void FireTargetClicked(IDamageable target)
    {
        // A null target is dropped here, so OnTargetClicked subscribers never receive null.
        if (IsBlocked || target == null) return;
        OnTargetClicked?.Invoke(target);
    }

    public void RequestSkill(int index)
    {
        if (IsBlocked) return;
        // The slot index is passed through unchecked. Range checks are left to the subscribers.
        OnSkillRequested?.Invoke(index);
    }

    // Sends a ground click straight down at the Hunter's own position.
    public void CancelTargetAttack()
    {
        if (IsBlocked) return;
        // HunterBrain calls this whenever it drops a target, so a ground click at the Hunter's own
        // spot is the signal that stops the current attack.
        OnGroundClickRequested?.Invoke(new Ray(transform.position, Vector3.down));
    }

    // -------------------------------------------------------------------------
    // IsBlocked
    // -------------------------------------------------------------------------
    // True when input is blocked: no attack, no target click, no move.
    public bool IsBlocked { get; private set; } = false;

    public void SetInputBlocked(bool blocked)
    {
        IsBlocked = blocked;
        // Blocking also clears pending state, so a move or an attack set earlier in this frame is
        // not read afterward. Unblocking restores nothing.
        if (blocked)
        {
            MoveInput = Vector2.zero;
            AttackPressed = false;
        }
    }

    // Always clear one-frame impulses at the end of the frame
    private void LateUpdate()
    {
        // LateUpdate runs after every Update, so a press made during Update is cleared before the
        // next frame. AttackPressed stays true for two frames only if PressAttack is called again.
        AttackPressed = false;
    }
}
