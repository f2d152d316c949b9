using System.Collections.Generic;
using UnityEngine;
using static CuteRPGPack.Demo.SceneKit;

namespace CuteRPGPack.Demo
{
    /// <summary>
    /// The demo scene, built in code the way the Unity scene holds it: each component on the object its code
    /// expects, serialized fields set before Awake, blank placeholder art. The example and the tests both use it.
    /// </summary>
    public partial class DemoScene
    {
        public StatScaler Scaler;
        public WeaponClassData Warrior, Archer, Mage;
        public WeaponClassData[] Classes;
        public Camera MainCamera;
        public GameObject Ground, TownCenter;
        public RespawnPoint RespawnPoint;
        public GameObject Player;
        public CharacterCustomizer PlayerCustomizer;
        public readonly List<MonsterController> Monsters = new List<MonsterController>();
        public readonly List<HunterBrain> Hunters = new List<HunterBrain>();
        public readonly List<VillagerBrain> Villagers = new List<VillagerBrain>();
        public GameObject LevelTester;
        public Canvas Canvas;

        public static DemoScene Build()
        {
            var scene = new DemoScene();
            scene.BuildWorld();
            scene.BuildClasses();
            scene.BuildPlayer();
            scene.BuildUi();
            scene.BuildMenu();
            scene.BuildMonsters();
            scene.BuildHunters();
            scene.BuildVillage();
            scene.BuildLevelTester();
            return scene;
        }
    }
}
