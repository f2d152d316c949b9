/*
 * Hides a monster's renderers when the main camera is far away and shows them again when it comes
 * close, checking on a timer rather than every frame. A coroutine begun in Start polls the
 * distance, OnDisable stops it, and OnEnable restarts it once the renderers are cached.
 */
using System.Collections;
using UnityEngine;

namespace CuteRPGPack
{
    public class MonsterDistanceFader : MonoBehaviour
    {
        [Tooltip("Renderers disabled beyond this distance.")]
        [SerializeField] private float cullDistance = 55f;
        [Tooltip("Re-enable distance (hysteresis prevents flickering).")]
        [SerializeField] private float showDistance = 45f;
        [Tooltip("Distance check interval in seconds.")]
        [SerializeField] private float checkInterval = 0.15f;

        private Renderer[] _renderers;
        private Transform _cam;
        private bool _visible = true;
        private Coroutine _cullCoroutine;

        private void Start()
        {
            // Inactive children are included so their renderers are toggled too.
            _renderers = GetComponentsInChildren<Renderer>(true);
            _cam = Camera.main?.transform;
            _cullCoroutine = StartCoroutine(CullLoop());
        }

        private void OnDisable()
        {
            if (_cullCoroutine != null)
            {
                StopCoroutine(_cullCoroutine);
                _cullCoroutine = null;
            }
        }

        private void OnEnable()
        {
            // On the first enable Start has not run yet, so starting the loop is left to Start.
            if (_renderers != null)
                _cullCoroutine = StartCoroutine(CullLoop());
        }

        private IEnumerator CullLoop()
        {
            var wait = new WaitForSeconds(checkInterval);

            while (true)
            {
                if (_cam != null)
                {
                    float dist = Vector3.Distance(_cam.position, transform.position);
                    // The two thresholds leave a gap: a visible monster hides beyond 55, but a
                    // hidden one reappears only inside 45, so hovering near one edge does not
                    // flicker.
                    bool shouldShow = _visible ? dist < cullDistance : dist < showDistance;

                    if (shouldShow != _visible)
                    {
                        _visible = shouldShow;
                        foreach (var rend in _renderers)
                        {
                            if (rend != null)
                                rend.enabled = _visible;
                        }
                    }
                }

                yield return wait;
            }
        }
    }
}
