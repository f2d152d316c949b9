/*
 * Turns character gameplay events into Animator parameter changes and direct state plays on the
 * base layer. Movement speed becomes a damped, normalized Speed float. Jump and landing drive the
 * Jump trigger and the IsGrounded bool. Death and revive jump straight to named states. Weapon
 * changes are stored and passed to the IAnimatorLayerController on the same object, which also
 * plays attacks for the stored weapon.
 */
using UnityEngine;

namespace CuteRPGPack
{
    /// <summary>
    /// Implements ICharacterAnimator.
    /// Handles locomotion, jump, and weapon layer transitions.
    /// </summary>
    public class CharacterAnimatorController : MonoBehaviour, ICharacterAnimator
    {
        [SerializeField] private Animator animator;

        [Tooltip("Speed at which animator Speed parameter equals 1")]
        [SerializeField] private float  maxSpeed        = 8f;

        [Tooltip("State to transition to after leaving jump")]
        [SerializeField] private string groundedStateName = "Locomotion";

        [SerializeField] private string deathStateName = "Death";

        /// <summary>
        /// Hashed once and shared by all instances, so parameter lookups avoid string hashing each
        /// call.
        /// </summary>
        private static readonly int SpeedHash     = Animator.StringToHash("Speed");
        private static readonly int IsGroundedHash = Animator.StringToHash("IsGrounded");
        private static readonly int JumpHash       = Animator.StringToHash("Jump");

        private IAnimatorLayerController layerController;
        private IWeaponClass currentWeaponClass;

        private void Awake()
        {
            // Fetched from the same GameObject; OnWeaponChanged and OnAttack call into it without
            // a null check, so it must be present.
            layerController = GetComponent<IAnimatorLayerController>();
            animator.SetBool(IsGroundedHash, true);
        }

        public void OnMove(float speed)
        {
            // For example, a speed of 4 with maxSpeed 8 gives 0.5; speeds above maxSpeed clamp to
            // 1 and negative ones to 0.
            float normalized = Mathf.Clamp01(speed / maxSpeed);
            // A damp time of 0.1 s moves the parameter gradually toward the new value instead of
            // jumping.
            animator.SetFloat(SpeedHash, normalized, 0.1f, Time.deltaTime);
        }

        public void OnJump()
        {
            animator.SetTrigger(JumpHash);
            animator.SetBool(IsGroundedHash, false);
        }

        public void OnLand()
        {
            // Clears an unconsumed Jump trigger so it cannot start a jump after the character has
            // already landed.
            animator.ResetTrigger(JumpHash);
            animator.SetBool(IsGroundedHash, true);
            // Forces a 0.2 s fixed-time crossfade on layer 0 into the grounded state, regardless
            // of the animator's own transitions.
            animator.CrossFadeInFixedTime(groundedStateName, 0.2f, 0);
        }

        private void jumpstart() {}

        public void OnWeaponChanged(IWeaponClass weaponClass)
        {
            currentWeaponClass = weaponClass;
            layerController.SetHoldingLayer(weaponClass);
        }

        public void OnAttack(int attackIndex)
        {
            // Attack requests are ignored until a weapon class has been set through
            // OnWeaponChanged.
            if (currentWeaponClass == null) return;
            layerController.PlayAttack(attackIndex, currentWeaponClass);
        }

        public void OnDeath()
        {
            // Force play death state immediately — bypasses all transition conditions.
            animator.Play(deathStateName, 0, 0f);
        }

        public void OnRevive()
        {
            // IsGrounded is restored before the grounded state starts, so its transitions do not
            // see the airborne value left from death.
            animator.SetBool(IsGroundedHash, true);
            animator.Play(groundedStateName, 0, 0f);
        }
    }
}
