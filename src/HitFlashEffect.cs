/*
 * Gives a struck object three kinds of feedback: an emission colour flash on every child renderer,
 * a squash-and-stretch scale punch, and a fading push through its NavMeshAgent. Awake caches the
 * renderers, the starting scale and each renderer's original emission, and the Initialize
 * overloads overwrite the tuning from monster or weapon data. Flash and Knockback each stop their
 * own running coroutine before starting a new one, so a repeated hit restarts an effect instead of
 * stacking it.
 */
using UnityEngine;
using System.Collections;

namespace CuteRPGPack
{
    public class HitFlashEffect : MonoBehaviour
    {
        [Header("Color Flash")]
        [SerializeField] private float flashDuration = 0.25f;

        [Header("Scale Punch")]
        [SerializeField] private Vector3 punchScale = new Vector3(1.15f, 0.85f, 1.15f);
        [SerializeField] private float punchDuration = 0.08f;
        [SerializeField] private float returnDuration = 0.1f;

        [Header("Knockback")]
        [SerializeField] private float knockbackForce = 2f;
        [SerializeField] private float knockbackDuration = 0.15f;

        private Renderer[] _renderers;
        private MaterialPropertyBlock _mpb;
        private Color[] _originalEmissions;
        private Vector3 _originalScale;
        private UnityEngine.AI.NavMeshAgent _agent;
        private static readonly int EmissionColorID = Shader.PropertyToID("_EmissionColor");

        private Coroutine _flashCoroutine;
        private Coroutine _scaleCoroutine;
        private Coroutine _knockCoroutine;

        private void Awake()
        {
            // Passing true caches renderers on inactive children as well, so they receive the
            // flash too.
            _renderers = GetComponentsInChildren<Renderer>(true);
            _mpb = new MaterialPropertyBlock();
            _originalScale = transform.localScale;
            _agent = GetComponent<UnityEngine.AI.NavMeshAgent>();

            _originalEmissions = new Color[_renderers.Length];
            for (int i = 0; i < _renderers.Length; i++)
            {
                Material mat = _renderers[i].sharedMaterial;
                // Emission is read once from the shared material; a renderer with no material or
                // no _EmissionColor uses black as its resting value.
                _originalEmissions[i] = mat != null && mat.HasProperty(EmissionColorID) ? mat.GetColor(EmissionColorID) : Color.black;
            }
        }

        public void Initialize(IMonsterData data)
        {
            flashDuration = data.HitFlashDuration;
            punchScale = data.HitPunchScale;
            punchDuration = data.HitPunchDuration;
            returnDuration = data.HitReturnDuration;
            knockbackForce = data.KnockbackForce;
            knockbackDuration = data.KnockbackDuration;
        }

        public void Initialize(IWeaponClass weaponClass)
        {
            flashDuration = weaponClass.HitFlashDuration;
            punchScale = weaponClass.HitPunchScale;
            punchDuration = weaponClass.HitPunchDuration;
            returnDuration = weaponClass.HitReturnDuration;
            knockbackForce = weaponClass.KnockbackForce;
            knockbackDuration = weaponClass.KnockbackDuration;
        }

        public void Flash(Color color, float duration = -1f)
        {
            if (_flashCoroutine != null) StopCoroutine(_flashCoroutine);
            if (_scaleCoroutine != null) StopCoroutine(_scaleCoroutine);

            // A duration of zero or less falls back to flashDuration.
            _flashCoroutine = StartCoroutine(DoFlash(color, duration > 0f ? duration : flashDuration));
            // The punch always lerps from the scale cached in Awake, so interrupting one punch
            // with another cannot leave the object permanently resized.
            _scaleCoroutine = StartCoroutine(DoScalePunch());
        }

        public void Knockback(Vector3 direction, float multiplier = 1f)
        {
            if (_knockCoroutine != null) StopCoroutine(_knockCoroutine);
            _knockCoroutine = StartCoroutine(DoKnockback(direction, knockbackForce * multiplier));
        }

        private IEnumerator DoFlash(Color targetColor, float duration)
        {
            // A quarter of the time ramps in and three quarters fade out; 0.25 seconds gives
            // 0.0625 in and 0.1875 out. A zero duration makes t infinite, so each loop ends after
            // one frame.
            float fadeIn = duration * 0.25f;
            float fadeOut = duration * 0.75f;

            float t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / fadeIn;
                SetEmission(targetColor, Mathf.SmoothStep(0f, 1f, t));
                yield return null;
            }

            t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / fadeOut;
                SetEmission(targetColor, 1f - Mathf.SmoothStep(0f, 1f, t));
                yield return null;
            }

            ResetEmission();
            _flashCoroutine = null;
        }

        private IEnumerator DoScalePunch()
        {
            // Vector3.Scale multiplies per axis: a resting scale of (1, 1, 1) punches to (1.15,
            // 0.85, 1.15), wider and shorter.
            Vector3 target = Vector3.Scale(_originalScale, punchScale);

            float t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / punchDuration;
                // Lerp clamps t, so the last overshooting frame lands exactly on the target scale.
                transform.localScale = Vector3.Lerp(_originalScale, target, t);
                yield return null;
            }

            t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / returnDuration;
                transform.localScale = Vector3.Lerp(target, _originalScale, t);
                yield return null;
            }

            transform.localScale = _originalScale;
            _scaleCoroutine = null;
        }

        private IEnumerator DoKnockback(Vector3 direction, float force)
        {
            float elapsed = 0f;
            while (elapsed < knockbackDuration)
            {
                // Ends early unless there is an enabled agent placed on the NavMesh, so Move is
                // only called on such an agent.
                if (_agent == null || !_agent.enabled || !_agent.isOnNavMesh)
                    yield break;

                // Speed falls linearly from full to zero across knockbackDuration; with force 2
                // and duration 0.15, a unit direction moves the agent about 2 × 0.15 / 2 = 0.15
                // units in total. The direction is not normalized here, so its length also scales
                // the push.
                float decay = 1f - (elapsed / knockbackDuration);
                _agent.Move(direction * force * decay * Time.deltaTime);
                elapsed += Time.deltaTime;
                yield return null;
            }
            _knockCoroutine = null;
        }

        private void SetEmission(Color color, float amount)
        {
            for (int i = 0; i < _renderers.Length; i++)
            {
                // Reading the existing block first keeps the renderer's other overrides. A
                // property block changes this renderer without creating a material instance, and
                // reusing one shared block avoids allocations.
                _renderers[i].GetPropertyBlock(_mpb);
                // An amount of 0 gives the original emission and 1 gives the full target colour.
                _mpb.SetColor(EmissionColorID, Color.Lerp(_originalEmissions[i], color, amount));
                _renderers[i].SetPropertyBlock(_mpb);
            }
        }

        private void ResetEmission()
        {
            for (int i = 0; i < _renderers.Length; i++)
            {
                _renderers[i].GetPropertyBlock(_mpb);
                _mpb.SetColor(EmissionColorID, _originalEmissions[i]);
                _renderers[i].SetPropertyBlock(_mpb);
            }
        }
    }
}
