/*
 * Moves a pooled projectile toward a target. Launch resets every per-flight field and activates
 * the object. Update then homes on the target's current position each frame, with an optional
 * sideways wobble that fades out. On arrival the projectile fires the hit callback, spawns a
 * pooled impact effect and returns itself to the pool. If the target is destroyed mid-flight, the
 * projectile keeps flying to the last position it saw.
 */
using UnityEngine;
using System;

namespace CuteRPGPack
{
    public class ProjectileBase : MonoBehaviour
    {
        private Transform _target;
        private Vector3 _lastKnownPos;
        private Action _onHit;
        private float _speed;
        private GameObject _sourcePrefab;
        private GameObject _impactPrefab;
        private float _wobbleAmplitude;
        private float _wobbleFrequency;
        private float _travelTime;
        private Vector3 _startPos;
        private float _totalDist;
        private TrailRenderer _trail;

        private void Awake()
        {
            _trail = GetComponent<TrailRenderer>();
        }

        public void Launch(Vector3 from, Transform target, float speed,
            GameObject sourcePrefab, GameObject impactPrefab,
            float wobbleAmplitude, float wobbleFrequency, Action onHit)
        {
            transform.position = from;
            // Clearing the trail stops a streak from being drawn from where the pooled object was
            // last used.
            if (_trail != null) _trail.Clear();
            gameObject.SetActive(true);

            _target = target;
            _lastKnownPos = target != null ? target.position : from;
            _speed = speed;
            _sourcePrefab = sourcePrefab;
            _impactPrefab = impactPrefab;
            _wobbleAmplitude = wobbleAmplitude;
            _wobbleFrequency = wobbleFrequency;
            _travelTime = 0f;
            _startPos = from;
            // This distance is fixed at launch and drives wobble progress, even if the target
            // later moves.
            _totalDist = Vector3.Distance(from, _lastKnownPos);
            _onHit = onHit;
        }

        private void Update()
        {
            // A destroyed target compares equal to null in Unity, so the last seen position is
            // kept.
            if (_target != null)
                _lastKnownPos = _target.position;

            _travelTime += Time.deltaTime;

            Vector3 toTarget = _lastKnownPos - transform.position;
            float dist = toTarget.magnitude;
            float step = _speed * Time.deltaTime;

            // Arrival is when this frame's step would reach or pass the target; snapping to it
            // avoids overshooting.
            if (step >= dist)
            {
                transform.position = _lastKnownPos;
                OnArrived();
                return;
            }

            Vector3 direction = toTarget.normalized;
            float traveled = Vector3.Distance(_startPos, transform.position);
            // Progress is the straight-line distance from the start divided by the launch
            // distance, clamped to 0..1. A target that moves away can push progress to 1 early,
            // and a launch distance near zero counts as finished.
            float t = _totalDist > 0.001f ? Mathf.Clamp01(traveled / _totalDist) : 1f;

            // Lateral wobble perpendicular to travel direction, fades out near target
            Vector3 wobble = Vector3.zero;
            if (_wobbleAmplitude > 0f)
            {
                // A direction straight up or down gives a zero cross product, so no wobble is
                // applied.
                Vector3 lateral = Vector3.Cross(Vector3.up, direction).normalized;
                float fade = 1f - t;
                // Frequency counts full sine cycles over the trip: 2 gives two side-to-side swings
                // before arrival.
                float wave = Mathf.Sin(t * _wobbleFrequency * Mathf.PI * 2f);
                // Cap amplitude so it never exceeds ~30% of total distance (prevents overshoot on close range)
                float maxAmp = _totalDist * 0.3f;
                // Example: a launch distance of 2 with an amplitude of 1 is capped at 0.6.
                float clampedAmplitude = Mathf.Min(_wobbleAmplitude, maxAmp);
                wobble = lateral * (wave * clampedAmplitude * fade);
            }

            transform.position += direction * step;
            // The wobble offset is multiplied by step, so its size grows with speed and frame
            // time.
            transform.position += wobble * step;

            if (direction.sqrMagnitude > 0.001f)
                transform.rotation = Quaternion.LookRotation(direction);
        }

        private void OnArrived()
        {
            _onHit?.Invoke();
            // _target must still be set when PlayImpact runs, so ReturnToPool clears it only
            // afterwards.
            PlayImpact();
            ReturnToPool();
        }

        private void PlayImpact()
        {
            if (_impactPrefab == null || ProjectilePoolManager.Instance == null) return;

            GameObject impact = ProjectilePoolManager.Instance.Get(_impactPrefab);

            // Place impact FX at the hit target's position and rotation
            Transform parent = _target != null ? _target : transform;
            // Parenting the effect and then zeroing its local pose copies the target's world
            // position and rotation onto it.
            impact.transform.SetParent(parent);
            impact.transform.localPosition = Vector3.zero;
            impact.transform.localRotation = Quaternion.identity;
            // Detach from target after setup so particle system world positioning still works correctly
            impact.transform.SetParent(null, true);
            impact.SetActive(true);

            ImpactFX impactFX = impact.GetComponent<ImpactFX>();
            if (impactFX != null)
                impactFX.Play(_impactPrefab);
        }

        private void ReturnToPool()
        {
            _target = null;
            _onHit = null;

            if (ProjectilePoolManager.Instance != null)
                ProjectilePoolManager.Instance.Return(_sourcePrefab, gameObject);
            else
                gameObject.SetActive(false);
        }

        /// <summary>
        /// Clears references so a disabled pooled projectile holds neither the target nor the
        /// callback.
        /// </summary>
        private void OnDisable()
        {
            _target = null;
            _onHit = null;
        }
    }
}
