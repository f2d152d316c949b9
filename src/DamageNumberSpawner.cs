/*
 * Pools DamagePopup instances and places one above a world position, colored by whether the hit is
 * critical and whether it hits the player. One Instance is kept; any later spawner destroys its
 * own GameObject in Awake. The static Spawn finds that instance, picks one of four colors, takes a
 * popup from the pool, positions it and passes it the main camera. Popups release themselves back
 * through the pool reference handed to them in CreatePopup.
 */
using UnityEngine;
using UnityEngine.Pool;

namespace CuteRPGPack
{
    public class DamageNumberSpawner : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake by the first spawner to wake; Spawn reads it so callers need no reference.
        /// </summary>
        public static DamageNumberSpawner Instance { get; private set; }

        [Header("Player → Monster")]
        [SerializeField] Color normalColor = Color.white;
        [SerializeField] Color critColor = new Color(1f, 0.55f, 0f);

        [Header("Monster → Player")]
        [SerializeField] Color incomingColor = new Color(1f, 0.25f, 0.25f);
        [SerializeField] Color incomingCritColor = new Color(1f, 0.85f, 0f);

        [Header("Spawn Offset")]
        [Tooltip("Height above target spawn position.")]
        [SerializeField] float heightOffset = 1.8f;

        [Header("Pool")]
        [Tooltip("Initial pool capacity.")]
        [SerializeField] int defaultCapacity = 10;
        [Tooltip("Max pool size. Excess popups are destroyed.")]
        [SerializeField] int maxSize = 30;

        [SerializeField] DamagePopup popupPrefab;

        [Tooltip("World Space Canvas. All popups are parented here.")]
        [SerializeField] Canvas parentCanvas;

        ObjectPool<DamagePopup> _pool;

        void Awake()
        {
            // A second spawner destroys its entire GameObject, including any other components on
            // it.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;

            if (parentCanvas == null) parentCanvas = GetComponent<Canvas>();

            _pool = new ObjectPool<DamagePopup>(
                createFunc: CreatePopup,
                actionOnGet: OnGet,
                actionOnRelease: OnRelease,
                actionOnDestroy: OnPoolDestroy,
                collectionCheck: false,
                defaultCapacity: defaultCapacity,
                maxSize: maxSize
            );
        }

        DamagePopup CreatePopup()
        {
            // Without a canvas, popups are created at the scene root.
            Transform parent = parentCanvas != null ? parentCanvas.transform : null;
            DamagePopup popup = Instantiate(popupPrefab, parent);
            // Each popup receives the pool so it can release itself when its lifetime ends.
            popup.SetPool(_pool);
            return popup;
        }

        /// <summary>
        /// Popups are activated when taken from the pool and deactivated when returned.
        /// </summary>
        static void OnGet(DamagePopup popup) => popup.gameObject.SetActive(true);
        static void OnRelease(DamagePopup popup) => popup.gameObject.SetActive(false);
        static void OnPoolDestroy(DamagePopup popup)
        {
            // Skips popups that are already destroyed, for example along with their parent canvas.
            if (popup != null) Destroy(popup.gameObject);
        }

        /// <summary>Static entry point. Callers may not hold a reference to Spawner.</summary>
        public static void Spawn(float damage, Vector3 worldPosition, bool isCrit = false, bool incoming = false)
        {
            // Returns silently when there is no spawner or no prefab, so callers need no checks.
            if (Instance == null || Instance.popupPrefab == null) return;
            Instance.SpawnInternal(damage, worldPosition, isCrit, incoming);
        }

        void SpawnInternal(float damage, Vector3 position, bool isCrit, bool incoming)
        {
            // incoming picks the player-side pair and isCrit picks within the pair; an incoming
            // crit gets incomingCritColor.
            Color color = incoming
                ? (isCrit ? incomingCritColor : incomingColor)
                : (isCrit ? critColor : normalColor);

            DamagePopup popup = _pool.Get();
            popup.transform.position = position + Vector3.up * heightOffset;
            // Position is set before Initialize because Initialize reads transform.position as the
            // popup's starting point.
            popup.Initialize(damage, isCrit, color, Camera.main);
        }
    }
}
