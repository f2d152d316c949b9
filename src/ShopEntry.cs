/*
 * Pairs a villager shopkeeper with the transform where customers stand.
 */
using UnityEngine;

namespace CuteRPGPack
{
    [System.Serializable]
    public class ShopEntry
    {
        public VillagerBrain shopKeeper;
        public Transform customerSpot;
    }
}
