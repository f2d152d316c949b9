/*
 * Asset of clips, volumes and pitch ranges that MonsterAudioHandler reads for one monster type.
 * Hit sounds form a pool chosen from at random, while the other events each play a single clip.
 */
using UnityEngine;

namespace CuteRPGPack
{
    [CreateAssetMenu(fileName = "MonsterSoundData", menuName = "CuteRPGPack/Audio/Monster Sound Data")]
    public class MonsterSoundData : ScriptableObject
    {
        [Header("Hit Received")]
        [Tooltip("Random clip on damage received.")]
        public AudioClip[] hitSounds;
        [Range(0f, 1f)] public float hitVolume = 0.8f;

        [Header("Attack")]
        [Tooltip("Plays when attack lands on target.")]
        public AudioClip attackSound;
        [Range(0f, 1f)] public float attackVolume = 0.9f;

        [Header("Aggro")]
        [Tooltip("Plays when monster enters Chase state.")]
        public AudioClip aggroSound;
        [Range(0f, 1f)] public float aggroVolume = 0.8f;

        [Header("Death & Respawn")]
        public AudioClip deathSound;
        [Range(0f, 1f)] public float deathVolume = 1.0f;
        public AudioClip respawnSound;
        [Range(0f, 1f)] public float respawnVolume = 0.8f;

        /// <summary>
        /// x is the minimum and y the maximum passed to Random.Range; hits get a wider default
        /// spread than other effects.
        /// </summary>
        [Header("Pitch Variation")]
        [Tooltip("Hit sound pitch randomization range.")]
        public Vector2 hitPitchRange = new Vector2(0.9f, 1.1f);
        [Tooltip("General SFX pitch range (attack, death, etc.).")]
        public Vector2 sfxPitchRange = new Vector2(0.95f, 1.05f);
    }
}
