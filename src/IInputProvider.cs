using System;
using UnityEngine;

namespace CuteRPGPack
{
    /// <summary>
    /// Single gateway to hardware input; consumers read these values and events instead of polling
    /// input systems.
    /// </summary>
    public interface IInputProvider
    {
        // Hardware-derived values — written by the controller, read by consumers
        Vector2 MoveInput { get; }
        bool    JumpPressed  { get; }
        bool    AttackPressed { get; }
        bool    IsRightMouseHeld { get; }

        // Hardware-derived values — raw per-frame deltas from input system
        Vector2 MouseDelta  { get; }
        float   ScrollDelta { get; }

        // Semantic action events — nothing else should talk to input systems directly
        event Action<int> OnEmoteTriggered;      // 1-based emote index
        /// <summary>
        /// Skill indices are 0-based, unlike emote indices; keep their index math separate.
        /// </summary>
        event Action<int> OnSkillRequested;      // 0-based skill index

        // Left-click ground targeting — provider detects, Controller decides whether to act
        event Action<Ray> OnGroundClickRequested;

        // Left-click on a world object that implements IDamageable
        event Action<IDamageable> OnTargetClicked;

        // Controller disables this during attack animations and death
        bool IsBlocked { get; }

        // Called by RPGCharacterController to lock/unlock player input
        void SetInputBlocked(bool blocked);
    }
}
