using UnityEngine;

namespace CuteRPGPack
{
    /// <summary>
    /// Drives the monster's Animator: Speed for locomotion, cycling attacks, hit reaction, death and revive.
    /// State names are clip names of the Animator's controller. The Animator sits on this GameObject so the
    /// attack clips' OnAttackHit events reach MonsterController.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class MonsterAnimator : MonoBehaviour
    {
        [Header("States")]
        [Tooltip("Idle/walk/run state blended by the Speed parameter (world units per second).")]
        [SerializeField] private string locomotionStateName = "Locomotion";
        [Tooltip("Attack states are this prefix + 1..AttackCount, e.g. Attack1, Attack2, Attack3.")]
        [SerializeField] private string attackStatePrefix = "Attack";
        [SerializeField] private string getHitStateName = "GetHit";
        [SerializeField] private string deathStateName = "Death";

        [Tooltip("Blend time back to locomotion after an attack or hit clip ends.")]
        [SerializeField] private float returnFadeDuration = 0.15f;

        private static readonly int SpeedHash = Animator.StringToHash("Speed");

        private Animator _animator;
        private MonsterController _controller;
        private float _attackEndTime;
        private float _oneShotEndTime;

        public bool IsAttacking => Time.time < _attackEndTime;
        public int LastAttackIndex { get; private set; } = -1;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
            _controller = GetComponent<MonsterController>();
        }

        private void Update()
        {
            // Back to locomotion once an attack or hit clip has played out.
            if (_oneShotEndTime > 0f && Time.time >= _oneShotEndTime)
            {
                _oneShotEndTime = 0f;
                _animator.CrossFadeInFixedTime(locomotionStateName, returnFadeDuration, 0);
            }
        }

        public void SetSpeed(float speed)
        {
            _animator.SetFloat(SpeedHash, speed, 0.1f, Time.deltaTime);
        }

        /// <summary>Plays the next attack; IsAttacking stays true until its clip ends.</summary>
        public void TriggerAttack()
        {
            LastAttackIndex = (LastAttackIndex + 1) % Mathf.Max(1, _controller.Data.AttackCount);
            _attackEndTime = Time.time + PlayOneShot(attackStatePrefix + (LastAttackIndex + 1));
        }

        public void TriggerGetDamage()
        {
            // A hit does not cut an attack short: its OnAttackHit event still has to land.
            if (IsAttacking) return;
            PlayOneShot(getHitStateName);
        }

        public void TriggerDeath()
        {
            _attackEndTime = 0f;
            _oneShotEndTime = 0f;
            _animator.Play(deathStateName, 0, 0f);
        }

        public void Revive()
        {
            _animator.Play(locomotionStateName, 0, 0f);
        }

        private float PlayOneShot(string stateName)
        {
            _animator.Play(stateName, 0, 0f);
            float length = GetClipLength(stateName);
            _oneShotEndTime = Time.time + length;
            return length;
        }

        private float GetClipLength(string clipName)
        {
            foreach (AnimationClip clip in _animator.runtimeAnimatorController.animationClips)
            {
                if (clip.name == clipName)
                    return clip.length;
            }
            return 0f;
        }
    }
}
