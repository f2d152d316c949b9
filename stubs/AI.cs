// Plain stand-in for Unity's navigation (simple navigation): the walkable world is the top of static colliders, else the plane y = 0; agents walk straight to their destination.
namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public enum ObstacleAvoidanceType
    {
        NoObstacleAvoidance,
        LowQualityObstacleAvoidance,
        MedQualityObstacleAvoidance,
        GoodQualityObstacleAvoidance,
        HighQualityObstacleAvoidance
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; internal set; }
        public bool hit { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        // The walkable point straight below or above the source (areas are not modelled).
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            Vector3 p = new Vector3(sourcePosition.x, SurfaceHeight(sourcePosition, maxDistance), sourcePosition.z);
            float distance = Mathf.Abs(p.y - sourcePosition.y);
            bool found = distance <= maxDistance;
            hit = found ? new NavMeshHit { position = p, hit = true, distance = distance } : default;
            return found;
        }

        // Height of the walkable surface at p: the top of the highest static solid collider (no Rigidbody or agent)
        // between p.y + reach and below, else 0.
        internal static float SurfaceHeight(Vector3 p, float reach)
        {
            Vector3 from = new Vector3(p.x, p.y + reach, p.z);
            bool ground = Physics.RaycastNearest(from, Vector3.down, float.PositiveInfinity, ~0, QueryTriggerInteraction.Ignore,
                c => c.GetComponentInParent<Rigidbody>() == null && c.GetComponentInParent<NavMeshAgent>() == null,
                out RaycastHit rayHit);
            return ground ? rayHit.point.y : 0f;
        }
    }

    // Walks straight toward its destination at speed (no acceleration, no avoidance) and faces where it moves.
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float angularSpeed = 120f;
        public float acceleration = 8f;
        public float stoppingDistance;
        public ObstacleAvoidanceType obstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
        public int avoidancePriority = 50;

        private const float StepHeight = 0.5f;

        private Vector3 _destination;
        private Vector3 _velocity;
        private bool _velocitySet;
        private bool _updatePosition = true;
        private Vector3 _simPosition;

        public bool isStopped { get; set; }
        public bool updateRotation { get; set; } = true;
        public bool hasPath { get; private set; }
        public bool pathPending => false;
        public NavMeshPathStatus pathStatus => NavMeshPathStatus.PathComplete;
        public bool isOnNavMesh => isActiveAndEnabled;

        // While false the agent moves on its own and the transform stays where it is; set back to true, the transform
        // snaps to the agent's position.
        public bool updatePosition
        {
            get { return _updatePosition; }
            set
            {
                if (_updatePosition && !value) _simPosition = transform.position;
                if (!_updatePosition && value) transform.position = _simPosition;
                _updatePosition = value;
            }
        }

        // Last frame's movement; a velocity set from outside moves the agent this frame.
        public Vector3 velocity
        {
            get { return _velocity; }
            set
            {
                _velocity = value;
                _velocitySet = true;
            }
        }

        public Vector3 destination
        {
            get { return _destination; }
            set { SetDestination(value); }
        }

        public float remainingDistance
        {
            get
            {
                if (!hasPath) return 0f;
                Vector3 to = _destination - Position;
                to.y = 0f;
                return to.magnitude;
            }
        }

        private Vector3 Position => _updatePosition ? transform.position : _simPosition;

        public bool SetDestination(Vector3 target)
        {
            _destination = target;
            hasPath = true;
            return true;
        }

        public void ResetPath() => hasPath = false;

        public bool Warp(Vector3 newPosition)
        {
            ResetPath();
            _velocity = Vector3.zero;
            _simPosition = newPosition;
            transform.position = newPosition;
            return true;
        }

        public void Move(Vector3 offset) => Place(Position + offset);

        protected internal override void EngineUpdate()
        {
            float dt = Time.deltaTime;
            Vector3 from = Position;
            Vector3 step = Vector3.zero;

            if (_velocitySet)
            {
                step = _velocity * dt;
                _velocitySet = false;
            }
            else if (hasPath && !isStopped)
            {
                Vector3 to = _destination - from;
                to.y = 0f;
                float dist = to.magnitude;
                if (dist > stoppingDistance && dist > 1e-4f) step = to / dist * Mathf.Min(speed * dt, dist);
            }

            step.y = 0f;
            if (step.sqrMagnitude == 0f)
            {
                _velocity = Vector3.zero;
                return;
            }

            Place(from + step);
            _velocity = dt > 0f ? step / dt : Vector3.zero;
            if (updateRotation)
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(step), angularSpeed * dt);
            }
        }

        // Moves the agent to p on the walkable surface.
        private void Place(Vector3 p)
        {
            p.y = NavMesh.SurfaceHeight(p, StepHeight);
            _simPosition = p;
            if (_updatePosition) transform.position = p;
        }
    }
}
