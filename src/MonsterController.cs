/*
 * Runs the monster's behaviour each frame: it first refreshes the target, then lets the current
 * state act, then passes the motor's speed to the animator. A target comes from a timed scan for
 * the nearest living CharacterHealthSystem, or from MarkAttackedByPlayer, which points the monster
 * at the player. Damage is dealt only in OnAttackHit, scaled by level, tier, power and the
 * target's level. HandleDied, raised by Health, sets _isDead and enters the dead state. OnDeath
 * pays EXP and starts RespawnRoutine, which restores the monster at SpawnPoint and sends it back
 * to patrol.
 */
using System;
using System.Collections;
using UnityEngine;

namespace CuteRPGPack
{
    /// <summary>
    /// Monster brain: patrol, chase and attack states, target selection, the attack hit
    /// (reached by the attack clip's OnAttackHit animation event), EXP reward and respawn.
    /// Health and damage scale with the monster's level and tier through the StatScaler.
    /// </summary>
    [RequireComponent(typeof(CharacterMotor))]
    [RequireComponent(typeof(MonsterHealthSystem))]
    [RequireComponent(typeof(MonsterAnimator))]
    public class MonsterController : MonoBehaviour, INameable
    {
        [Header("Data")]
        [SerializeField] private MonsterData data;
        [SerializeField] private StatScaler statScaler;

        [Header("Targeting")]
        [Tooltip("Seconds between scans for characters within DetectionRange.")]
        [SerializeField] private float scanInterval = 0.25f;
        [Tooltip("The target is dropped beyond DetectionRange times this.")]
        [SerializeField] private float loseTargetMultiplier = 2f;

        [Header("Respawn")]
        [Tooltip("Seconds after death before the monster returns at its spawn point.")]
        [SerializeField] private float respawnDelay = 10f;

        // Same slack MonsterAttackState allows before it leaves to chase.
        private const float HitRangeBuffer = 0.5f;

        /// <summary>
        /// Null until Start enters PatrolState, so the calls on it are null-conditional.
        /// </summary>
        private ICharacterState _currentState;
        private MonsterDeadState _deadState;
        private MonsterAudioHandler _audio;
        private ICharacterHealth _targetHealth;
        private float _scanTimer;
        /// <summary>
        /// Set by a player hit and cleared only on respawn. OnDeath pays EXP when it is set, and a
        /// killing blow pays when it is not.
        /// </summary>
        private bool _attackedByPlayer;
        /// <summary>
        /// Set in HandleDied before the dead state is entered, cleared at the end of the respawn
        /// delay. Update and OnAttackHit do nothing while it is set.
        /// </summary>
        private bool _isDead;

        public event Action<float> OnAttackDealtEvent;

        public IMonsterData Data => data;
        public string DisplayName => data.DisplayName;

        public CharacterMotor Motor { get; private set; }
        public MonsterAnimator Animator { get; private set; }
        public MonsterHealthSystem Health { get; private set; }
        public Vector3 SpawnPoint { get; private set; }

        public Transform Target { get; private set; }
        public bool HasTarget => Target != null;
        public float DistanceToTarget => Target != null ? Vector3.Distance(transform.position, Target.position) : float.MaxValue;

        public MonsterPatrolState PatrolState { get; private set; }
        public MonsterChaseState ChaseState { get; private set; }
        public MonsterAttackState AttackState { get; private set; }

        private void Awake()
        {
            Motor = GetComponent<CharacterMotor>();
            Animator = GetComponent<MonsterAnimator>();
            Health = GetComponent<MonsterHealthSystem>();
            _audio = GetComponent<MonsterAudioHandler>();
            // The position at Awake becomes the place RespawnRoutine warps back to.
            SpawnPoint = transform.position;

            PatrolState = new MonsterPatrolState(this);
            ChaseState = new MonsterChaseState(this);
            AttackState = new MonsterAttackState(this);
            _deadState = new MonsterDeadState(this);

            // Scaled max health is computed again at each respawn, so a change in data or scaler
            // shows from the next life on.
            Health.Initialize(GetScaledMaxHealth());
        }

        private void Start()
        {
            Health.OnDied += HandleDied;
            TransitionTo(PatrolState);
        }

        private void OnDestroy()
        {
            // Health is checked because it stays null if Awake never ran.
            if (Health != null)
                Health.OnDied -= HandleDied;
        }

        private void Update()
        {
            // While dead, nothing targets, acts or feeds Speed; RespawnRoutine brings the monster
            // back.
            if (_isDead) return;

            UpdateTarget();
            _currentState?.Update();
            // Runs after the state's Update, so Speed reflects whatever the state just did with
            // the motor.
            Animator.SetSpeed(Motor.CurrentSpeed);
        }

        public void TransitionTo(ICharacterState newState)
        {
            // The aggro sound plays only on patrol to chase, not when an attack falls back to
            // chase.
            if (newState == ChaseState && _currentState == PatrolState && _audio != null)
                _audio.PlayAggroSound();

            // Exit always runs before the new Enter; passing the current state again re-runs both.
            _currentState?.Exit();
            _currentState = newState;
            _currentState?.Enter();
        }

        /// <summary>Called by the player's hit: the monster turns on the player and will reward EXP.</summary>
        public void MarkAttackedByPlayer()
        {
            if (_isDead)
            {
                // The killing blow marks after TakeDamage has raised OnDied: reward it unless OnDeath did.
                if (!_attackedByPlayer)
                {
                    _attackedByPlayer = true;
                    GiveExpToPlayer();
                }
                return;
            }

            _attackedByPlayer = true;

            PlayerIdentity player = PlayerIdentity.Instance;
            ICharacterHealth health = player != null ? player.GetComponent<ICharacterHealth>() : null;
            // The flag stays set even when the player can't be targeted, so the EXP reward still
            // applies.
            if (health != null && !health.IsDead)
                SetTarget(player.transform, health);
        }

        /// <summary>Called by MonsterDeadState: EXP to the player if it attacked, then respawn later.</summary>
        public void OnDeath()
        {
            ClearTarget();
            if (_attackedByPlayer)
                GiveExpToPlayer();
            StartCoroutine(RespawnRoutine());
        }

        private void HandleDied()
        {
            _isDead = true;
            TransitionTo(_deadState);
        }

        private IEnumerator RespawnRoutine()
        {
            yield return new WaitForSeconds(respawnDelay);

            // Health and animation are restored before _isDead clears, so the first Update after
            // respawn sees a living monster.
            Motor.Warp(SpawnPoint);
            Health.Initialize(GetScaledMaxHealth());
            Animator.Revive();
            _attackedByPlayer = false;
            _isDead = false;

            if (_audio != null)
                _audio.PlayRespawnSound();

            TransitionTo(PatrolState);
        }

        // ── Targeting ────────────────────────────────────────────────────

        private void UpdateTarget()
        {
            // A target found inside DetectionRange is kept well beyond it: with range 8 and
            // multiplier 2, it is dropped only past 16 units or when it dies.
            if (Target != null && (_targetHealth.IsDead || DistanceToTarget > data.DetectionRange * loseTargetMultiplier))
                ClearTarget();

            if (Target != null) return;

            // The timer counts down only while there is no target. It starts at 0, so the first
            // frame without a target scans at once.
            _scanTimer -= Time.deltaTime;
            if (_scanTimer > 0f) return;
            _scanTimer = scanInterval;

            // Nearest living character (player or hunter) within detection range.
            CharacterHealthSystem nearest = null;
            // Starting at DetectionRange means only characters within range can win; with `<=`,
            // one at exactly that distance still counts.
            float nearestDistance = data.DetectionRange;
            foreach (CharacterHealthSystem character in FindObjectsByType<CharacterHealthSystem>(FindObjectsSortMode.None))
            {
                if (character.IsDead) continue;

                float distance = Vector3.Distance(transform.position, character.transform.position);
                if (distance <= nearestDistance)
                {
                    nearest = character;
                    nearestDistance = distance;
                }
            }

            if (nearest != null)
                SetTarget(nearest.transform, nearest);
        }

        private void SetTarget(Transform target, ICharacterHealth health)
        {
            Target = target;
            _targetHealth = health;
        }

        private void ClearTarget()
        {
            Target = null;
            _targetHealth = null;
        }

        // ── Attack hit (animation event) ─────────────────────────────────

        private void OnAttackHit()
        {
            // The animation event can arrive after the target died or stepped away, so the hit
            // needs a living target within AttackRange plus the buffer: with AttackRange 2, up to
            // 2.5 units.
            if (_isDead || Target == null || _targetHealth.IsDead) return;
            if (DistanceToTarget > data.AttackRange + HitRangeBuffer) return;

            int level = data.MonsterLevel;
            float levelMult = statScaler != null ? statScaler.GetMultiplier(level) : 1f;
            float tierMult = statScaler != null ? statScaler.GetTierMultipliers(data.MonsterTier).damage : 1f;
            bool isCrit = UnityEngine.Random.value < data.CritChance;
            // Example: a roll of 15 between 10 and 20, level multiplier 1.2, tier 1.5 and power 1
            // gives 27; a crit with multiplier 2 makes it 54, before the target-level factor.
            float damage = UnityEngine.Random.Range(data.MinDamage, data.MaxDamage) * levelMult * tierMult * data.PowerOverride;
            if (isCrit)
                damage *= data.CritMultiplier;

            // Higher-level targets take less damage.
            ICharacterLevel targetLevel = Target.GetComponent<ICharacterLevel>();
            // The target's level defaults to 1 when it has no ICharacterLevel.
            if (statScaler != null)
                damage *= statScaler.GetDamageReceivedMultiplier(targetLevel?.Level ?? 1, level);

            // Target is copied first, so the effects below use the struck transform even if
            // TakeDamage leads to a target change.
            Transform target = Target;
            _targetHealth.TakeDamage(damage);

            IDamageable damageable = _targetHealth as IDamageable;
            // Numbers and knockback aim at the damageable's HitPoint when it has one, else at the
            // target's transform.
            Transform hitTransform = damageable != null && damageable.HitPoint != null ? damageable.HitPoint : target;

            DamageNumberSpawner.Spawn(damage, hitTransform.position, isCrit, incoming: true);

            HitFlashEffect flash = target.GetComponent<HitFlashEffect>();
            if (flash != null)
            {
                flash.Initialize(data);
                flash.Flash(isCrit ? data.CritFlashColor : data.HitFlashColor,
                            isCrit ? data.CritFlashDuration : -1f);

                // The direction runs from the monster toward the hit point, with its height part
                // removed; a crit multiplies the knockback by CritMultiplier.
                Vector3 hitDir = (hitTransform.position - transform.position).normalized;
                hitDir.y = 0f;
                flash.Knockback(hitDir, isCrit ? data.CritMultiplier : 1f);
            }

            // Listeners receive the final damage after every multiplier, crits included.
            OnAttackDealtEvent?.Invoke(damage);
        }

        // ── Scaling and reward ───────────────────────────────────────────

        private float GetScaledMaxHealth()
        {
            float levelMult = statScaler != null ? statScaler.GetMultiplier(data.MonsterLevel) : 1f;
            float tierMult = statScaler != null ? statScaler.GetTierMultipliers(data.MonsterTier).hp : 1f;
            // Example: MaxHealth 100 with level 1.2, tier 1.5 and power 1 gives 180.
            return data.MaxHealth * levelMult * tierMult * data.PowerOverride;
        }

        private void GiveExpToPlayer()
        {
            PlayerIdentity player = PlayerIdentity.Instance;
            ICharacterLevel playerLevel = player != null ? player.GetComponent<ICharacterLevel>() : null;
            // Without a scaler or a player ICharacterLevel, no EXP is given.
            if (statScaler == null || playerLevel == null) return;

            // A positive ExpOverride replaces PowerOverride for the reward only; health and damage
            // still use PowerOverride.
            float effectivePower = data.ExpOverride > 0f ? data.ExpOverride : data.PowerOverride;
            int autoReward = statScaler.GetAutoExpReward(data.MonsterLevel, data.MonsterTier, effectivePower);
            int finalReward = statScaler.GetExpReward(autoReward, playerLevel.Level, data.MonsterLevel);

            // A reward of zero or less is not passed to AddExperience.
            if (finalReward > 0)
                playerLevel.AddExperience(finalReward);
        }
    }
}
