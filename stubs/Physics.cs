// Plain stand-in for Unity's physics (simple physics): box/sphere/capsule shapes, raycasts, overlap tests and a falling Rigidbody that lands on colliders.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        /// <summary>
        /// Always the collider's own transform here, while Unity gives the attached Rigidbody's
        /// transform when the hit collider has one.
        /// </summary>
        public Transform transform => collider != null ? collider.transform : null;
    }

    // Rigidbody of mass 1: gravity, velocity and constraints, stepped each fixed step; stops on top of the collider below it.
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public RigidbodyConstraints constraints;
        /// <summary>
        /// Never read by the stepping below, so the transform jumps once per fixed step whatever
        /// mode is set; Unity smooths the drawn position between steps for Interpolate and
        /// Extrapolate.
        /// </summary>
        public RigidbodyInterpolation interpolation;

        private Vector3 _velocity;

        public Vector3 linearVelocity
        {
            get { return _velocity; }
            set { _velocity = value; }
        }

        public Quaternion rotation => transform.rotation;

        public void MoveRotation(Quaternion rot) => transform.rotation = rot;

        public void AddForce(Vector3 force, ForceMode mode)
        {
            // Force and Acceleration act over one fixed step; Impulse and VelocityChange change the velocity at once.
            bool continuous = mode == ForceMode.Force || mode == ForceMode.Acceleration;
            _velocity += continuous ? force * Time.fixedDeltaTime : force;
        }

        protected internal override void EngineFixedUpdate()
        {
            if (isKinematic) return;

            float dt = Time.fixedDeltaTime;
            // Every non-kinematic body falls, with no drag, while Unity's Rigidbody can switch
            // gravity off with useGravity.
            _velocity += Physics.gravity * dt;
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) _velocity.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) _velocity.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) _velocity.z = 0f;
            if (_velocity.sqrMagnitude == 0f) return;

            // The body's bottom: the lowest point of its own solid colliders, else its pivot.
            Vector3 pos = transform.position;
            float bottom = float.PositiveInfinity;
            foreach (Collider own in GetComponentsInChildren<Collider>())
            {
                if (own.enabled && !own.isTrigger) bottom = Mathf.Min(bottom, own.WorldMinY());
            }
            float footOffset = float.IsPositiveInfinity(bottom) ? 0f : bottom - pos.y;

            Vector3 next = pos + _velocity * dt;
            // Only a fall is checked against colliders, so sideways and upward moves pass straight
            // through anything in the way. No rotation or angular velocity exists, so the
            // FreezeRotation flags have no effect. Unity resolves contacts in every direction and
            // turns bodies.
            if (_velocity.y < 0f)
            {
                const float skin = 0.01f;
                float drop = pos.y - next.y;
                Vector3 from = new Vector3(next.x, pos.y + footOffset + skin, next.z);
                if (Physics.RaycastNearest(from, Vector3.down, drop + skin, ~0, QueryTriggerInteraction.Ignore,
                        c => c.GetComponentInParent<Rigidbody>() != this, out RaycastHit hit))
                {
                    next.y = hit.point.y - footOffset;
                    _velocity.y = 0f;
                }
            }
            transform.position = next;
        }
    }

    public abstract class Collider : Component
    {
        [SerializeField] private bool _enabled = true;
        public bool isTrigger;

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        // Distance along the (normalized) ray to where it enters the shape; rays starting inside do not hit, as in Unity.
        internal abstract bool IntersectRay(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal);

        internal abstract Vector3 ClosestPointOnShape(Vector3 p);

        internal abstract float WorldMinY();

        internal bool Contains(Vector3 p) => (ClosestPointOnShape(p) - p).sqrMagnitude < 1e-10f;

        /// <summary>
        /// Scales the local center offset but does not rotate it, so a sphere or capsule on a
        /// rotated object sits at the unrotated offset; Unity places the offset through the full
        /// transform, rotation included.
        /// </summary>
        internal Vector3 WorldCenter(Vector3 center) => transform.position + Vector3.Scale(center, transform.lossyScale);

        internal static float MaxAbs(float a, float b) => Mathf.Max(Mathf.Abs(a), Mathf.Abs(b));

        // Entry distance of a ray into a sphere, or -1.
        internal static float RaySphere(Vector3 origin, Vector3 dir, Vector3 c, float r)
        {
            Vector3 oc = origin - c;
            float b = Vector3.Dot(oc, dir);
            float h = b * b - (oc.sqrMagnitude - r * r);
            if (h < 0f) return -1f;
            return -b - Mathf.Sqrt(h);
        }
    }

    // Box in the object's local space (rotation and scale honoured).
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override bool IntersectRay(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            if (Contains(origin)) return false;

            // The transform is affine, so the ray parameter is the same in local space.
            Vector3 o = transform.InverseTransformPoint(origin) - center;
            Vector3 d = transform.InverseTransformPoint(origin + dir) - center - o;
            float[] oa = { o.x, o.y, o.z }, da = { d.x, d.y, d.z }, ha = { size.x * 0.5f, size.y * 0.5f, size.z * 0.5f };
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(da[i]) < 1e-9f)
                {
                    if (Mathf.Abs(oa[i]) > ha[i]) return false;
                    continue;
                }
                float t1 = (-ha[i] - oa[i]) / da[i], t2 = (ha[i] - oa[i]) / da[i];
                float s = -1f;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                    s = 1f;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    axis = i;
                    sign = s;
                }
                tMax = Mathf.Min(tMax, t2);
            }
            if (axis < 0 || tMin > tMax || tMin < 0f) return false;

            distance = tMin;
            Vector3 local = axis == 0 ? new Vector3(sign, 0f, 0f) : axis == 1 ? new Vector3(0f, sign, 0f) : new Vector3(0f, 0f, sign);
            normal = transform.TransformDirection(local).normalized;
            return true;
        }

        internal override Vector3 ClosestPointOnShape(Vector3 p)
        {
            Vector3 l = transform.InverseTransformPoint(p) - center;
            Vector3 h = size * 0.5f;
            Vector3 c = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
            return c == l ? p : transform.TransformPoint(c + center);
        }

        internal override float WorldMinY()
        {
            float min = float.PositiveInfinity;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
                min = Mathf.Min(min, transform.TransformPoint(corner).y);
            }
            return min;
        }
    }

    // Sphere centred at the scaled center offset (rotation ignored), radius scaled by the largest scale axis.
    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        private float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * MaxAbs(MaxAbs(s.x, s.y), s.z);
            }
        }

        internal override bool IntersectRay(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            Vector3 c = WorldCenter(center);
            distance = RaySphere(origin, dir, c, WorldRadius);
            normal = (origin + dir * distance - c).normalized;
            return distance >= 0f;
        }

        internal override Vector3 ClosestPointOnShape(Vector3 p)
        {
            Vector3 c = WorldCenter(center);
            float r = WorldRadius;
            return (p - c).sqrMagnitude <= r * r ? p : c + (p - c).normalized * r;
        }

        internal override float WorldMinY() => WorldCenter(center).y - WorldRadius;
    }

    // Capsule along the local X/Y/Z axis (direction 0/1/2) at the scaled center offset; rotation ignored.
    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        // World segment ends and radius.
        private void Shape(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale;
            // A fixed world axis is used whatever the object's rotation, while in Unity the
            // capsule's direction is a local axis that turns with the transform.
            Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float along = direction == 0 ? Mathf.Abs(s.x) : direction == 2 ? Mathf.Abs(s.z) : Mathf.Abs(s.y);
            r = radius * (direction == 0 ? MaxAbs(s.y, s.z) : direction == 2 ? MaxAbs(s.x, s.y) : MaxAbs(s.x, s.z));
            float half = Mathf.Max(height * along * 0.5f - r, 0f);
            Vector3 c = WorldCenter(center);
            a = c - axis * half;
            b = c + axis * half;
        }

        private static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            return len2 < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
        }

        internal override bool IntersectRay(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            if (Contains(origin)) return false;
            Shape(out Vector3 a, out Vector3 b, out float r);

            // The capsule is two end spheres and a cylinder between them: the entry is the nearest entry of the three.
            float best = float.PositiveInfinity;
            foreach (Vector3 end in new[] { a, b })
            {
                float t = RaySphere(origin, dir, end, r);
                if (t >= 0f && t < best) best = t;
            }
            Vector3 ba = b - a, oa = origin - a;
            float baba = ba.sqrMagnitude, bard = Vector3.Dot(ba, dir), baoa = Vector3.Dot(ba, oa);
            float qa = baba - bard * bard;
            if (qa > 1e-9f)
            {
                float qb = baba * Vector3.Dot(dir, oa) - baoa * bard;
                float qc = baba * oa.sqrMagnitude - baoa * baoa - r * r * baba;
                float h = qb * qb - qa * qc;
                if (h >= 0f)
                {
                    float t = (-qb - Mathf.Sqrt(h)) / qa;
                    float y = baoa + t * bard;
                    if (t >= 0f && y > 0f && y < baba && t < best) best = t;
                }
            }
            if (float.IsPositiveInfinity(best)) return false;

            distance = best;
            Vector3 p = origin + dir * best;
            normal = (p - ClosestOnSegment(p, a, b)).normalized;
            return true;
        }

        internal override Vector3 ClosestPointOnShape(Vector3 p)
        {
            Shape(out Vector3 a, out Vector3 b, out float r);
            Vector3 q = ClosestOnSegment(p, a, b);
            return (p - q).sqrMagnitude <= r * r ? p : q + (p - q).normalized * r;
        }

        internal override float WorldMinY()
        {
            Shape(out Vector3 a, out Vector3 b, out float r);
            return Mathf.Min(a.y, b.y) - r;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return RaycastNearest(origin, direction, maxDistance, layerMask, queryTriggerInteraction, null, out _);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return RaycastNearest(ray.origin, ray.direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal, null, out hitInfo);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            var found = new System.Collections.Generic.List<Collider>();
            foreach (Collider c in Candidates(~0, QueryTriggerInteraction.UseGlobal))
            {
                if ((c.ClosestPointOnShape(position) - position).sqrMagnitude <= radius * radius) found.Add(c);
            }
            return found.ToArray();
        }

        // Enabled colliders on active scene objects in the layer mask; triggers unless told to ignore them (queries hit triggers by default).
        private static System.Collections.Generic.IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction query)
        {
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                // UseGlobal always behaves as Collide here, since there is no
                // Physics.queriesHitTriggers setting to change it as there is in Unity.
                if (c.isTrigger && query == QueryTriggerInteraction.Ignore) continue;
                yield return c;
            }
        }

        // The nearest hit along the ray among the candidates accepted by the filter (null: all).
        internal static bool RaycastNearest(Vector3 origin, Vector3 direction, float maxDistance, int layerMask,
            QueryTriggerInteraction query, Func<Collider, bool> filter, out RaycastHit hit)
        {
            hit = default;
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude == 0f) return false;

            float best = maxDistance;
            bool found = false;
            foreach (Collider c in Candidates(layerMask, query))
            {
                if (!c.IntersectRay(origin, dir, out float t, out Vector3 normal) || t > best) continue;
                if (filter != null && !filter(c)) continue;
                best = t;
                found = true;
                hit = new RaycastHit { point = origin + dir * t, normal = normal, distance = t, collider = c };
            }
            return found;
        }
    }
}
