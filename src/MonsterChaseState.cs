/*
 * Moves a monster toward its target at chase speed, switching to attack within AttackRange or to
 * patrol when the target is lost, and stops the motor on exit.
 */
using UnityEngine;

namespace CuteRPGPack
{
    public class MonsterChaseState : ICharacterState
    {
        private readonly MonsterController monster;
        private Vector3 _lastDestination;
        private const float DestinationThreshold = 0.5f;

        public MonsterChaseState(MonsterController monster)
        {
            this.monster = monster;
        }

        public void Enter()
        {
            monster.Motor.SetAgentSpeed(monster.Data.ChaseSpeed);
            // Infinity makes the first distance check pass, so a path is requested on the first
            // Update.
            _lastDestination = Vector3.positiveInfinity;
        }

        public void Update()
        {
            if (!monster.HasTarget)
            {
                monster.TransitionTo(monster.PatrolState);
                return;
            }

            if (monster.DistanceToTarget <= monster.Data.AttackRange)
            {
                monster.TransitionTo(monster.AttackState);
                return;
            }

            Vector3 targetPos = monster.Target.position;
            // Repaths only when the target has moved more than 0.5 units from the last
            // destination, compared squared against 0.25.
            if ((targetPos - _lastDestination).sqrMagnitude > DestinationThreshold * DestinationThreshold)
            {
                monster.Motor.SetDestination(targetPos);
                _lastDestination = targetPos;
            }
        }

        public void Exit()
        {
            monster.Motor.Stop();
        }
    }
}
