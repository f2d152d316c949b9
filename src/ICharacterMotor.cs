/*
 * Movement contract for a character: destination-based or velocity-based motion, stopping,
 * jumping, air facing and warping, plus moving, speed and grounded state with jump and landing
 * events.
 */
using UnityEngine;

namespace CuteRPGPack
{
    public interface ICharacterMotor
    {
        bool IsMoving { get; }
        float CurrentSpeed { get; }
        bool IsGrounded { get; }

        event System.Action OnLanded;
        event System.Action OnJumped;

        void SetDestination(Vector3 destination);
        void MoveWithVelocity(Vector3 worldVelocity);
        void Stop();
        void Jump(float force);
        void SetAirRotation(Quaternion rotation);

        /// <summary>Teleports the character to a position without physics simulation.</summary>
        void Warp(Vector3 position);
    }
}
