/*
 * Moves a bow's rope-middle joint into a hand during an attack and then brings it back with a
 * springy wobble. A depth-first, case-insensitive search under a root finds the joint among active
 * children and caches its parent and rest local pose. SnapToHand reparents the joint onto a hand
 * target at zero offset and schedules DelayedReset, which after releaseDelay seconds puts it back
 * under its parent and starts ReturnAndWobble. That routine eases the joint to rest over 0.15 s
 * and then shakes it on local Z with fading amplitude. At most one reset and one wobble coroutine
 * are tracked, and each entry point stops them before it moves the joint itself.
 */
using System.Collections;
using UnityEngine;

namespace CuteRPGPack
{
    public class BowRopeHandler : MonoBehaviour
    {
        [Header("Setup")]
        public string ropeMiddleJointName = "rope_middle";

        [Header("Timing")]
        [Tooltip("Seconds after attack start before rope returns.")]
        public float releaseDelay = 0.5f;

        [Header("Rope Wobble")]
        [Tooltip("Total wobble duration in seconds.")]
        public float wobbleDuration = 0.6f;
        [Tooltip("Peak wobble amplitude on local Z.")]
        public float wobbleAmplitude = 0.08f;

        private Transform _ropeMiddleJoint;
        /// <summary>
        /// Parent the joint always returns to; SnapToHand does nothing while this parent is
        /// inactive in the hierarchy.
        /// </summary>
        private Transform _originalParent;
        private Vector3 _originalLocalPos;
        private Quaternion _originalLocalRot;
        private Vector3 _originalLocalScale;
        /// <summary>
        /// Once true, RefreshRopeJoint keeps the first captured rest pose instead of reading a
        /// newly found joint's current pose, so a joint found mid-animation does not redefine rest.
        /// </summary>
        private bool _restPoseCached;
        private Coroutine _resetCoroutine;
        private Coroutine _wobbleCoroutine;

        private void Awake()
        {
            TryCacheJoint(transform);
        }

        /// <summary>
        /// Call this when the bow model changes: the old joint is put back under its own parent
        /// first, so it is not left attached to a hand. If no joint is found, the previous
        /// references stay.
        /// </summary>
        public void RefreshRopeJoint(Transform searchRoot)
        {
            if (_resetCoroutine != null)
            {
                StopCoroutine(_resetCoroutine);
                _resetCoroutine = null;
            }

            if (_wobbleCoroutine != null)
            {
                StopCoroutine(_wobbleCoroutine);
                _wobbleCoroutine = null;
            }

            ForceRestoreJoint();

            var found = FindActiveChildRecursive(searchRoot, ropeMiddleJointName);
            if (found == null) return;

            _ropeMiddleJoint  = found;
            _originalParent   = found.parent;

            if (!_restPoseCached)
            {
                _originalLocalPos   = found.localPosition;
                _originalLocalRot   = found.localRotation;
                _originalLocalScale = found.localScale;
                _restPoseCached     = true;
            }

            // Only position and rotation are reset here; scale keeps whatever the found joint has.
            found.localPosition = _originalLocalPos;
            found.localRotation = _originalLocalRot;
        }

        private void ForceRestoreJoint()
        {
            if (_ropeMiddleJoint == null || _originalParent == null) return;

            // worldPositionStays false keeps the cached local values meaningful relative to the
            // original parent.
            if (_ropeMiddleJoint.parent != _originalParent)
                _ropeMiddleJoint.SetParent(_originalParent, worldPositionStays: false);

            _ropeMiddleJoint.localPosition = _originalLocalPos;
            _ropeMiddleJoint.localRotation = _originalLocalRot;
            _ropeMiddleJoint.localScale    = _originalLocalScale;
        }

        private void TryCacheJoint(Transform searchRoot)
        {
            var found = FindActiveChildRecursive(searchRoot, ropeMiddleJointName);
            if (found == null) return;

            _ropeMiddleJoint    = found;
            _originalParent     = found.parent;
            _originalLocalPos   = found.localPosition;
            _originalLocalRot   = found.localRotation;
            _originalLocalScale = found.localScale;
            _restPoseCached     = true;
        }

        /// <summary>
        /// Inactive objects are skipped together with their whole subtree, and the first match in
        /// sibling order wins, so with two active matches the earlier branch is returned.
        /// </summary>
        private Transform FindActiveChildRecursive(Transform parent, string name)
        {
            foreach (Transform child in parent)
            {
                if (!child.gameObject.activeSelf) continue;

                if (string.Equals(child.name, name, System.StringComparison.OrdinalIgnoreCase))
                    return child;

                var deeper = FindActiveChildRecursive(child, name);
                if (deeper != null) return deeper;
            }
            return null;
        }

        public void SnapToHand(Transform handTarget)
        {
            if (_ropeMiddleJoint == null || handTarget == null) return;

            if (_originalParent == null || !_originalParent.gameObject.activeInHierarchy) return;

            if (_resetCoroutine != null) StopCoroutine(_resetCoroutine);
            if (_wobbleCoroutine != null) StopCoroutine(_wobbleCoroutine);

            // Local values are kept on reparenting, so the next three lines pin the joint exactly
            // to the hand's origin and orientation.
            _ropeMiddleJoint.SetParent(handTarget, false);
            _ropeMiddleJoint.localPosition = Vector3.zero;
            _ropeMiddleJoint.localRotation = Quaternion.identity;
            _ropeMiddleJoint.localScale    = _originalLocalScale;

            // StartCoroutine needs an active object; when inactive, the joint stays on the hand
            // until ResetRope or RefreshRopeJoint moves it.
            if (gameObject.activeInHierarchy)
                _resetCoroutine = StartCoroutine(DelayedReset(releaseDelay));
        }

        private IEnumerator DelayedReset(float delay)
        {
            yield return new WaitForSeconds(delay);

            if (_ropeMiddleJoint == null || _originalParent == null) yield break;

            // The world pose is kept so the return starts where the hand left the joint; if that
            // lands more than 0.5 local units from rest, it snaps instead of easing.
            _ropeMiddleJoint.SetParent(_originalParent, worldPositionStays: true);

            if (Vector3.Distance(_ropeMiddleJoint.localPosition, _originalLocalPos) > 0.5f)
            {
                _ropeMiddleJoint.localPosition = _originalLocalPos;
                _ropeMiddleJoint.localRotation = _originalLocalRot;
            }

            _wobbleCoroutine = StartCoroutine(ReturnAndWobble());
            _resetCoroutine  = null;
        }

        private IEnumerator ReturnAndWobble()
        {
            if (_ropeMiddleJoint == null || _originalParent == null) yield break;

            float elapsed = 0f;
            const float returnDuration = 0.15f;

            Vector3 startLocalPos = _ropeMiddleJoint.localPosition;
            Quaternion startLocalRot = _ropeMiddleJoint.localRotation;

            while (elapsed < returnDuration)
            {
                if (_ropeMiddleJoint == null) yield break;

                elapsed += Time.deltaTime;
                // Mathf.SmoothStep clamps its input, so a last frame that overshoots
                // returnDuration still ends exactly at rest.
                float t = Mathf.SmoothStep(0f, 1f, elapsed / returnDuration);

                _ropeMiddleJoint.localPosition = Vector3.Lerp(startLocalPos, _originalLocalPos, t);
                _ropeMiddleJoint.localRotation = Quaternion.Slerp(startLocalRot, _originalLocalRot, t);

                yield return null;
            }

            if (_ropeMiddleJoint == null) yield break;

            _ropeMiddleJoint.localPosition = _originalLocalPos;
            _ropeMiddleJoint.localRotation = _originalLocalRot;

            // Wobble — oscillate along Z axis
            elapsed = 0f;
            while (elapsed < wobbleDuration)
            {
                if (_ropeMiddleJoint == null) yield break;

                elapsed += Time.deltaTime;
                float t = elapsed / wobbleDuration;

                // Quadratic decay: with wobbleDuration 0.6, at elapsed 0.3 t is 0.5 and decay
                // 0.25, so the peak drops from 0.08 to 0.02. Sin(elapsed*18) gives about 2.9
                // swings per second, roughly 1.7 over 0.6 s.
                float decay = (1f - t) * (1f - t);
                float wobble = Mathf.Sin(elapsed * 18f) * wobbleAmplitude * decay;

                _ropeMiddleJoint.localPosition = _originalLocalPos + new Vector3(0f, 0f, wobble);

                yield return null;
            }

            if (_ropeMiddleJoint != null)
            {
                _ropeMiddleJoint.localPosition = _originalLocalPos;
            }

            _wobbleCoroutine = null;
        }

        /// <summary>
        /// Unlike DelayedReset, this always eases back from the joint's current world pose. When
        /// the object is inactive, it only restores the local position.
        /// </summary>
        public void ResetRope()
        {
            if (_ropeMiddleJoint == null) return;

            if (_resetCoroutine != null)
            {
                StopCoroutine(_resetCoroutine);
                _resetCoroutine = null;
            }

            if (_wobbleCoroutine != null)
            {
                StopCoroutine(_wobbleCoroutine);
                _wobbleCoroutine = null;
            }

            if (_ropeMiddleJoint.parent != _originalParent)
            {
                Vector3 worldPos = _ropeMiddleJoint.position;
                Quaternion worldRot = _ropeMiddleJoint.rotation;

                _ropeMiddleJoint.SetParent(_originalParent);
                _ropeMiddleJoint.position = worldPos;
                _ropeMiddleJoint.rotation = worldRot;
            }

            if (gameObject.activeInHierarchy)
            {
                _wobbleCoroutine = StartCoroutine(ReturnAndWobble());
            }
            else
            {
                _ropeMiddleJoint.localPosition = _originalLocalPos;
            }
        }
    }
}
