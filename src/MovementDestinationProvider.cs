/*
 * Turns player input into motor commands and drives the animator's Speed value. Each frame it
 * reads the move input vector, steering in the air or setting a walking or running velocity on the
 * ground. Ground clicks arrive as rays that set a destination, with a quick second click meaning
 * run. A level-up rescales walk and run speed from the values captured in Awake, and an
 * IMovementGate can block ground movement.
 */
using UnityEngine;    
using UnityEngine.InputSystem;

namespace CuteRPGPack
{
    public class MovementDestinationProvider : MonoBehaviour
    {
        [SerializeField] private StatScaler statScaler;

        [Header("Movement Settings")]
        [SerializeField] private float walkSpeed = 4f;
        [SerializeField] private float runSpeed = 8f;
        
        [Header("Double Click Settings")]
        [SerializeField] private float doubleClickTimeLimit = 0.3f;

        [Header("References")]
        [SerializeField] private LayerMask groundLayer;
        [SerializeField] private Transform cameraTransform;

        private IInputProvider inputProvider;
        private ICharacterMotor motor;
        private IMovementGate movementGate;
        private ICharacterLevel _levelSystem;
        private Animator animator;
        private float _baseWalkSpeed;
        private float _baseRunSpeed;
        private float smoothedSpeed = 0f;

        private float lastClickTime = 0f;

        public float RunSpeed => runSpeed;

        private void Awake()
        {
            inputProvider = GetComponent<IInputProvider>();
            motor = GetComponent<ICharacterMotor>();
            movementGate = GetComponent<IMovementGate>();
            _levelSystem = GetComponent<ICharacterLevel>();
            animator = GetComponent<Animator>();
            _baseWalkSpeed = walkSpeed;
            // Base speeds are kept so each level-up multiplies the inspector values, not already
            // scaled ones.
            _baseRunSpeed = runSpeed;
            if (cameraTransform == null && Camera.main != null)
                cameraTransform = Camera.main.transform;
        }

        private void OnEnable()
        {
            inputProvider.OnGroundClickRequested += HandleGroundClick;
            if (_levelSystem != null)
                _levelSystem.OnLevelUp += HandleLevelUp;
        }

        private void OnDisable()
        {
            inputProvider.OnGroundClickRequested -= HandleGroundClick;
            if (_levelSystem != null)
                _levelSystem.OnLevelUp -= HandleLevelUp;
        }

        private void HandleLevelUp(int newLevel)
        {
            float multiplier = statScaler != null ? statScaler.GetSpeedMultiplier(newLevel) : 1f;
            walkSpeed = _baseWalkSpeed * multiplier;
            runSpeed = _baseRunSpeed * multiplier;
        }

        private void Update()
        {
            HandleWASD();
            UpdateAnimation();
        }

        private void UpdateAnimation()
        {
            if (animator == null) return;

            float speed = motor.CurrentSpeed;
            float target = 0f;

            // Only a CharacterMotor supplies the navigation state used here; any other motor
            // leaves the target at 0.
            var cm = motor as CharacterMotor;
            if (cm != null)
            {
                if (cm.IsNavigating && !cm.ReachedDestination)
                {
                    // Moving faster than walkSpeed plus 0.5 counts as running: with walkSpeed 4, a
                    // speed of 5 gives 1 and a speed of 3 gives 0.75.
                    target = speed > walkSpeed + 0.5f ? 1f : 0.75f;
                }
                else if (!cm.IsNavigating && speed > 0.1f)
                {
                    target = speed > walkSpeed + 0.5f ? 1f : 0.75f;
                }
            }

            // Eases toward the target at a rate of 12 per second of frame time, then snaps tiny
            // values to 0 so the idle blend is reached exactly.
            smoothedSpeed = Mathf.Lerp(smoothedSpeed, target, Time.deltaTime * 12f);
            if (smoothedSpeed < 0.01f) smoothedSpeed = 0f;

            animator.SetFloat("Speed", smoothedSpeed);
        }

        private void HandleWASD()
        {
            Vector2 moveInput = inputProvider.MoveInput;
            if (moveInput.sqrMagnitude < 0.01f)
                return;

            // In the air the movement gate and shift are ignored, and steering always uses
            // walkSpeed plus a facing rotation.
            if (!motor.IsGrounded)
            {
                Vector3 moveDir = CalculateDirection(moveInput);
                Quaternion desiredRot = Quaternion.LookRotation(moveDir);
                motor.SetAirRotation(desiredRot);
                motor.MoveWithVelocity(moveDir * walkSpeed);
                return;
            }

            if (!movementGate.CanMove)
                return;

            Vector3 direction = CalculateDirection(moveInput);
            bool isShiftHeld = Keyboard.current != null && Keyboard.current.leftShiftKey.isPressed;
            float targetSpeed = isShiftHeld ? runSpeed : walkSpeed;

            motor.MoveWithVelocity(direction * targetSpeed);
        }

        private void HandleGroundClick(Ray ray)
        {
            if (!movementGate.CanMove)
                return;

            if (Physics.Raycast(ray, out RaycastHit hit, 300f, groundLayer))
            {
                // A hit within doubleClickTimeLimit, 0.3 seconds by default, of the last hit runs;
                // lastClickTime updates only on ground hits, so missed clicks do not count.
                float timeSinceLastClick = Time.time - lastClickTime;
    
                float targetSpeed;
    
                if (timeSinceLastClick <= doubleClickTimeLimit)
                {
                    targetSpeed = runSpeed; 
                }
                else
                {
                    targetSpeed = walkSpeed;
                }

                lastClickTime = Time.time;

                // Speed is applied only when the motor is a CharacterMotor; the destination is set
                // either way.
                var cm = motor as CharacterMotor;
                if (cm != null)
                    cm.SetAgentSpeed(targetSpeed);

                motor.SetDestination(hit.point);
            }
        }

        private Vector3 CalculateDirection(Vector2 input)
        {
            Vector3 cameraForward = cameraTransform.forward;
            cameraForward.y = 0;
            cameraForward.Normalize();

            Vector3 cameraRight = cameraTransform.right;
            cameraRight.y = 0;
            cameraRight.Normalize();

            // Camera axes are flattened and normalized so pitch does not slow movement, and a
            // diagonal input like (1, 1) still yields a unit-length direction.
            return (cameraForward * input.y + cameraRight * input.x).normalized;
        }
    }
}
