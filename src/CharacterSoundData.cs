/*
 * Asset holding the clips, volumes, footstep debounce time and pitch ranges that
 * CharacterAudioHandler reads for one character, created from the editor's Create menu. Array
 * fields are pools from which one clip is picked at random per event, while single clips play as
 * they are. Volumes are passed as one-shot volume scales, except footstepVolume, which is set on
 * the footstep source.
 */
using UnityEngine;

namespace CuteRPGPack
{
    /// <summary>
    /// Adds a Create menu entry so designers can make one asset per character type.
    /// </summary>
    [CreateAssetMenu(fileName = "CharacterSoundData", menuName = "CuteRPGPack/Audio/Character Sound Data")]
    public class CharacterSoundData : ScriptableObject
    {
        [Header("Movement — Footsteps")]
        [Tooltip("Random clip per step. Timed by Animator FootonGround event.")]
        public AudioClip[] footstepSounds;
        [Range(0f, 1f)] public float footstepVolume = 0.55f;
        /// <summary>
        /// Compared with the gap between Time.time values in FootonGround; 0 lets every event
        /// through.
        /// </summary>
        [Tooltip("Minimum seconds between FootonGround calls.")]
        public float footstepDebounceTime = 0.1f;

        [Header("Movement — Jump & Land")]
        public AudioClip jumpSound;
        [Range(0f, 1f)] public float jumpVolume = 0.7f;
        public AudioClip landSound;
        [Range(0f, 1f)] public float landVolume = 0.8f;

        [Header("Combat — Hit Received")]
        [Tooltip("Random clip on damage received.")]
        public AudioClip[] hitReceivedSounds;
        [Range(0f, 1f)] public float hitReceivedVolume = 0.9f;

        [Header("Progression")]
        public AudioClip levelUpSound;
        [Range(0f, 1f)] public float levelUpVolume = 1.0f;

        /// <summary>
        /// The handler gives both equip sounds one shared 0.2 s window, so when a weapon and armor
        /// change together only the first one is heard.
        /// </summary>
        [Header("Equip")]
        [Tooltip("Plays on weapon class change.")]
        public AudioClip weaponEquipSound;
        [Range(0f, 1f)] public float weaponEquipVolume = 0.75f;
        [Tooltip("Plays on armor type, level, or gender change.")]
        public AudioClip armorEquipSound;
        [Range(0f, 1f)] public float armorEquipVolume = 0.7f;

        [Header("Death & Revive")]
        public AudioClip deathSound;
        [Range(0f, 1f)] public float deathVolume = 1.0f;
        public AudioClip reviveSound;
        [Range(0f, 1f)] public float reviveVolume = 0.9f;

        /// <summary>
        /// Each Vector2 is passed as min x and max y to Random.Range; the footstep default gives a
        /// wider spread than other effects.
        /// </summary>
        [Header("Pitch Variation")]
        [Tooltip("Footstep pitch randomization range.")]
        public Vector2 footstepPitchRange = new Vector2(0.92f, 1.08f);
        [Tooltip("General SFX pitch range (attack, jump, hit, etc.).")]
        public Vector2 sfxPitchRange = new Vector2(0.97f, 1.03f);
    }
}
