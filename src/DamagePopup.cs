/*
 * Floating damage number that rises and drifts, faces the camera, fades after a delay and then
 * returns itself to its pool. Initialize resets per-use state from the current transform, so the
 * spawner sets the position before calling it. Update moves a tracked world position, draws the
 * popup offset toward the camera from there, and releases it once lifetime is reached.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Pool;

namespace CuteRPGPack
{
    public class DamagePopup : MonoBehaviour
    {
        [Header("Movement")]
        [SerializeField] float floatSpeed = 2.5f;
        [SerializeField] float driftX = 0.3f;

        [Header("Timing")]
        [SerializeField] float lifetime = 1.2f;
        [SerializeField] float fadeStartTime = 0.5f;

        [Header("Crit Scale")]
        [SerializeField] float critScale = 1.6f;

        [Header("Depth")]
        [Tooltip("Forward offset toward camera so popup appears in front.")]
        [SerializeField] float cameraOffset = 0.8f;

        [SerializeField] TMP_Text label;

        IObjectPool<DamagePopup> _pool;
        Camera _cam;
        float _timer;
        float _driftVelX;
        Vector3 _worldPos;
        /// <summary>
        /// Captured once in Awake so crit scaling starts from the base size on each reuse instead
        /// of compounding.
        /// </summary>
        Vector3 _baseScale;

        void Awake()
        {
            if (label == null) label = GetComponentInChildren<TMP_Text>();
            _baseScale = transform.localScale;
        }

        public void SetPool(IObjectPool<DamagePopup> pool) => _pool = pool;

        public void Initialize(float damage, bool isCrit, Color color, Camera cam)
        {
            _timer = 0f;
            _cam = cam;
            // Random sideways speed within plus or minus driftX.
            _driftVelX = Random.Range(-driftX, driftX);
            _worldPos = transform.position;
            transform.localScale = _baseScale;

            // Rounded to the nearest whole number, so 12.6 shows as 13; setting the color also
            // restores the alpha the last fade lowered.
            label.text = Mathf.RoundToInt(damage).ToString();
            label.color = color;

            if (isCrit) transform.localScale *= critScale;
        }

        void Update()
        {
            float dt = Time.deltaTime;

            // _worldPos holds the path without the camera offset, so the offset is applied fresh
            // each frame and never accumulates.
            _worldPos += new Vector3(_driftVelX, floatSpeed, 0f) * dt;
            // Drift decays by 1.5 units per second, so a starting drift of 0.3 reaches zero after
            // 0.2 seconds.
            _driftVelX = Mathf.MoveTowards(_driftVelX, 0f, dt * 1.5f);

            if (_cam != null)
            {
                transform.forward = _cam.transform.forward;
                // Pulls the drawn position toward the camera by cameraOffset along its view
                // direction.
                transform.position = _worldPos - _cam.transform.forward * cameraOffset;
            }
            else
            {
                transform.position = _worldPos;
            }

            _timer += dt;

            if (_timer >= fadeStartTime)
            {
                // With lifetime 1.2 and fadeStartTime 0.5, at 0.85 seconds t is 0.5 and alpha 0.5.
                float t = (_timer - fadeStartTime) / (lifetime - fadeStartTime);
                Color c = label.color;
                c.a = Mathf.Clamp01(1f - t);
                label.color = c;
            }

            if (_timer >= lifetime) ReturnToPool();
        }

        void ReturnToPool()
        {
            // A popup created without a pool destroys itself instead.
            if (_pool != null)
                _pool.Release(this);
            else
                Destroy(gameObject);
        }
    }
}
