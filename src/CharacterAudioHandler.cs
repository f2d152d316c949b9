/*
 * Plays character sound effects in response to events from sibling components, using clips and
 * volumes from a CharacterSoundData asset. Awake sets up the required AudioSource for 3D one-shot
 * effects and adds a second source just for footsteps, then caches optional components. Start
 * subscribes to whichever of those components exist, and OnDestroy removes the same handlers.
 * Jump, land, damage, level-up and equip sounds stay silent until one frame after Start, when the
 * initialization coroutine sets the flag. Equip sounds share a 0.2 second suppression window,
 * level-up sounds wait one frame, and footsteps come from an animation event with their own
 * debounce.
 */
using System.Collections;
using UnityEngine;

namespace CuteRPGPack
{
    /// <summary>
    /// Handles all character sound effects by subscribing to existing system events.
    /// Attach to the same GameObject as ICharacterMotor, IDamageable, etc.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class CharacterAudioHandler : MonoBehaviour
    {
        /// <summary>
        /// Provides every clip, volume and pitch range used here; the event handlers read its
        /// fields directly before calling PlaySFX.
        /// </summary>
        [SerializeField] private CharacterSoundData soundData;
        [Header("Spatial Audio")]
        [Tooltip("Max hearing distance (world units).")]
        [SerializeField] private float audioMaxDistance = 25f;
        [Tooltip("Distance where audio starts fading.")]
        [SerializeField] private float audioMinDistance = 3f;

        /// <summary>
        /// Holds -1 until InitializeAfterFrame stores the health read one frame after Start.
        /// </summary>
        private float _prevHealth   = -1f;


        private AudioSource              _sfxSource;
        private AudioSource              _footstepSource;
        private ICharacterMotor          _motor;
        private CharacterMotor           _charMotor;
        private IDamageable              _damageable;
        private ICharacterHealth         _characterHealth;
        private ICharacterLevel          _level;
        private IWeaponClassProvider     _classProvider;
        private CharacterStateMachine    _stateMachine;
        private ISpawnable               _spawnable;
        private CharacterCustomizer      _customizer;
        /// <summary>
        /// Gates most handlers so events raised while components set up their spawn values make no
        /// sound.
        /// </summary>
        private bool                     _initialized;
        /// <summary>
        /// A starting value of -1 makes Time.time minus it at least 1, so the first footstep always
        /// passes the debounce.
        /// </summary>
        private float                    _lastFootstepTime = -1f;
        /// <summary>
        /// A starting value of -10 puts the first equip event far outside the 0.2 s suppression
        /// window.
        /// </summary>
        private float                    _lastEquipSoundTime = -10f;
        /// <summary>
        /// Handle to a pending level-up sound, or null when none is waiting.
        /// </summary>
        private Coroutine                _levelUpSoundRoutine;

        // ------------------------------------------------------------------ //
        //  Unity lifecycle
        // ------------------------------------------------------------------ //

        private void Awake()
        {
            _sfxSource = GetComponent<AudioSource>();
            _sfxSource.playOnAwake      = false;
            // Fully 3D with linear rolloff: full volume within audioMinDistance (3 units by
            // default), fading to silence at audioMaxDistance (25).
            _sfxSource.spatialBlend     = 1f;   // fully 3D
            _sfxSource.rolloffMode      = AudioRolloffMode.Linear;
            _sfxSource.minDistance      = audioMinDistance;
            _sfxSource.maxDistance      = audioMaxDistance;

            // Dedicated footstep source — always stop-before-play prevents clip overlap.
            _footstepSource             = gameObject.AddComponent<AudioSource>();
            // This source is added at runtime and configured to match, so stopping or replacing a
            // footstep never cuts the one-shot effects on the main source.
            _footstepSource.playOnAwake = false;
            _footstepSource.spatialBlend = 1f;
            _footstepSource.rolloffMode = AudioRolloffMode.Linear;
            _footstepSource.minDistance = audioMinDistance;
            _footstepSource.maxDistance = audioMaxDistance;

            // Each lookup may return null; Start and OnDestroy check each one before touching its
            // events.
            _motor          = GetComponent<ICharacterMotor>();
            _charMotor      = GetComponent<CharacterMotor>();
            _damageable     = GetComponent<IDamageable>();
            _characterHealth = GetComponent<ICharacterHealth>();
            _level          = GetComponent<ICharacterLevel>();
            _classProvider  = GetComponent<IWeaponClassProvider>();
            _stateMachine   = GetComponent<CharacterStateMachine>();
            _spawnable      = GetComponent<ISpawnable>();
            // Passing true finds the customizer even on an inactive child.
            _customizer     = GetComponentInChildren<CharacterCustomizer>(true);
        }

        private void Start()
        {
            // Each subscription is guarded, so the component works on objects that lack any of
            // these sources.
            if (_motor != null)
            {
                _motor.OnJumped += HandleJumped;
                _motor.OnLanded += HandleLanded;
            }
            if (_damageable != null)
            {
                _damageable.OnDied += HandleDied;
            }
            if (_characterHealth != null)
            {
                _characterHealth.OnDamaged += HandleDamaged;
            }
            if (_level != null)
            {
                _level.OnLevelUp += HandleLevelUp;
            }
            if (_classProvider != null)
            {
                _classProvider.OnClassChanged += HandleClassChanged;
            }
            if (_stateMachine != null)
            {
                _stateMachine.OnSkillUsed += HandleSkillUsed;
                _stateMachine.OnAttackHitSound += HandleAttackHitSound;
            }
            if (_spawnable != null)
            {
                _spawnable.OnRespawned += HandleRespawned;
            }
            if (_customizer != null)
            {
                _customizer.OnArmorChanged += HandleArmorChanged;
            }

            // Delay initialization by one frame so stats components can set their spawn-values first.
            StartCoroutine(InitializeAfterFrame());
        }

        private void OnDestroy()
        {
            // Removes exactly the handlers added in Start, so sources that outlive this component
            // stop calling into it.
            if (_motor != null)
            {
                _motor.OnJumped -= HandleJumped;
                _motor.OnLanded -= HandleLanded;
            }
            if (_damageable != null)
            {
                _damageable.OnDied -= HandleDied;
            }
            if (_characterHealth != null)
            {
                _characterHealth.OnDamaged -= HandleDamaged;
            }
            if (_level != null)
            {
                _level.OnLevelUp -= HandleLevelUp;
            }
            if (_classProvider != null)
            {
                _classProvider.OnClassChanged -= HandleClassChanged;
            }
            if (_stateMachine != null)
            {
                _stateMachine.OnSkillUsed -= HandleSkillUsed;
                _stateMachine.OnAttackHitSound -= HandleAttackHitSound;
            }
            if (_spawnable != null)
            {
                _spawnable.OnRespawned -= HandleRespawned;
            }
            if (_customizer != null)
            {
                _customizer.OnArmorChanged -= HandleArmorChanged;
            }
        }

        private IEnumerator InitializeAfterFrame()
        {
            // Waits one frame so other components have set their initial values before sounds are
            // allowed.
            yield return null;
            // Falls back to 0 when there is no IDamageable.
            _prevHealth = _damageable != null ? _damageable.CurrentHealth : 0f;
            _initialized = true;
        }

        // ------------------------------------------------------------------ //
        //  Event handlers
        // ------------------------------------------------------------------ //

        private void HandleJumped()
        {
            if (!_initialized) return;
            PlaySFX(soundData.jumpSound, soundData.jumpVolume);
        }

        private void HandleLanded()
        {
            if (!_initialized) return;
            PlaySFX(soundData.landSound, soundData.landVolume);
        }

        private void HandleDamaged(float amount)
        {
            if (!_initialized) return;
            // The damage amount is not used; a random clip is picked, and an empty pool yields
            // null, which PlaySFX skips.
            PlaySFX(PickRandom(soundData.hitReceivedSounds), soundData.hitReceivedVolume);
        }

        private void HandleDied()
        {
            // Cuts any footstep still sounding. This handler has no initialization check, so a
            // death in the first frame still plays its sound.
            if (_footstepSource.isPlaying) _footstepSource.Stop();
            PlaySFX(soundData.deathSound, soundData.deathVolume);
        }

        private void HandleLevelUp(int newLevel)
        {
            if (!_initialized) return;
            // Use a short-delay coroutine to prevent level-up + armor change from stacking
            if (_levelUpSoundRoutine != null) StopCoroutine(_levelUpSoundRoutine);
            // Restarting the coroutine collapses several level-ups raised in the same frame into
            // one sound after a one-frame delay.
            _levelUpSoundRoutine = StartCoroutine(PlayLevelUpDebounced());
        }

        private IEnumerator PlayLevelUpDebounced()
        {
            yield return null; // one-frame delay
            PlaySFX(soundData.levelUpSound, soundData.levelUpVolume);
            // Cleared after playing so the next level-up starts fresh instead of stopping a
            // finished routine.
            _levelUpSoundRoutine = null;
        }

        private void HandleClassChanged(IWeaponClass weaponClass)
        {
            if (!_initialized) return;
            // Suppress if this class change happens alongside an armor change (both would equip together)
            if (Time.time - _lastEquipSoundTime < 0.2f) return;
            // The timestamp is shared with armor changes. For example, a class change at t=5.00
            // plays, an armor change at 5.15 is dropped because 0.15 < 0.2, and one at 5.25 would
            // play.
            _lastEquipSoundTime = Time.time;
            PlaySFX(soundData.weaponEquipSound, soundData.weaponEquipVolume);
        }

        private void HandleArmorChanged()
        {
            if (!_initialized) return;
            // Suppress if a concurrent weapon class change fired this frame
            if (Time.time - _lastEquipSoundTime < 0.2f) return;
            _lastEquipSoundTime = Time.time;
            PlaySFX(soundData.armorEquipSound, soundData.armorEquipVolume);
        }

        private void HandleSkillUsed(int index, float cooldown)
        {
            // The sound comes from the weapon class current when the event fires, not from
            // soundData; the cooldown argument is not used, and there is no initialization gate.
            IWeaponClass weaponClass = _classProvider?.Current;
            if (weaponClass?.AttackSounds == null || weaponClass.AttackSounds.Length == 0) return;
            // Out-of-range indexes clamp to the ends: index 5 with three sounds plays sound 2, and
            // -1 plays sound 0.
            int   clampedIdx = Mathf.Clamp(index, 0, weaponClass.AttackSounds.Length - 1);
            PlaySFX(weaponClass.AttackSounds[clampedIdx], weaponClass.AttackVolume);
        }

        private void HandleAttackHitSound(int index)
        {
            IWeaponClass weaponClass = _classProvider?.Current;
            // Same lookup and clamping as skill sounds, but using the weapon's hit clips and hit
            // volume.
            if (weaponClass?.AttackHitSounds == null || weaponClass.AttackHitSounds.Length == 0) return;
            int   clampedIdx = Mathf.Clamp(index, 0, weaponClass.AttackHitSounds.Length - 1);
            PlaySFX(weaponClass.AttackHitSounds[clampedIdx], weaponClass.AttackHitVolume);
        }

        private void HandleRespawned()
        {
            // Plays without the initialization check, so a respawn in the first frame is still
            // heard.
            PlaySFX(soundData.reviveSound, soundData.reviveVolume);
        }

        // ------------------------------------------------------------------ //
        //  Footstep — called from animation event
        // ------------------------------------------------------------------ //

        /// <summary>
        /// Public entry point for the Animator footstep event (e.g. Locomotion.anim).
        /// Includes per-frame debounce to suppress double-fires from multi-layer animator states.
        /// </summary>
        public void FootonGround()
        {
            // Called by the animator rather than by an event subscription, so it ignores the
            // initialization flag and only needs a non-empty footstep pool.
            if (soundData == null || soundData.footstepSounds == null || soundData.footstepSounds.Length == 0) return;

            float debounce = soundData.footstepDebounceTime;
            // With the default 0.1 s, two footstep events 0.05 s apart play only the first.
            if (Time.time - _lastFootstepTime < debounce) return;
            _lastFootstepTime = Time.time;
            AudioClip clip     = PickRandom(soundData.footstepSounds);
            // Each step gets a fresh pitch from footstepPitchRange, for example between 0.92 and
            // 1.08.
            _footstepSource.pitch = Random.Range(soundData.footstepPitchRange.x, soundData.footstepPitchRange.y);
            _footstepSource.clip  = clip;
            _footstepSource.volume = soundData.footstepVolume;
            // Play on the dedicated source replaces any step still sounding, so footsteps never
            // overlap.
            _footstepSource.Play();
        }

        private bool IsActuallyMoving()
        {
            // With a CharacterMotor, the character counts as moving while it navigates toward an
            // unreached destination, or, when not navigating, at speeds above 0.1; otherwise
            // IsMoving from ICharacterMotor decides.
            if (_charMotor != null)
                return (_charMotor.IsNavigating && !_charMotor.ReachedDestination)
                    || (!_charMotor.IsNavigating && _motor.CurrentSpeed > 0.1f);
            return _motor.IsMoving;
        }

        // ------------------------------------------------------------------ //
        //  Helpers
        // ------------------------------------------------------------------ //

        private void PlaySFX(AudioClip clip, float volume)
        {
            if (clip == null || soundData == null) return;
            // Each effect gets its own random pitch from sfxPitchRange before it is played as a
            // one-shot.
            _sfxSource.pitch = Random.Range(soundData.sfxPitchRange.x, soundData.sfxPitchRange.y);
            _sfxSource.PlayOneShot(clip, volume);
        }

        private static AudioClip PickRandom(AudioClip[] clips)
        {
            if (clips == null || clips.Length == 0) return null;
            // The integer Random.Range excludes its upper bound, so every index from 0 to Length-1
            // is possible.
            return clips[Random.Range(0, clips.Length)];
        }
    }
}
