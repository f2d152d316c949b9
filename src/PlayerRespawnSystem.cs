/*
 * Counts down and revives the player after death. The health component's OnDied starts
 * RespawnCountdown, which raises a tick each second, then calls Respawn to warp, revive health and
 * state machine, and announce OnRespawned.
 */
using System;
using System.Collections;
using UnityEngine;

namespace CuteRPGPack
{
    public class PlayerRespawnSystem : MonoBehaviour, ISpawnable
    {
        [Header("Respawn")]
        [SerializeField] private RespawnPoint respawnPoint;
        [SerializeField] private float respawnDelay = 5f;

        public float RespawnDelay => respawnDelay;

        public event Action OnRespawnStarted;
        public event Action<float> OnRespawnTick;
        public event Action OnRespawned;

        private ICharacterHealth _health;
        private CharacterStateMachine _stateMachine;
        private ICharacterMotor _motor;

        private void Awake()
        {
            _health = GetComponent<ICharacterHealth>();
            _stateMachine = GetComponent<CharacterStateMachine>();
            _motor = GetComponent<ICharacterMotor>();
        }

        private void Start()
        {
            if (_health != null)
                _health.OnDied += HandleDied;
        }

        private void OnDestroy()
        {
            if (_health != null)
                _health.OnDied -= HandleDied;
        }

        private void HandleDied()
        {
            StartCoroutine(RespawnCountdown());
        }

        private IEnumerator RespawnCountdown()
        {
            OnRespawnStarted?.Invoke();

            // Ticks once per whole second from respawnDelay: 5 gives ticks 5,4,3,2,1 over 5
            // seconds, 2.5 gives 2.5,1.5,0.5 over 3 seconds, and 0 respawns at once.
            for (float remaining = respawnDelay; remaining > 0f; remaining--)
            {
                OnRespawnTick?.Invoke(remaining);
                yield return new WaitForSeconds(1f);
            }

            Vector3 spawnPos = respawnPoint != null
                ? respawnPoint.Position
                : transform.position;

            Respawn(spawnPos);
        }

        public void Respawn(Vector3 position)
        {
            // Warping comes before reviving, so OnRespawned listeners already see the new
            // position; each step is skipped when its component is missing.
            _motor?.Warp(position);
            _health?.Revive();
            _stateMachine?.Revive();
            OnRespawned?.Invoke();
        }
    }
}
