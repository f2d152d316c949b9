/*
 * Moves a character with a NavMeshAgent while it is grounded and hands control to a Rigidbody
 * during a jump. On the ground the body is fully frozen so the agent owns position and rotation.
 * Jump stops the agent, unfreezes the body and applies an upward impulse. While airborne,
 * MoveWithVelocity and SetAirRotation only store targets that FixedUpdate blends in. Update
 * watches for landing, and Land refreezes the body, snaps the agent back onto the NavMesh and
 * restores agent control.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

namespace CuteRPGPack
{
    [RequireComponent(typeof(NavMeshAgent))]
    [RequireComponent(typeof(Rigidbody))]
    public class CharacterMotor : MonoBehaviour, ICharacterMotor
    {
        [Header("Jump")]
        [SerializeField] private float groundCheckDistance = 0.25f;
        [SerializeField] private LayerMask groundLayer = ~0;

        private NavMeshAgent agent;
        private Rigidbody rb;
        private bool isJumping;
        private float jumpTimer;
        /// <summary>
        /// Seconds after takeoff when landing is not checked, so the ray that still touches the
        /// ground at liftoff cannot end the jump at once.
        /// </summary>
        private const float JumpGracePeriod = 0.15f;
        private Vector3 desiredAirVelocity;
        private Quaternion desiredAirRotation;

        public event Action OnLanded;
        public event Action OnJumped;

        public bool IsMoving
        {
            get => isJumping ? rb.linearVelocity.magnitude > 0.1f : agent.velocity.magnitude > 0.1f;
        }

        public float CurrentSpeed
        {
            get => isJumping ? rb.linearVelocity.magnitude : agent.velocity.magnitude;
        }

        public bool IsNavigating => !isJumping && (agent.hasPath || agent.pathPending);

        public bool ReachedDestination
        {
            get
            {
                if (isJumping || agent.pathPending)
                    return false;

                // With the stoppingDistance of 0.15 set in Awake, this accepts up to 0.25
                // remaining; arrival also needs no path or a speed under 0.1 (squared 0.01).
                if (agent.remainingDistance <= agent.stoppingDistance + 0.1f)
                    return !agent.hasPath || agent.velocity.sqrMagnitude < 0.01f;

                return false;
            }
        }

        public bool IsGrounded { get; private set; } = true;

        private void Awake()
        {
            agent = GetComponent<NavMeshAgent>();
            agent.angularSpeed = 720f;
            agent.acceleration = 60f;
            agent.stoppingDistance = 0.15f;

            rb = GetComponent<Rigidbody>();
            rb.interpolation = RigidbodyInterpolation.None;
            rb.isKinematic = false;
            rb.constraints = RigidbodyConstraints.FreezeAll;
        }

        private void Update()
        {
            if (!isJumping) return;

            jumpTimer += Time.deltaTime;

            // Landing needs the grace period to have passed, a falling or level vertical velocity
            // and a ground hit, so the rising arc never lands.
            if (jumpTimer > JumpGracePeriod && rb.linearVelocity.y <= 0f && CheckGrounded())
            {
                Land();
            }
        }

        private void FixedUpdate()
        {
            if (!isJumping) return;

            if (desiredAirVelocity.sqrMagnitude > 0.01f)
            {
                Vector3 cur = rb.linearVelocity;
                // Eases only horizontal velocity 25% toward the target per physics step and keeps
                // the vertical part for gravity; clearing the target afterward means steering
                // stops unless it is sent again before the next step.
                rb.linearVelocity = Vector3.Lerp(cur, new Vector3(desiredAirVelocity.x, cur.y, desiredAirVelocity.z), 0.25f);
                desiredAirVelocity = Vector3.zero;
            }

            rb.MoveRotation(Quaternion.Slerp(rb.rotation, desiredAirRotation, 0.2f));
        }

        public void Jump(float force)
        {
            if (!IsGrounded || isJumping) return;

            // The agent stops writing the transform so it does not fight the Rigidbody during the
            // jump.
            agent.isStopped = true;
            agent.velocity = Vector3.zero;
            agent.updatePosition = false;
            agent.updateRotation = false;

            rb.interpolation = RigidbodyInterpolation.Interpolate;
            rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
            desiredAirRotation = rb.rotation;
            rb.linearVelocity = Vector3.zero;
            rb.AddForce(Vector3.up * force, ForceMode.Impulse);

            isJumping = true;
            jumpTimer = 0f;
            IsGrounded = false;
            OnJumped?.Invoke();
        }

        private void Land()
        {
            isJumping = false;

            rb.interpolation = RigidbodyInterpolation.None;
            rb.constraints = RigidbodyConstraints.FreezeAll;

            // Snaps the agent to the nearest NavMesh point within 5 units of the landing spot; if
            // none is found, control returns without a warp.
            if (NavMesh.SamplePosition(transform.position, out NavMeshHit hit, 5f, NavMesh.AllAreas))
            {
                agent.Warp(hit.position);
            }

            agent.updatePosition = true;
            agent.updateRotation = true;

            agent.isStopped = false;
            IsGrounded = true;
            OnLanded?.Invoke();
        }

        private bool CheckGrounded()
        {
            // Starting 0.1 above the pivot, the default check distance of 0.25 reaches 0.15 below
            // it.
            Vector3 rayStart = transform.position + Vector3.up * 0.1f;
            return Physics.Raycast(rayStart, Vector3.down, groundCheckDistance, groundLayer, QueryTriggerInteraction.Ignore);
        }

        public void SetDestination(Vector3 destination)
        {
            if (isJumping) return;
            agent.isStopped = false;
            agent.updatePosition = true;
            agent.SetDestination(destination);
        }

        public void SetAgentSpeed(float speed)
        {
            agent.speed = speed;
        }

        public void MoveWithVelocity(Vector3 worldVelocity)
        {
            if (isJumping)
            {
                desiredAirVelocity = worldVelocity;
                return;
            }

            // A real velocity clears any click path so direct input overrides navigation; a
            // near-zero one only sets velocity.
            if (worldVelocity.sqrMagnitude > 0.01f)
                agent.ResetPath();

            agent.velocity = worldVelocity;
        }

        public void SetAirRotation(Quaternion rotation)
        {
            if (isJumping) desiredAirRotation = rotation;
        }

        public void Stop()
        {
            if (isJumping) return;
            agent.ResetPath();
            agent.velocity = Vector3.zero;
            agent.isStopped = true;
        }

        public void Warp(Vector3 position)
        {
            // During a jump only the transform moves, since the agent is not updating position
            // until landing.
            if (isJumping)
            {
                transform.position = position;
                return;
            }
            agent.Warp(position);
            transform.position = position;
        }
    }
}
