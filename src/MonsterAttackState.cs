/*
 * Runs a monster's attacks while its target is in range, with one cooldown slot per entry in
 * AttackCooldowns. Enter stops movement and arms every slot with a short delay. Each Update ticks
 * the timers, leaves for patrol or chase once no attack animation is playing, turns toward the
 * target and starts the next ready attack.
 */
using UnityEngine;

namespace CuteRPGPack
{
    public class MonsterAttackState : ICharacterState
    {
        private readonly MonsterController monster;
        private float[] cooldownTimers;
        /// <summary>
        /// Leaving needs AttackRange plus this buffer while chase switches here at AttackRange, so
        /// with a range of 1.5 the state holds until the target passes 2.0.
        /// </summary>
        private const float ExitBuffer = 0.5f;
        private const float InitialDelay = 0.3f;

        public MonsterAttackState(MonsterController monster)
        {
            this.monster = monster;
        }

        public void Enter()
        {
            monster.Motor.Stop();
            // A null or empty array still yields one slot.
            int count = Mathf.Max(1, monster.Data.AttackCooldowns?.Length ?? 1);
            cooldownTimers = new float[count];
            for (int i = 0; i < cooldownTimers.Length; i++)
                cooldownTimers[i] = InitialDelay;
        }

        public void Update()
        {
            for (int i = 0; i < cooldownTimers.Length; i++)
            {
                if (cooldownTimers[i] > 0f)
                    cooldownTimers[i] -= Time.deltaTime;
            }

            if (!monster.HasTarget)
            {
                if (!monster.Animator.IsAttacking)
                    monster.TransitionTo(monster.PatrolState);
                return;
            }

            FaceTarget();

            if (monster.DistanceToTarget > monster.Data.AttackRange + ExitBuffer)
            {
                if (!monster.Animator.IsAttacking)
                    monster.TransitionTo(monster.ChaseState);
                return;
            }

            if (!monster.Animator.IsAttacking)
            {
                int next = FindNextAvailable();
                if (next >= 0)
                {
                    monster.Animator.TriggerAttack();
                    // The cooldown length is looked up by LastAttackIndex read after triggering,
                    // clamped into the array, or 1 second when there is no array.
                    cooldownTimers[next] = GetCooldown(monster.Data.AttackCooldowns, monster.Animator.LastAttackIndex);
                }
            }
        }

        public void Exit() { }

        private int FindNextAvailable()
        {
            int count = cooldownTimers.Length;
            for (int i = 0; i < count; i++)
            {
                // Searches from the slot after the last attack and wraps: with three slots and
                // LastAttackIndex 1 it checks 2, 0, then 1.
                int idx = (monster.Animator.LastAttackIndex + 1 + i) % count;
                if (cooldownTimers[idx] <= 0f)
                    return idx;
            }
            return -1;
        }

        private void FaceTarget()
        {
            Vector3 dir = monster.Target.position - monster.transform.position;
            dir.y = 0f;
            if (dir.sqrMagnitude < 0.001f) return;

            monster.transform.rotation = Quaternion.Slerp(
                monster.transform.rotation, Quaternion.LookRotation(dir), Time.deltaTime * 10f);
        }

        private static float GetCooldown(float[] cooldowns, int index)
        {
            if (cooldowns == null || cooldowns.Length == 0) return 1f;
            return cooldowns[Mathf.Clamp(index, 0, cooldowns.Length - 1)];
        }
    }
}
