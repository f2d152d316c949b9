/*
 * Holds the village-wide tuning values that every VillagerBrain reads through the static Instance,
 * plus shared helpers: random walk targets on the NavMesh inside a rectangle, picking a free shop,
 * and running a group dance. The first instance to wake becomes Instance, and later copies destroy
 * their GameObject. The villager list is taken once in Awake and used only for dance invitations.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace CuteRPGPack
{
    public class VillageManager : MonoBehaviour
    {
        public static VillageManager Instance { get; private set; }

        [Header("Bounds")]
        public Vector3 boundsCenter = Vector3.zero;
        public Vector2 boundsHalfSize = new Vector2(10f, 10f);

        [Header("Movement")]
        public float walkSpeed = 1.5f;   // conservative — villagers walk at a relaxed pace
        public float runSpeed = 4f;   // unhurried jog speed
        [Range(0f, 1f)] public float runChance = 0.2f;
        public float rotationSpeed = 300f;
        public float arrivalDistance = 0.4f;

        [Header("Idle")]
        public float minIdleTime = 3f;
        public float maxIdleTime = 8f;

        [Header("Shared Animator")]
        [Tooltip("Assigned to villagers with no controller set.")]
        public RuntimeAnimatorController villagerController;

        [Header("Greet")]
        public float greetDistance = 2.5f;
        [Range(0f, 1f)] public float greetChance = 0.6f;
        public float greetCooldown = 30f;
        [Range(0f, 1f)] public float ignoreChance = 0.15f;
        public float waveResponseDelay = 0.4f;
        public float waveDuration = 2f;

        [Header("Talk")]
        [Range(0f, 1f)] public float talkChance = 0.5f;
        public int minTalkRounds = 1;
        public int maxTalkRounds = 3;
        public float talkDuration = 2f;
        public float reactionDuration = 1f;
        [Range(0f, 1f)] public float postDisappointChance = 0.2f;
        public float disappointDuration = 2.5f;

        [Header("Dance")]
        [Range(0f, 1f)] public float danceChance = 0.5f;
        public float danceDuration = 8f;
        public float danceInviteRadius = 6f;
        [Range(0f, 1f)] public float joinDanceChance = 0.5f;

        [Header("Shop")]
        public List<ShopEntry> shops = new List<ShopEntry>();
        public float minShopInterval = 20f;
        public float maxShopInterval = 60f;

        /// <summary>
        /// Active villagers present at Awake; ones activated or spawned later are never invited to
        /// dance.
        /// </summary>
        private VillagerBrain[] _allVillagers;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else 
            { 
                Destroy(gameObject);
                return; 
            }

            _allVillagers = FindObjectsByType<VillagerBrain>(FindObjectsInactive.Exclude);
        }

        public bool GetRandomNavPoint(out Vector3 result)
        {
            // Up to 10 random points are tried; boundsHalfSize.y spans z, so center (0,0,0) with
            // half size (10,10) samples x and z in -10..10, each snapped to the nearest NavMesh
            // spot within 3 units.
            for (int i = 0; i < 10; i++)
            {
                float x = Random.Range(boundsCenter.x - boundsHalfSize.x,
                                       boundsCenter.x + boundsHalfSize.x);
                float z = Random.Range(boundsCenter.z - boundsHalfSize.y,
                                       boundsCenter.z + boundsHalfSize.y);

                if (NavMesh.SamplePosition(new Vector3(x, boundsCenter.y, z), out NavMeshHit hit, 3f, NavMesh.AllAreas))
                {
                    result = hit.position;
                    return true;
                }
            }
            // After 10 misses it reports failure with the center, and VillagerBrain then goes idle
            // instead of walking.
            result = boundsCenter;
            return false;
        }
        /// <summary>
        /// roll for run chance
        /// </summary>
        public bool ShouldRun() => Random.value < runChance;
        public bool GetAvailableShop(out ShopEntry result)
        {
            // A shop counts only with a keeper that isn't busy and a customer spot; one of those
            // is picked uniformly.
            List<ShopEntry> available = shops.FindAll(s => 
                s.shopKeeper != null && 
                !s.shopKeeper.IsBusy && 
                s.customerSpot != null);

            if (available.Count == 0)
            { 
                result = null; 
                return false; 
            }

            result = available[Random.Range(0, available.Count)];
            return true;
        }

        /// <summary>
        /// Callers yield on this coroutine, so their own sequence resumes only after the dance
        /// ends.
        /// </summary>
        public IEnumerator StartGroupDance(VillagerBrain a, VillagerBrain b)
        {
            List<VillagerBrain> dancers = new List<VillagerBrain> { a, b };

            foreach (VillagerBrain villager in _allVillagers)
            {
                if (villager == a || villager == b)
                    continue;
                if (villager.IsBusy || villager.IsShopKeeper)
                    continue;
                // Distance is measured from a only, so the invite radius is centered on the
                // initiator.
                if (Vector3.Distance(a.transform.position, villager.transform.position) > danceInviteRadius)
                    continue;
                // With joinDanceChance 0.5, a Random.value of 0.5 or above skips the villager, so
                // about half of the eligible ones join.
                if (Random.value >= joinDanceChance)
                    continue;

                dancers.Add(villager);
            }

            foreach (var d in dancers) d.StartDancing();

            yield return new WaitForSeconds(danceDuration);

            // Every dancer is released after danceDuration; StopDancing leaves them idle rather
            // than walking.
            foreach (var d in dancers) d.StopDancing();
        }
        private void OnDrawGizmos()
        {
            // The box is drawn 2 units tall for visibility; the sampling itself only uses
            // boundsCenter.y as its height.
            Vector3 size = new Vector3(boundsHalfSize.x * 2f, 2f, boundsHalfSize.y * 2f);
            Gizmos.color = new Color(0f, 1f, 0.4f, 0.08f);
            Gizmos.DrawCube(boundsCenter, size);
            Gizmos.color = new Color(0f, 1f, 0.4f, 0.9f);
            Gizmos.DrawWireCube(boundsCenter, size);
        }
    }
}
