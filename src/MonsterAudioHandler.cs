/*
 * Plays monster sound effects from a MonsterSoundData asset on the required AudioSource, which
 * Awake makes fully 3D. Start subscribes to damage and death from a MonsterHealthSystem and to
 * attacks from a MonsterController when they are present. OnDestroy removes the same handlers.
 * Aggro and respawn sounds play only through the public methods. Hit sounds pick a random clip and
 * use their own pitch range, while all other sounds use the general range.
 */
using UnityEngine;

namespace CuteRPGPack
{
    /// <summary>
    /// Handles all monster sound effects by subscribing to existing system events.
    /// Attach to the same GameObject as MonsterController.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class MonsterAudioHandler : MonoBehaviour
    {
        [SerializeField] private MonsterSoundData soundData;

        private AudioSource         _sfxSource;
        private MonsterController   _controller;
        private MonsterHealthSystem _healthSystem;

        private void Awake()
        {
            _sfxSource = GetComponent<AudioSource>();
            _sfxSource.playOnAwake  = false;
            // Only spatialBlend is set; rolloff and distances keep whatever the AudioSource
            // already has.
            _sfxSource.spatialBlend = 1f;

            _controller   = GetComponent<MonsterController>();
            _healthSystem = GetComponent<MonsterHealthSystem>();
        }

        private void Start()
        {
            // Each subscription is guarded, so missing components just mean those sounds never
            // play.
            if (_healthSystem != null)
            {
                _healthSystem.OnDamaged += HandleDamaged;
                _healthSystem.OnDied    += HandleDied;
            }
            if (_controller != null)
            {
                _controller.OnAttackDealtEvent += HandleAttackDealt;
            }
        }

        private void OnDestroy()
        {
            // Removes exactly the handlers added in Start.
            if (_healthSystem != null)
            {
                _healthSystem.OnDamaged -= HandleDamaged;
                _healthSystem.OnDied    -= HandleDied;
            }
            if (_controller != null)
            {
                _controller.OnAttackDealtEvent -= HandleAttackDealt;
            }
        }

        // ------------------------------------------------------------------ //
        //  Event handlers
        // ------------------------------------------------------------------ //

        private void HandleDamaged()
        {
            // Unlike the character handler there is no startup delay; each handler checks
            // soundData before reading its fields.
            if (soundData != null) PlaySFX(PickRandom(soundData.hitSounds), soundData.hitVolume, useHitPitch: true);
        }

        private void HandleDied()
        {
            if (soundData != null) PlaySFX(soundData.deathSound, soundData.deathVolume);
        }

        private void HandleAttackDealt(float damage)
        {
            // The damage value is not used; the same clip plays for any hit the monster lands.
            if (soundData != null) PlaySFX(soundData.attackSound, soundData.attackVolume);
        }

        // ------------------------------------------------------------------ //
        //  Public API — called by BehaviorTree nodes
        // ------------------------------------------------------------------ //

        public void PlayAggroSound()
        {
            if (soundData != null) PlaySFX(soundData.aggroSound, soundData.aggroVolume);
        }

        public void PlayRespawnSound()
        {
            if (soundData != null) PlaySFX(soundData.respawnSound, soundData.respawnVolume);
        }

        // ------------------------------------------------------------------ //
        //  Helpers
        // ------------------------------------------------------------------ //

        private void PlaySFX(AudioClip clip, float volume, bool useHitPitch = false)
        {
            if (clip == null || soundData == null) return;
            // With the default ranges, hits vary between 0.9 and 1.1 and other sounds between 0.95
            // and 1.05.
            Vector2 pitchRange = useHitPitch ? soundData.hitPitchRange : soundData.sfxPitchRange;
            _sfxSource.pitch = Random.Range(pitchRange.x, pitchRange.y);
            _sfxSource.PlayOneShot(clip, volume);
        }

        private static AudioClip PickRandom(AudioClip[] clips)
        {
            if (clips == null || clips.Length == 0) return null;
            // The integer Random.Range excludes its upper bound, so every clip index can be
            // chosen.
            return clips[Random.Range(0, clips.Length)];
        }
    }
}
