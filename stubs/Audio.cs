// Plain stand-in for Unity's audio (no sound output): an AudioSource prints one line per play and is "playing" for the clip's length.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed class AudioClip : Object
    {
        private AudioClip() { }

        /// <summary>Length in seconds (samples / frequency).</summary>
        public float length { get; private set; }

        /// <summary>
        /// The channels and stream arguments are ignored in this stub, unlike Unity, which uses
        /// them to set the clip's channel count and whether it streams.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        }
    }

    public class AudioSource : Behaviour
    {
        [field: SerializeField] public AudioClip clip { get; set; }
        [field: SerializeField] public float volume { get; set; } = 1f;
        [field: SerializeField] public float pitch { get; set; } = 1f;
        [field: SerializeField] public bool loop { get; set; }
        [field: SerializeField] public bool playOnAwake { get; set; } = true;
        [field: SerializeField] public float spatialBlend { get; set; }
        [field: SerializeField] public AudioRolloffMode rolloffMode { get; set; }
        [field: SerializeField] public float minDistance { get; set; } = 1f;
        [field: SerializeField] public float maxDistance { get; set; } = 500f;

        private bool _clipPlaying;
        private float _clipRemaining;
        private float _oneShotRemaining;

        public bool isPlaying => _clipPlaying || _oneShotRemaining > 0f;

        public void Play()
        {
            if (clip == null) return;
            Print(clip);
            _clipPlaying = true;
            _clipRemaining = clip.length / Math.Abs(pitch);
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        /// <summary>
        /// In this stub volumeScale is ignored, since nothing is output. In Unity it scales the
        /// one-shot's loudness relative to the source volume.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            Print(clip);
            _oneShotRemaining = Math.Max(_oneShotRemaining, clip.length / Math.Abs(pitch));
        }

        public void Stop()
        {
            _clipPlaying = false;
            _clipRemaining = 0f;
            _oneShotRemaining = 0f;
        }

        private void Print(AudioClip played) => Console.WriteLine("[Audio] " + gameObject.name + ": " + played.name);

        protected internal override void EngineAwake()
        {
            if (playOnAwake && enabled) Play();
        }

        // Audio runs on real time: timeScale does not slow it.
        protected internal override void EngineUpdate()
        {
            float dt = Time.unscaledDeltaTime;
            _oneShotRemaining = Math.Max(0f, _oneShotRemaining - dt);
            if (!_clipPlaying || loop) return;
            _clipRemaining -= dt;
            if (_clipRemaining <= 0f) _clipPlaying = false;
        }
    }
}
