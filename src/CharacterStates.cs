/*
 * Defines the three states the machine switches between. Each holds the machine and uses its
 * motor, animator, input and layer controller. Only the attacking and moving states transition on
 * their own, and always back to idle.
 */
using UnityEngine;

namespace CuteRPGPack
{
    public class AttackingState : ICharacterState
    {
        readonly CharacterStateMachine machine;
        int attackIndex;
        /// <summary>
        /// Set by Enter so that the first Update afterwards returns without checking
        /// IsAttackPlaying. Without it, the state could leave before the attack animation is
        /// reported as playing.
        /// </summary>
        bool _enteredThisFrame;

        public AttackingState(CharacterStateMachine machine)
        {
            this.machine = machine;
        }

        public void SetAttackIndex(int index)
        {
            attackIndex = index;
        }

        public void Enter()
        {
            _enteredThisFrame = true;
            machine.Motor.Stop();
            machine.CharacterAnimator.OnAttack(attackIndex);
        }

        public void Update()
        {
            if (_enteredThisFrame)
            {
                _enteredThisFrame = false;
                return;
            }

            if (!machine.LayerController.IsAttackPlaying)
            {
                machine.TransitionTo(machine.IdleState);
            }
        }

        public void Exit() { }
    }

    public class IdleState : ICharacterState
    {
        readonly CharacterStateMachine machine;

        public IdleState(CharacterStateMachine machine)
        {
            this.machine = machine;
        }

        public void Enter()
        {
            // Entering idle stops the agent and zeroes the animator's move value.
            machine.Motor.Stop();
            machine.CharacterAnimator.OnMove(0f);
        }

        public void Update() { }
        public void Exit() { }
    }

    public class MovingState : ICharacterState
    {
        readonly CharacterStateMachine machine;

        public MovingState(CharacterStateMachine machine)
        {
            this.machine = machine;
        }

        public void Enter() { }

        public void Update()
        {
            machine.CharacterAnimator.OnMove(machine.Motor.CurrentSpeed);

            // Goes idle only when the agent has stopped and input is under 0.1, the same threshold
            // the machine uses to enter moving.
            if (!machine.Motor.IsMoving)
            {
                if (machine.Input.MoveInput.magnitude < 0.1f)
                {
                    machine.TransitionTo(machine.IdleState);
                }
            }
        }

        public void Exit() { }
    }
}
