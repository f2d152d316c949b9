/*
 * Ends a monster's behavior: Enter stops the motor, plays death and calls the controller's
 * OnDeath, and the empty Update and Exit do nothing afterward.
 */
using UnityEngine;

namespace CuteRPGPack
{
    public class MonsterDeadState : ICharacterState
    {
        private readonly MonsterController monster;

        public MonsterDeadState(MonsterController monster)
        {
            this.monster = monster;
        }

        public void Enter()
        {
            monster.Motor.Stop();
            monster.Animator.TriggerDeath();
            monster.OnDeath();
        }

        public void Update() { }
        public void Exit() { }
    }
}
