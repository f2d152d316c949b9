/*
 * Returns a pooled impact effect after a fixed lifetime. Play records the prefab the effect was
 * taken from and restarts the timer; when the timer ends, the object goes back to
 * ProjectilePoolManager under that prefab, or is only deactivated when no manager or prefab is
 * available.
 */
using UnityEngine;

namespace CuteRPGPack
{
    public class ImpactFX : MonoBehaviour
    {
        [Tooltip("Seconds before returning to pool. Match particle duration.")]
        [SerializeField] private float lifetime = 1.5f;

        private GameObject _sourcePrefab;
        private Coroutine _returnCoroutine;

        public void Play(GameObject sourcePrefab)
        {
            _sourcePrefab = sourcePrefab;

            if (_returnCoroutine != null)
                StopCoroutine(_returnCoroutine);

            _returnCoroutine = StartCoroutine(ReturnAfterDelay());
        }

        private System.Collections.IEnumerator ReturnAfterDelay()
        {
            yield return new WaitForSeconds(lifetime);
            _returnCoroutine = null;
            ReturnToPool();
        }

        private void ReturnToPool()
        {
            if (ProjectilePoolManager.Instance != null && _sourcePrefab != null)
                ProjectilePoolManager.Instance.Return(_sourcePrefab, gameObject);
            else
                gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            // Deactivation already halts the coroutine; clearing the handle keeps the next Play
            // from stopping a dead one.
            if (_returnCoroutine != null)
            {
                StopCoroutine(_returnCoroutine);
                _returnCoroutine = null;
            }
        }
    }
}
