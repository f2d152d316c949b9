using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using static CuteRPGPack.Demo.SceneKit;

namespace CuteRPGPack.Demo
{
    public partial class DemoScene
    {
        public VillageManager Village;

        /// <summary>
        /// The village, away from the player's start: a VillageManager with bounds and one shop, a shopkeeper behind
        /// the counter and four villagers, two pairs standing close enough to greet each other soon after the start.
        /// </summary>
        private void BuildVillage()
        {
            Vector3 centre = TownCenter.transform.position;

            // Shared controller (VillagerBrain gives it to animators without one): locomotion by Speed on the
            // base layer, the expression triggers on layer 1.
            string[] expressions = { "Wave", "Disappointed", "Talk", "Yes", "No", "Laugh" };
            var controller = new RuntimeAnimatorController
            {
                name = "VillagerController",
                layerCount = 2,
                animationClips = new[] { Clip("Idle", 2f, true), Clip("Walk", 1f, true), Clip("Run", 0.7f, true), Clip("HappyDance", 2f, true) }
                    .Concat(expressions.Select(e => Clip(e, 1.5f))).ToArray()
            };

            Village = Add<VillageManager>(Obj("VillageManager", null, centre),
                ("boundsCenter", centre), ("boundsHalfSize", new Vector2(6f, 6f)),
                ("walkSpeed", 1.5f), ("runSpeed", 4f),
                ("minIdleTime", 1f), ("maxIdleTime", 4f), ("minShopInterval", 10f), ("maxShopInterval", 30f),
                ("villagerController", controller));

            VillagerBrain Villager(string name, Vector3 offset, bool shopKeeper)
            {
                GameObject go = Obj(name, null, centre + offset);
                Add<CapsuleCollider>(go, ("center", new Vector3(0f, 0.9f, 0f)), ("radius", 0.3f), ("height", 1.8f));
                Add<NavMeshAgent>(go);
                Visual("Body", go.transform);
                VillagerBrain brain = Add<VillagerBrain>(go, ("animator", Add<Animator>(go)), ("isShopKeeper", shopKeeper));
                Villagers.Add(brain);
                return brain;
            }

            VillagerBrain keeper = Villager("Shopkeeper", new Vector3(0f, 0f, 5f), true);
            keeper.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            Transform spot = Obj("CustomerSpot", null, centre + new Vector3(0f, 0f, 3.5f)).transform;
            Village.shops.Add(new ShopEntry { shopKeeper = keeper, customerSpot = spot });

            Vector3[] starts = { new Vector3(-2f, 0f, -2f), new Vector3(-0.5f, 0f, -2f), new Vector3(3f, 0f, 1f), new Vector3(3f, 0f, 3f) };
            for (int i = 0; i < starts.Length; i++)
            {
                Villager("Villager" + (i + 1), starts[i], false);
            }
        }
    }
}
