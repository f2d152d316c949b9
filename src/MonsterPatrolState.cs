/*
 * Wanders a monster around its spawn point: it walks to a random point, waits two seconds on
 * arrival, then picks another, switching to chase as soon as it has a target.
 */
using UnityEngine;

namespace CuteRPGPack
{
    public class MonsterPatrolState : ICharacterState
    {
        private readonly MonsterController monster;
        private float waitTimer;
        private const float WaitDuration = 2f;
        private bool waiting;

        public MonsterPatrolState(MonsterController monster)
        {
            this.monster = monster;
        }

        public void Enter()
        {
            monster.Motor.SetAgentSpeed(monster.Data.WalkSpeed);
            PickNewDestination();
        }

        public void Update()
        {
            if (monster.HasTarget)
            {
                monster.TransitionTo(monster.ChaseState);
                return;
            }

            if (waiting)
            {
                waitTimer -= Time.deltaTime;
                if (waitTimer <= 0f)
                {
                    waiting = false;
                    PickNewDestination();
                }
                return;
            }

            if (monster.Motor.ReachedDestination)
            {
                waiting = true;
                waitTimer = WaitDuration;
                // Stop sets isStopped, which the next SetDestination clears, so the monster holds
                // still until a new point is chosen.
                monster.Motor.Stop();
            }
        }

        public void Exit() { }

        private void PickNewDestination()
        {
            Vector3 origin = monster.SpawnPoint;
            Vector2 random = Random.insideUnitCircle * monster.Data.PatrolRadius;
            // The offset stays at spawn height; with radius 5 and a unit-circle sample of (0.4,
            // -0.6) it is (2, 0, -3).
            Vector3 dest = origin + new Vector3(random.x, 0f, random.y);
            monster.Motor.SetDestination(dest);
        }
    }
}
