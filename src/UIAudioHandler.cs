using UnityEngine;

namespace CuteRPGPack
{
    // =============================================================================
    // UIAudioHandler.cs
    // Plays the UI hover and click sounds. UIFeedback calls the static
    // PlayHover() / PlayClick() on pointer enter and click; they play through
    // the UIAudioHandler placed in the scene.
    //
    // Key notes:
    //   - One per scene; the instance registers itself in Awake and unregisters
    //     when destroyed.
    //   - With no instance in the scene, or no clip assigned, the calls do
    //     nothing.
    // =============================================================================
    [RequireComponent(typeof(AudioSource))]
    public class UIAudioHandler : MonoBehaviour
    {
        [Header("Clips")]
        [Tooltip("Played when the pointer enters a UI element.")]
        [SerializeField] private AudioClip hoverClip;
        [Tooltip("Played when a UI element is clicked.")]
        [SerializeField] private AudioClip clickClip;

        [Header("Volume")]
        [SerializeField, Range(0f, 1f)] private float hoverVolume = 0.5f;
        [SerializeField, Range(0f, 1f)] private float clickVolume = 0.8f;

        private static UIAudioHandler _instance;

        private AudioSource _source;

        private void Awake()
        {
            _instance = this;

            _source = GetComponent<AudioSource>();
            _source.playOnAwake  = false;
            _source.spatialBlend = 0f;   // 2D: UI sounds do not fade with distance
        }

        private void OnDestroy()
        {
            if (_instance == this)
                _instance = null;
        }

        public static void PlayHover()
        {
            if (_instance != null)
                _instance.Play(_instance.hoverClip, _instance.hoverVolume);
        }

        public static void PlayClick()
        {
            if (_instance != null)
                _instance.Play(_instance.clickClip, _instance.clickVolume);
        }

        private void Play(AudioClip clip, float volume)
        {
            if (clip == null) return;
            _source.PlayOneShot(clip, volume);
        }
    }
}
