/*
 * Runs a character's idle, moving and attacking states each frame and decides when an attack
 * starts, which attack is used and how its damage lands. Awake collects the motor, animator,
 * input, class, layer and targeting components. Start subscribes to their events and enters idle,
 * and OnDestroy removes the same handlers. Each Update ticks per-attack cooldowns and lets the
 * current state update, then checks movement, pressed attacks, the pending target, jumps,
 * post-attack cleanup and facing, in that order. An attack spends energy, sets its cooldown and
 * enters the attacking state; OnAttackHit later applies damage directly or through a pooled
 * projectile.
 */
using UnityEngine;
using System;

namespace CuteRPGPack
{
    public class CharacterStateMachine : MonoBehaviour, IMovementGate
    {
        [Header("Setup")]
        [SerializeField] private Transform rightHandTransform;

        [Tooltip("FX launch point inside weapon. Falls back to rightHandTransform if null.")]
        [SerializeField] private Transform fxLaunchPoint;

        [SerializeField] private StatScaler statScaler;

        [SerializeField] private float jumpForce = 6f;

        [Header("Target Attack")]
        [SerializeField] private float faceSpeed = 8f;

        /// <summary>
        /// Null while dead; Update and TransitionTo both tolerate null.
        /// </summary>
        private ICharacterState currentState;
        private AttackingState attackingState;
        /// <summary>
        /// Where basic-attack cycling resumes. It is set to one past the last attack used and reset
        /// to 0 on class change.
        /// </summary>
        private int nextAttackIndex;
        private bool wasAttackingLastFrame;
        /// <summary>
        /// Seconds left for each attack index, sized to the class's clip count on class change. An
        /// index beyond the array counts as never on cooldown.
        /// </summary>
        private float[] _attackCooldownTimers = Array.Empty<float>();
        private BowRopeHandler bowRopeHandler;
        private PlayerTargetingSystem targeting;
        /// <summary>
        /// The pending attack target. Attack requests, skill requests and pressed attacks set it;
        /// ground clicks, movement input, the target's death and Revive clear it.
        /// </summary>
        private IDamageable _attackTarget;
        private Transform _attackTargetTransform;
        private MovementDestinationProvider _movementProvider;
        private Quaternion _faceTargetRotation;
        private bool _isFacingTarget;
        private int _currentAttackIndex;
        /// <summary>
        /// The frame in which CheckAttackInput last started an attack, so a second start in that
        /// frame is refused.
        /// </summary>
        int _lastAttackFrame = -1;
        /// <summary>
        /// A skill chosen by index; -1 means normal attack cycling.
        /// </summary>
        int _requestedSkillIndex = -1;
        IDamageable _health;
        ICharacterEnergy _energy;
        ICharacterLevel _levelSystem;
        bool _isDead;
        bool _isPlayer;

        public event Action<int, float> OnSkillUsed;
        public event Action<int> OnAttackHitSound;

        /// <summary>
        /// Movement is allowed in every state except attacking, including while dead, when
        /// currentState is null.
        /// </summary>
        public bool CanMove => currentState != attackingState;

        public ICharacterMotor Motor { get; private set; }
        public ICharacterAnimator CharacterAnimator { get; private set; }
        public IInputProvider Input { get; private set; }
        public IWeaponClassProvider ClassProvider { get; private set; }
        public IAnimatorLayerController LayerController { get; private set; }
        public IEmoteHandler EmoteHandler { get; private set; }

        public IdleState IdleState { get; private set; }
        public MovingState MovingState { get; private set; }
        public AttackingState AttackingState => attackingState;

        void Awake()
        {
            Motor = GetComponent<ICharacterMotor>();
            CharacterAnimator = GetComponent<ICharacterAnimator>();
            Input = GetComponent<IInputProvider>();
            ClassProvider = GetComponent<IWeaponClassProvider>();
            LayerController = GetComponent<IAnimatorLayerController>();
            EmoteHandler = GetComponent<IEmoteHandler>();

            IdleState = new IdleState(this);
            MovingState = new MovingState(this);
            attackingState = new AttackingState(this);

            targeting = GetComponent<PlayerTargetingSystem>();
            _movementProvider = GetComponent<MovementDestinationProvider>();
            _health = GetComponent<IDamageable>();
            _energy = GetComponent<ICharacterEnergy>();
            _levelSystem = GetComponent<ICharacterLevel>();
            bowRopeHandler = GetComponentInChildren<BowRopeHandler>(true);
            _isPlayer = GetComponent<PlayerIdentity>() != null;
        }

        void Start()
        {
            Input.OnEmoteTriggered += HandleEmote;
            Input.OnGroundClickRequested += HandleGroundClick;
            ClassProvider.OnClassChanged += HandleClassChanged;
            ClassProvider.OnWeaponVisualChanged += HandleWeaponVisualChanged;

            Motor.OnLanded += HandleLanded;

            if (targeting != null)
            {
                targeting.OnAttackRequested += HandleAttackRequested;
                targeting.OnTargetSelected += HandleTargetSelected;
            }

            if (_health != null)
            {
                _health.OnDied += HandleDied;
            }

            Input.OnSkillRequested += RequestSkill;

            // Entering idle calls IdleState.Enter, which stops the motor and sets the move value
            // to 0.
            TransitionTo(IdleState);
        }

        void OnDestroy()
        {
            Input.OnEmoteTriggered -= HandleEmote;
            Input.OnGroundClickRequested -= HandleGroundClick;
            ClassProvider.OnClassChanged -= HandleClassChanged;
            ClassProvider.OnWeaponVisualChanged -= HandleWeaponVisualChanged;
            Motor.OnLanded -= HandleLanded;

            if (targeting != null)
            {
                targeting.OnAttackRequested -= HandleAttackRequested;
                targeting.OnTargetSelected -= HandleTargetSelected;
            }

            if (_health != null)
            {
                _health.OnDied -= HandleDied;
            }

            Input.OnSkillRequested -= RequestSkill;
        }

        void Update()
        {
            // A dead character does nothing here, not even cooldown ticks, until Revive clears the
            // flag.
            if (_isDead) return;

            // Tick all skill cooldown timers
            for (int i = 0; i < _attackCooldownTimers.Length; i++)
            {
                // Timers can end slightly below zero; every check treats any value at or below
                // zero as ready.
                if (_attackCooldownTimers[i] > 0f)
                    _attackCooldownTimers[i] -= Time.deltaTime;
            }

            // The state updates before the checks below, so a state that transitions itself this
            // frame is seen by them in its new state.
            currentState?.Update();
            CheckMovementTransition();
            CheckAttackInput();
            CheckTargetAttack();
            CheckJumpInput();
            HandleStateCleanup();
            SmoothFaceTarget();
            RotateTowardTargetWhileAttacking();
        }

        /// <summary>
        /// Exit runs on the old state before Enter runs on the new one; passing the current state
        /// re-enters it.
        /// </summary>
        public void TransitionTo(ICharacterState newState)
        {
            currentState?.Exit();
            currentState = newState;
            currentState?.Enter();
        }

        void CheckMovementTransition()
        {
            if (currentState == attackingState)
            {
                return;
            }

            // Either agent movement or input magnitude over 0.1 counts as moving, so agent
            // movement without input also enters MovingState.
            bool isMoving = Motor.IsMoving || Input.MoveInput.magnitude > 0.1f;

            if (isMoving && currentState != MovingState)
            {
                TransitionTo(MovingState);
            }
            else if (!isMoving && currentState == MovingState)
            {
                TransitionTo(IdleState);
            }
        }

        public void RequestSkill(int index)
        {
            // Only records the request; the attack itself starts in CheckAttackInput or
            // CheckTargetAttack. Indices outside the current class's clip list are ignored.
            if (_isDead || ClassProvider.Current == null) return;
            if (index < 0 || index >= ClassProvider.Current.AttackClips.Length) return;

            _requestedSkillIndex = index;

            // Set target if available
            var target = targeting?.CurrentTarget;
            // A live current target becomes the pending target, so CheckTargetAttack walks to it
            // and fires the skill once in range.
            if (target != null && !target.IsDead)
            {
                _attackTarget = target;
                _attackTargetTransform = (target as Component)?.transform;
            }
        }

        int FindNextAvailableAttack()
        {
            if (ClassProvider.Current == null) return -1;

            // If a specific skill is requested, only try that one
            if (_requestedSkillIndex >= 0)
            {
                // A requested skill blocks cycling. While it is on cooldown, -1 is returned and
                // the request stays, so no other attack is picked until it fires.
                int requested = _requestedSkillIndex;
                if (requested < _attackCooldownTimers.Length && _attackCooldownTimers[requested] > 0f)
                    return -1; // still on cooldown
                return requested;
            }

            // Basic attack cycling: find first available starting from nextAttackIndex
            int total = ClassProvider.Current.AttackClips.Length;
            // Example: nextAttackIndex 1, three clips, timers [0, 0.5, 0]. Candidate 1 is cooling
            // and candidate 2 is ready, so 2 is returned; if all three are cooling, -1 is
            // returned.
            for (int i = 0; i < total; i++)
            {
                int candidate = (nextAttackIndex + i) % total;
                if (candidate >= _attackCooldownTimers.Length ||
                    _attackCooldownTimers[candidate] <= 0f)
                {
                    return candidate;
                }
            }

            return -1;
        }

        void CheckAttackInput()
        {
            if (_lastAttackFrame == Time.frameCount) return;
            if (!Input.AttackPressed) return;
            if (currentState == attackingState) return;
            if (ClassProvider.Current == null) return;

            // Refresh target from targeting system
            if (_attackTarget == null || _attackTarget.IsDead)
            {
                // Only a missing or dead pending target is replaced; a live one keeps priority
                // over the targeting system's current pick.
                var target = targeting?.CurrentTarget;
                if (target != null && !target.IsDead)
                {
                    _attackTarget = target;
                    _attackTargetTransform = (target as Component)?.transform;
                }
            }

            // If target exists and out of range, walk toward it and wait
            if (_attackTarget != null && !_attackTarget.IsDead && _attackTargetTransform != null)
            {
                float range = ClassProvider.Current.AttackRange;
                float bodyRadius = GetTargetBodyRadius(_attackTarget);
                // Range is measured to the target's body edge. With distance 5, body radius 1 and
                // range 2, 4 > 2, so the character runs to the surface point and tries again next
                // frame.
                if (Vector3.Distance(transform.position, _attackTargetTransform.position) - bodyRadius > range)
                {
                    var runMotor = Motor as CharacterMotor;
                    if (runMotor != null)
                    {
                        // 8.0 is used as the run speed when there is no
                        // MovementDestinationProvider.
                        runMotor.SetAgentSpeed(_movementProvider != null ? _movementProvider.RunSpeed : 8.0f);
                    }
                    Motor.SetDestination(GetSurfaceDestination(_attackTargetTransform, bodyRadius));
                    return; // don't attack yet, walking toward target
                }
            }

            int attackIndex = FindNextAvailableAttack();
            if (attackIndex < 0) return;

            // Level defaults to 1 without a level system. If the energy can't be paid, the attack
            // is dropped before any index, cooldown or state change.
            float statMult = statScaler != null ? statScaler.GetSkillCostMultiplier(_levelSystem?.Level ?? 1) : 1f;
            float cost = GetSkillEnergyCost(ClassProvider.Current.SkillEnergyCosts, attackIndex) * statMult;
            if (_energy != null && !_energy.UseEnergy(cost)) return;

            // Holding layers are cleared for the attack and restored by HandleStateCleanup once
            // the attacking state ends.
            LayerController?.ClearHoldingLayers();
            bowRopeHandler?.SnapToHand(rightHandTransform);
            _currentAttackIndex = attackIndex;
            // This must come before TransitionTo, because AttackingState.Enter plays the animation
            // for the index set here.
            attackingState.SetAttackIndex(attackIndex);

            // Example: with three clips and attack 2 used, the next cycle starts at 0. Max(1, …)
            // avoids a modulo by zero for a class with no clips.
            nextAttackIndex = (attackIndex + 1) % Mathf.Max(1, ClassProvider.Current.AttackClips.Length);

            float cooldown = GetAttackCooldown(ClassProvider.Current.AttackCooldowns, attackIndex);
            if (attackIndex < _attackCooldownTimers.Length)
                _attackCooldownTimers[attackIndex] = cooldown;

            _requestedSkillIndex = -1;
            _lastAttackFrame = Time.frameCount;

            // Listeners receive the index and the full cooldown before the state switch.
            OnSkillUsed?.Invoke(attackIndex, cooldown);

            TransitionTo(attackingState);
        }

        void CheckTargetAttack()
        {
            // Runs every frame while a target is pending, whether or not attack is pressed, so a
            // chosen target is chased and attacked automatically.
            if (_attackTarget == null) return;

            // Any movement input or the target's death drops the pending target.
            if (Input.MoveInput.magnitude > 0.1f || _attackTarget.IsDead)
            {
                _attackTarget = null;
                _attackTargetTransform = null;
                return;
            }

            if (currentState == attackingState) return;

            // 2 is the fallback range when no class is active.
            float range = ClassProvider.Current?.AttackRange ?? 2f;
            float bodyRadius = GetTargetBodyRadius(_attackTarget);
            if (Vector3.Distance(transform.position, _attackTargetTransform.position) - bodyRadius <= range)
            {
                // If the target is in range but every attack is cooling, the character waits in
                // place until one is ready.
                if (FindNextAvailableAttack() >= 0)
                {
                    ExecuteTargetAttack(_attackTarget);
                }
            }
            else
            {
                var runMotor = Motor as CharacterMotor;
                if (runMotor != null)
                {
                    runMotor.SetAgentSpeed(_movementProvider != null ? _movementProvider.RunSpeed : 8.0f);
                }
                Motor.SetDestination(GetSurfaceDestination(_attackTargetTransform, bodyRadius));
            }
        }

        /// <summary>
        /// Repeats the attack start sequence of CheckAttackInput for an in-range pending target:
        /// pick an attack, pay energy, set the index, advance the cycle and set the cooldown, then
        /// enter attacking.
        /// </summary>
        void ExecuteTargetAttack(IDamageable target)
        {
            if (ClassProvider.Current == null) return;

            int attackIndex = FindNextAvailableAttack();
            if (attackIndex < 0) return;

            float statMult = statScaler != null ? statScaler.GetSkillCostMultiplier(_levelSystem?.Level ?? 1) : 1f;
            float energyCostTarget = GetSkillEnergyCost(ClassProvider.Current.SkillEnergyCosts, attackIndex) * statMult;
            if (_energy != null && !_energy.UseEnergy(energyCostTarget)) return;

            LayerController?.ClearHoldingLayers();
            bowRopeHandler?.SnapToHand(rightHandTransform);
            _currentAttackIndex = attackIndex;
            attackingState.SetAttackIndex(attackIndex);

            nextAttackIndex = (attackIndex + 1) % Mathf.Max(1, ClassProvider.Current.AttackClips.Length);

            float cooldown = GetAttackCooldown(ClassProvider.Current.AttackCooldowns, attackIndex);
            if (attackIndex < _attackCooldownTimers.Length)
                _attackCooldownTimers[attackIndex] = cooldown;

            _requestedSkillIndex = -1; // consume requested skill after target attack

            OnSkillUsed?.Invoke(attackIndex, cooldown);

            TransitionTo(attackingState);
        }

        /// <summary>
        /// The hit sound event fires first, even with no class. An attack whose FX has a projectile
        /// prefab and that has a target fires a projectile; every other attack applies damage at
        /// once, which does nothing when the target is null.
        /// </summary>
        public void OnAttackHit()
        {
            OnAttackHitSound?.Invoke(_currentAttackIndex);

            if (ClassProvider.Current == null) return;

            var target = ResolveAttackTarget();
            var fx = ClassProvider.Current.GetSkillFX(_currentAttackIndex);

            if (fx?.projectilePrefab != null && target != null)
            {
                LaunchProjectile(fx, target);
                return;
            }

            ApplyDamageTo(target, fx);
        }

        IDamageable ResolveAttackTarget()
        {
            // Falls back to the targeting system's current target when the pending one is gone, so
            // a hit can still land after the pending target was cleared.
            if (_attackTarget == null || _attackTarget.IsDead)
                return targeting?.CurrentTarget;
            return _attackTarget;
        }

        static Transform ResolveHitTransform(IDamageable target)
        {
            if (target == null) return null;
            // Prefers the target's HitPoint, otherwise the transform of the target's component.
            return target.HitPoint != null ? target.HitPoint : (target as Component)?.transform;
        }

        /// <summary>
        /// If anything is missing (no pool, no hit transform, or a pooled object without
        /// ProjectileBase), damage is applied instantly instead. In the last case the object is
        /// returned to the pool first.
        /// </summary>
        void LaunchProjectile(SkillFXData fx, IDamageable target)
        {
            if (ProjectilePoolManager.Instance == null)
            {
                ApplyDamageTo(target, fx);
                return;
            }

            Transform targetTransform = ResolveHitTransform(target);
            if (targetTransform == null)
            {
                ApplyDamageTo(target, fx);
                return;
            }

            var go = ProjectilePoolManager.Instance.Get(fx.projectilePrefab);
            var proj = go.GetComponent<ProjectileBase>();
            if (proj == null)
            {
                ProjectilePoolManager.Instance.Return(fx.projectilePrefab, go);
                ApplyDamageTo(target, fx);
                return;
            }

            var source = fxLaunchPoint != null ? fxLaunchPoint : rightHandTransform;
            // The class is captured at launch, so damage on arrival uses the weapon that fired
            // even if the class changes while the projectile is in flight.
            var capturedClass = ClassProvider.Current;

            proj.Launch(
                source.position,
                targetTransform,
                fx.projectileSpeed,
                fx.projectilePrefab,
                fx.impactPrefab,
                fx.wobbleAmplitude,
                fx.wobbleFrequency,
                () => ApplyDamageWithClass(target, fx,
                    capturedClass)
            );
        }

        void ApplyDamageTo(IDamageable target, SkillFXData fx)
        {
            ApplyDamageWithClass(target, fx, ClassProvider.Current);
        }

        void ApplyDamageWithClass(IDamageable target, SkillFXData fx, IWeaponClass weaponClass)
        {
            // Checked again here because a projectile can arrive after the target has died.
            if (target == null || target.IsDead) return;

            var wc = weaponClass;
            if (wc == null) return;

            int lvl = _levelSystem?.Level ?? 1;
            float statMult = statScaler != null ? statScaler.GetMultiplier(lvl) : 1f;
            float critChance = wc.CritChance + (statScaler != null ? statScaler.GetCritChanceBonus(lvl) : 0f);
            float critMult = wc.CritMultiplier + (statScaler != null ? statScaler.GetCritMultiplierBonus(lvl) : 0f);
            // Example: min 10, max 20, crit multiplier 2, stat multiplier 1.5. A crit deals 20 × 2
            // × 1.5 = 60, and a normal hit deals between 15 and 30. Level bonuses add to the
            // class's crit chance and crit multiplier.
            bool isCrit = UnityEngine.Random.value < critChance;
            float baseDmg = isCrit
                ? wc.MaxDamage * critMult
                : UnityEngine.Random.Range(wc.MinDamage, wc.MaxDamage);
            float damage = baseDmg * statMult;

            target.TakeDamage(damage);

            // Mark monster as attacked by the player
            if (_isPlayer)
            {
                var monster = (target as Component)?.GetComponent<MonsterController>();
                monster?.MarkAttackedByPlayer();
            }

            Transform hitTransform = ResolveHitTransform(target);

            // With no hit transform, the number spawns at the world origin.
            DamageNumberSpawner.Spawn(
                damage,
                hitTransform != null ? hitTransform.position : Vector3.zero,
                isCrit,
                false
            );

            var flash = (target as Component)?.GetComponent<HitFlashEffect>();
            if (flash != null)
            {
                flash.Initialize(wc);
                // Knockback uses the class's own CritMultiplier, without the level bonus included
                // in critMult, and 1 for normal hits. The flash gets -1 as its duration for normal
                // hits.
                flash.Flash(isCrit ? wc.CritFlashColor : wc.HitFlashColor,
                            isCrit ? wc.CritFlashDuration : -1f);
                if (hitTransform != null)
                {
                    var hitDir = (hitTransform.position - transform.position).normalized;
                    hitDir.y = 0f;
                    flash.Knockback(hitDir, isCrit ? wc.CritMultiplier : 1f);
                }
            }

            // The impact effect is spawned here only for non-projectile attacks; projectiles
            // receive impactPrefab in Launch.
            if (fx?.impactPrefab != null && fx.projectilePrefab == null && hitTransform != null && ProjectilePoolManager.Instance != null)
            {
                var go = ProjectilePoolManager.Instance.Get(fx.impactPrefab);
                // Parenting with zero local offset copies the hit point's world position and
                // rotation. Detaching with worldPositionStays keeps that pose, so the effect stays
                // put if the target moves.
                go.transform.SetParent(hitTransform);
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                go.transform.SetParent(null, true);
                go.SetActive(true);
                var impact = go.GetComponent<ImpactFX>();
                if (impact != null)
                {
                    impact.Play(fx.impactPrefab);
                }
            }
        }

        void HandleAttackRequested(IDamageable target)
        {
            if (target == null || target.IsDead) return;
            _attackTarget = target;
            _attackTargetTransform = (target as Component)?.transform;
        }

        /// <summary>
        /// Starts a smooth turn toward a newly selected target on the horizontal plane. Targets
        /// within about 0.03 units (squared length under 0.001) are skipped, because LookRotation
        /// needs a non-zero direction.
        /// </summary>
        void HandleTargetSelected(Transform targetTransform)
        {
            if (targetTransform == null) return;

            Vector3 direction = targetTransform.position - transform.position;
            direction.y = 0f;

            if (direction.sqrMagnitude < 0.001f) return;

            _faceTargetRotation = Quaternion.LookRotation(direction);
            _isFacingTarget = true;
        }

        void RotateTowardTargetWhileAttacking()
        {
            // Tracks the pending target only while attacking; SmoothFaceTarget handles the turn
            // after a selection.
            if (currentState != attackingState) return;
            if (_attackTargetTransform == null) return;

            Vector3 direction = _attackTargetTransform.position - transform.position;
            direction.y = 0f;

            if (direction.sqrMagnitude < 0.001f) return;

            transform.rotation = Quaternion.Slerp(
                transform.rotation,
                Quaternion.LookRotation(direction),
                Time.deltaTime * faceSpeed
            );
        }

        void SmoothFaceTarget()
        {
            if (!_isFacingTarget) return;

            if (Input.MoveInput.magnitude > 0.1f || Motor.IsMoving)
            {
                _isFacingTarget = false;
                return;
            }

            // Slerp by deltaTime × faceSpeed eases in: at 60 fps and speed 8, about 13% of the
            // remaining angle closes each frame. Once within 1°, the rotation snaps to the target
            // and facing ends.
            transform.rotation = Quaternion.Slerp(
                transform.rotation, _faceTargetRotation, Time.deltaTime * faceSpeed);

            if (Quaternion.Angle(transform.rotation, _faceTargetRotation) < 1f)
            {
                transform.rotation = _faceTargetRotation;
                _isFacingTarget = false;
            }
        }

        /// <summary>
        /// A ground click cancels any pending attack target.
        /// </summary>
        void HandleGroundClick(Ray ray)
        {
            _attackTarget = null;
            _attackTargetTransform = null;
        }

        void HandleStateCleanup()
        {
            if (LayerController == null || ClassProvider.Current == null) return;

            bool isAttacking = currentState == attackingState;

            // Edge detection: the holding layer and rope are restored once, on the first frame
            // after the attacking state ends. Without a layer controller or class, the flag is not
            // updated.
            if (wasAttackingLastFrame && !isAttacking)
            {
                LayerController.SetHoldingLayer(ClassProvider.Current);
                bowRopeHandler?.ResetRope();
            }

            wasAttackingLastFrame = isAttacking;
        }

        void CheckJumpInput()
        {
            if (!Input.JumpPressed) return;
            // Only a grounded character jumps, and the animator is told after the motor gets the
            // force.
            if (!Motor.IsGrounded) return;

            Motor.Jump(jumpForce);
            CharacterAnimator.OnJump();
        }

        void HandleLanded()
        {
            CharacterAnimator.OnLand();
        }

        static float GetAttackCooldown(float[] cooldowns, int index)
        {
            // With no cooldown data, the cooldown is 1 second. Indices past the end reuse the last
            // value; for example, cooldowns [1, 2] with index 3 give 2.
            if (cooldowns == null || cooldowns.Length == 0) return 1f;
            return cooldowns[Mathf.Clamp(index, 0, cooldowns.Length - 1)];
        }

        static float GetSkillEnergyCost(float[] costs, int index)
        {
            // With no cost data the attack is free; indices past the end reuse the last cost.
            if (costs == null || costs.Length == 0) return 0f;
            return costs[Mathf.Clamp(index, 0, costs.Length - 1)];
        }

        static float GetTargetBodyRadius(IDamageable target)
        {
            if (target == null) return 0f;
            var monster = (target as Component)?.GetComponent<MonsterController>();
            // Only MonsterController targets with data have a radius; any other target counts as a
            // point.
            return monster?.Data?.BodyRadius ?? 0f;
        }

        /// <summary>
        /// Returns the point on the target's body edge that faces this character. A target at (10,
        /// 0, 0), a character at the origin and radius 1 give (9, 0, 0). A zero radius or
        /// overlapping positions return the target's position.
        /// </summary>
        Vector3 GetSurfaceDestination(Transform target, float bodyRadius)
        {
            if (bodyRadius <= 0f) return target.position;

            Vector3 toTarget = target.position - transform.position;
            toTarget.y = 0f;
            if (toTarget.sqrMagnitude < 0.001f) return target.position;

            return target.position - toTarget.normalized * bodyRadius;
        }

        void HandleDied()
        {
            // Exit is called directly and the state set to null, so Revive's TransitionTo doesn't
            // exit the old state a second time.
            _isDead = true;
            currentState?.Exit();
            currentState = null;
            Motor.Stop();
            Input.SetInputBlocked(true);
            CharacterAnimator.OnDeath();
        }

        public void Revive()
        {
            _isDead = false;
            _attackTarget = null;
            _attackTargetTransform = null;
            _isFacingTarget = false;

            // Every cooldown is cleared, so all attacks are ready right after revival.
            for (int i = 0; i < _attackCooldownTimers.Length; i++)
                _attackCooldownTimers[i] = 0f;

            Input.SetInputBlocked(false);
            CharacterAnimator.OnRevive();
            TransitionTo(IdleState);
        }

        void HandleEmote(int index)
        {
            EmoteHandler?.PlayEmote(index);
        }

        void HandleWeaponVisualChanged()
        {
            bowRopeHandler?.RefreshRopeJoint(transform);
        }

        void HandleClassChanged(IWeaponClass weaponClass)
        {
            CharacterAnimator.OnWeaponChanged(weaponClass);
            // A new class restarts cycling at 0 and reallocates the timers to its clip count,
            // which clears every cooldown; a null class leaves an empty array.
            nextAttackIndex = 0;

            int len = weaponClass?.AttackClips?.Length ?? 0;
            _attackCooldownTimers = new float[len];

            bowRopeHandler?.RefreshRopeJoint(transform);

            if (weaponClass != null)
            {
                LayerController?.SetHoldingLayer(weaponClass);
            }
        }
    }
}
