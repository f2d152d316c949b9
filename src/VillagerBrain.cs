/*
 * Runs one villager as a three-state machine. Idle and Wander alternate using random NavMesh
 * points from VillageManager. Busy covers greetings, talks, dances and shop visits, played as
 * coroutines of animator triggers. While idle or wandering, a villager checks neighbours twice a
 * second and may greet one: both become busy, stop, exchange waves, and may chain into talking and
 * a group dance. Shopkeepers disable their agent and skip Update, acting only when a customer's
 * VisitShop runs their ServeCustomer. SetBusy and Resume are the shared entry and exit for Busy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace CuteRPGPack
{
    public class VillagerBrain : MonoBehaviour
    {
        [Header("Setup")]
        [SerializeField] Animator animator;
        [SerializeField] private bool isShopKeeper = false;
        public bool IsShopKeeper => isShopKeeper;
        NavMeshAgent _agent;
        VillageManager _mgr;
        Renderer _renderer;

        enum State { Idle, Wander, Busy }
        State _state;
        float _idleTimer;
        float _shopTimer;
        float _greetCheckTimer;
        /// <summary>
        /// Animator layer whose weight is raised to 1 while an expression or dance plays and
        /// dropped to 0 afterwards.
        /// </summary>
        const int ExprLayer = 1;

        /// <summary>
        /// Time.time of the last returned greeting with each villager, written on both sides so
        /// either one honours the cooldown; entries are overwritten, never removed.
        /// </summary>
        private readonly Dictionary<VillagerBrain, float> _greetHistory
            = new Dictionary<VillagerBrain, float>();

        public bool IsBusy => _state == State.Busy;
        private Transform _faceTarget;

        /// <summary>
        /// Whether the current walk is a run, kept so a retry after an invalid path keeps the same
        /// pace.
        /// </summary>
        bool _wanderRunning;
        private void Start()
        {
            // Start runs after every Awake of the objects loaded with the scene, so Instance is
            // already set here.
            _mgr = VillageManager.Instance;
            _agent = GetComponent<NavMeshAgent>();
            _renderer = GetComponentInChildren<Renderer>();

            if (animator == null)
                animator = GetComponentInChildren<Animator>();

            if (animator != null && animator.runtimeAnimatorController == null && _mgr.villagerController != null)
                animator.runtimeAnimatorController = _mgr.villagerController;

            // The agent is disabled so the shopkeeper stays put; everything below is for walking
            // villagers only.
            if (isShopKeeper)
            {
                if (_agent != null) _agent.enabled = false;
                return;
            }

            _agent.speed = _mgr.walkSpeed;
            _agent.angularSpeed = _mgr.rotationSpeed;
            _agent.stoppingDistance = _mgr.arrivalDistance;
            _agent.obstacleAvoidanceType = ObstacleAvoidanceType.MedQualityObstacleAvoidance;

            // Integer Random.Range excludes the upper bound, giving 30 to 69, so neighbours differ
            // in who yields during avoidance.
            _agent.avoidancePriority = UnityEngine.Random.Range(30, 70);

            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.interpolation = RigidbodyInterpolation.None;
            }

            _shopTimer = Random.Range(3f, _mgr.minShopInterval);
            StartWander();
        }

        private void Update()
        {
            if (isShopKeeper) return;
            if (_renderer != null && !_renderer.isVisible) return; // skip AI when off camera

            _shopTimer -= Time.deltaTime;

            switch (_state)
            {
                case State.Idle: UpdateIdle(); break;
                case State.Wander: UpdateWander(); break;
                case State.Busy: UpdateFacing(); break;
            }

            UpdateAnimSpeed();
        }

        #region Wander

        void StartWander(bool? keepRunDecision = null)
        {
            if (!_mgr.GetRandomNavPoint(out Vector3 dest))
            {
                EnterIdle();
                return;
            }

            _wanderRunning = keepRunDecision ?? _mgr.ShouldRun();
            _agent.speed = _wanderRunning ? _mgr.runSpeed : _mgr.walkSpeed;
            _agent.SetDestination(dest);

            _state = State.Wander;
        }

        void UpdateWander()
        {
            CheckNearbyNPCs();

            if (_agent.pathPending) return;
            if (!_agent.hasPath) return;          // ← no path yet at all — keep waiting

            // An invalid path retries with a new point but the same walk-or-run choice.
            if (_agent.pathStatus == NavMeshPathStatus.PathInvalid)
            { StartWander(_wanderRunning); return; }

            if (_agent.remainingDistance > _agent.stoppingDistance) return;

            EnterIdle();
        }
        #endregion

        #region Idle
        void EnterIdle()
        {
            _agent.ResetPath();
            _idleTimer = Random.Range(_mgr.minIdleTime, _mgr.maxIdleTime);
            _state = State.Idle;
        }

        void UpdateIdle()
        {
            CheckNearbyNPCs();

            // Shop visits only start from idle; once one is chosen, the timer is rerolled between
            // minShopInterval and maxShopInterval.
            if (_shopTimer <= 0f && !IsBusy &&
                _mgr.GetAvailableShop(out ShopEntry shop))
            {
                _shopTimer = Random.Range(_mgr.minShopInterval, _mgr.maxShopInterval);
                StartCoroutine(VisitShop(shop));
                return;
            }

            _idleTimer -= Time.deltaTime;
            if (_idleTimer <= 0f)
                StartWander();
        }
        #endregion

        #region greet
        void CheckNearbyNPCs()
        {
            if (IsBusy) return;

            _greetCheckTimer -= Time.deltaTime;
            if (_greetCheckTimer > 0f) 
                return;
            _greetCheckTimer = 0.5f;

            // Queried at most every 0.5 seconds; the first eligible collider that passes the
            // chance roll is greeted, and only one greeting starts per check.
            Collider[] hits = Physics.OverlapSphere(
                transform.position, _mgr.greetDistance);

            foreach (Collider col in hits)
            {
                if (col.gameObject == gameObject) continue;
                VillagerBrain other = col.GetComponent<VillagerBrain>();
                if (other == null) continue;
                if (other.IsBusy) continue;
                if (other.IsShopKeeper) continue;

                if (_greetHistory.TryGetValue(other, out float lastTime))
                    if (Time.time - lastTime < _mgr.greetCooldown) continue;

                // Proceeds when Random.value is at most greetChance, so 0.6 greets about 60% of
                // the time; a failed roll moves on to the next collider.
                if (Random.value > _mgr.greetChance) continue;

                StartCoroutine(GreetSequence(other));
                return;
            }
        }

        IEnumerator GreetSequence(VillagerBrain other)
        {
            SetBusy(true, other.transform);
            other.SetBusy(true, transform);

            StopAgent();
            other.StopAgent();

            yield return StartCoroutine(PlayExpression("Wave", _mgr.waveDuration));

            // The other ignores the wave: it runs off, freeing itself, and only this villager
            // shows disappointment.
            if (UnityEngine.Random.value < _mgr.ignoreChance)
            {
                other.RunOff();
                yield return StartCoroutine(
                    PlayExpression("Disappointed", _mgr.disappointDuration));
            }
            else
            {
                yield return new WaitForSeconds(_mgr.waveResponseDelay);
                StartCoroutine(other.PlayExpression("Wave", _mgr.waveDuration));
                yield return new WaitForSeconds(_mgr.waveDuration);

                float now = Time.time;
                _greetHistory[other] = now;
                other._greetHistory[this] = now;

                if (Random.value < _mgr.talkChance)
                    yield return StartCoroutine(TalkSequence(other));
            }

            Resume();
            // Resumes the other only while it still faces this villager; RunOff and StopDancing
            // clear that target, and those villagers continue from their own state.
            if (other._faceTarget == transform) other.Resume();
        }

        IEnumerator TalkSequence(VillagerBrain other)
        {
            // The +1 makes maxTalkRounds inclusive: min 1 and max 3 give 1 to 3 rounds.
            int rounds = UnityEngine.Random.Range(_mgr.minTalkRounds, _mgr.maxTalkRounds + 1);

            for (int i = 0; i < rounds; i++)
            {
                // Each round runs strictly in turn: this villager talks, the other reacts, the
                // other talks, then this one reacts.
                yield return StartCoroutine(PlayExpression("Talk", _mgr.talkDuration));
                yield return StartCoroutine(other.PlayExpression(RandomReaction(), _mgr.reactionDuration));

                yield return StartCoroutine(other.PlayExpression("Talk", _mgr.talkDuration));
                yield return StartCoroutine(PlayExpression(RandomReaction(), _mgr.reactionDuration));
            }

            // The other's wave is not awaited; both last waveDuration, so they end together.
            StartCoroutine(other.PlayExpression("Wave", _mgr.waveDuration));
            yield return StartCoroutine(PlayExpression("Wave", _mgr.waveDuration));

            if (Random.value < _mgr.danceChance)
            {
                yield return StartCoroutine(_mgr.StartGroupDance(this, other));
                // After the dance every dancer is idle; the post-talk disappointment roll is
                // skipped, and GreetSequence resumes only this villager.
                yield break; 
            }

            if (Random.value < _mgr.postDisappointChance)
            {
                other.RunOff();
                yield return StartCoroutine(
                    PlayExpression("Disappointed", _mgr.disappointDuration));
            }
        }
        #endregion

        #region Dance
        public void StartDancing()
        {
            SetBusy(true);
            _agent?.ResetPath();
            animator.SetLayerWeight(ExprLayer, 1f);
            animator.SetTrigger("HappyDance");
        }

        public void StopDancing()
        {
            animator.SetLayerWeight(ExprLayer, 0f);
            // Returns to Idle without resetting _idleTimer, so a villager whose timer already ran
            // out starts wandering on its next visible frame.
            SetBusy(false);
        }
        #endregion

        #region Shop
        IEnumerator VisitShop(ShopEntry shop)
        {
            // Set directly instead of through SetBusy, so the agent keeps steering and rotating on
            // the way, while being busy keeps greetings away.
            _state = State.Busy;
            _agent.updateRotation = true;
            _agent.speed = _mgr.walkSpeed;
            _agent.SetDestination(shop.customerSpot.position);

            yield return new WaitUntil(() => 
                !_agent.pathPending);

            // An unreachable spot ends the visit at once; the shop timer has already been
            // rerolled.
            if (_agent.pathStatus == NavMeshPathStatus.PathInvalid)
            { 
                Resume(); 
                yield break; 
            }

            yield return new WaitUntil(() => 
                _agent.remainingDistance <= _agent.stoppingDistance);

            SetBusy(true, shop.shopKeeper.transform);
            shop.shopKeeper.SetBusy(true, transform);

            // ServeCustomer runs on the keeper's object and frees the keeper; the customer resumes
            // wandering when it returns.
            yield return StartCoroutine(shop.shopKeeper.ServeCustomer(this));
            Resume();
        }

        public IEnumerator ServeCustomer(VillagerBrain customer)
        {
            FaceTarget(customer.transform);
            _faceTarget = customer.transform;

            int rounds = UnityEngine.Random.Range(_mgr.minTalkRounds, _mgr.maxTalkRounds + 1);
            for (int i = 0; i < rounds; i++)
            {
                // Only the customer talks and the keeper reacts; rounds are counted as in
                // TalkSequence.
                yield return StartCoroutine(customer.PlayExpression("Talk", _mgr.talkDuration));
                yield return StartCoroutine(PlayExpression(RandomReaction(), _mgr.reactionDuration));
            }

            StartCoroutine(customer.PlayExpression("Wave", _mgr.waveDuration));
            yield return StartCoroutine(PlayExpression("Wave", _mgr.waveDuration));

            SetBusy(false, null);
        }
        #endregion

        #region Behaviour Helpers
        public IEnumerator PlayExpression(string trigger, float duration)
        {
            // The layer stays on for exactly duration seconds, and callers yield on this to chain
            // expressions.
            animator.SetLayerWeight(ExprLayer, 1f);
            animator.SetTrigger(trigger);
            yield return new WaitForSeconds(duration);
            animator.SetLayerWeight(ExprLayer, 0f);
        }

        public void FaceTarget(Transform target)
        {
            Vector3 dir = target.position - transform.position;
            dir.y = 0f;
            // A near-zero direction has no look rotation, so facing is left unchanged when both
            // stand on the same spot.
            if (dir.sqrMagnitude > 0.001f)
                transform.rotation = Quaternion.LookRotation(dir);
        }

        void Resume()
        {
            SetBusy(false, null);
            StartWander();
        }

        void RunOff()
        {
            SetBusy(false);
            _agent.speed = _mgr.runSpeed;
            StartWander(true);
        }

        void SetBusy(bool busy, Transform faceTarget = null)
        {
            _state = busy ? State.Busy : State.Idle;
            _faceTarget = busy ? faceTarget : null;

            if (_agent != null && _agent.enabled)
            {
                // Agent rotation is off while busy so UpdateFacing controls turning; clearing
                // isStopped undoes StopAgent.
                _agent.updateRotation = !busy;
                if (!busy) _agent.isStopped = false;
            }

            if (busy && faceTarget != null)
            {
                Vector3 dir = faceTarget.position - transform.position;
                dir.y = 0f;
                if (dir.sqrMagnitude > 0.001f)
                    transform.rotation = Quaternion.LookRotation(dir);
            }
        }

        void StopAgent()
        {
            if (_agent == null || !_agent.enabled || !_agent.isOnNavMesh) return;
            _agent.isStopped = true;
            _agent.velocity = Vector3.zero;
        }

        void UpdateFacing()
        {
            if (_faceTarget == null) return;
            Vector3 dir = _faceTarget.position - transform.position;
            dir.y = 0f;
            if (dir.sqrMagnitude < 0.001f) return;
            // Turns at most rotationSpeed degrees per second: 300 at 0.02 seconds per frame is 6
            // degrees.
            transform.rotation = Quaternion.RotateTowards(transform.rotation,
                Quaternion.LookRotation(dir), _mgr.rotationSpeed * Time.deltaTime);
        }

        void UpdateAnimSpeed()
        {
            // Normalised to run speed: with defaults, walking at 1.5 gives 0.375 and running at 4
            // gives 1; the Max guard avoids dividing by zero.
            float speed = _agent != null && !isShopKeeper
                ? _agent.velocity.magnitude / Mathf.Max(_mgr.runSpeed, 0.01f) : 0f;
            animator.SetFloat("Speed", speed, 0.15f, Time.deltaTime);
        }

        /// <summary>
        /// Range(0,3) yields 0, 1 or 2, so each reaction has an equal third.
        /// </summary>
        string RandomReaction() => UnityEngine.Random.Range(0, 3) switch
        {
            0 => "Yes",
            1 => "No",
            _ => "Laugh"
        };

        private void FootonGround() { }

        private void OnDrawGizmos()
        {
            if (!Application.isPlaying) return;
            Gizmos.color = IsBusy ? Color.red : Color.cyan;
            Gizmos.DrawWireSphere(transform.position, 0.35f);
        }

        #endregion
    }
}
