/*
 * Respawn contract: a delay, events for start, per-second countdown and completion, and Respawn at
 * a position.
 */
using System;
using UnityEngine;

namespace CuteRPGPack
{
    public interface ISpawnable
    {
        float RespawnDelay { get; }

        event Action OnRespawnStarted;
        event Action<float> OnRespawnTick;   // remaining seconds, fires each second
        event Action OnRespawned;

        void Respawn(Vector3 position);
    }
}
