using System.Collections.Generic;
using UnityEngine;

namespace CuteRPGPack
{
    // =============================================================================
    // ProjectilePoolManager.cs
    // Singleton pool for skill projectiles and their impact VFX. Keyed by prefab
    // so each unique FX prefab gets its own bucket on first request. Prefabs
    // that share the same instance reuse the same pool — no duplication.
    //
    // The Hunter (or any caster) calls Get(prefab) to spawn FX and Return(prefab,
    // instance) to send them back. Instances are re-parented to the manager object
    // when pooled to keep the scene hierarchy clean.
    // =============================================================================
    public class ProjectilePoolManager : MonoBehaviour
    {
        #region Inspector

        /// <summary>
        /// This is read when each pool is created. Changing it later does not affect pools that
        /// already exist.
        /// </summary>
        [Tooltip("Objects pre-created per prefab on startup.")]
        [SerializeField] private int preWarmCount = 3;

        #endregion

        #region Public Properties

        public static ProjectilePoolManager Instance { get; private set; }

        #endregion

        #region Private Fields

        private readonly Dictionary<GameObject, FXPool> _pools =
            new Dictionary<GameObject, FXPool>();

        #endregion

        #region Lifecycle

        void Awake()
        {
            // A duplicate manager destroys its whole GameObject, not just this component.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        #endregion

        #region Public Methods

        public GameObject Get(GameObject prefab)
        {
            // The first request for a prefab builds its pool with preWarmCount objects.
            return GetOrCreate(prefab).Get();
        }

        /// <summary>Returns a previously spawned instance to its pool.</summary>
        public void Return(GameObject prefab, GameObject instance)
        {
            // The key must be the same prefab reference that was passed to Get.
            if (_pools.TryGetValue(prefab, out FXPool pool))
                pool.Return(instance);
            else
                instance.SetActive(false); // safety: no pool found, just deactivate
        }

        #endregion

        #region Private Methods

        private FXPool GetOrCreate(GameObject prefab)
        {
            if (!_pools.TryGetValue(prefab, out FXPool pool))
            {
                // The manager's transform becomes the parent that pooled instances are kept under.
                pool = new FXPool(prefab, preWarmCount, transform);
                _pools[prefab] = pool;
            }
            return pool;
        }

        #endregion
    }
}
