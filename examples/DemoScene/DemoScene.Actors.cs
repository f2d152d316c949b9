/*
 * Adds the computer-driven actors to the scene. Five monsters share one clip set and one sound
 * asset. Two hunters are built on the shared character rig plus HunterBrain. A level-test object
 * carries only level, class and weapon-equip parts. Monsters and hunters are appended to the
 * scene's Monsters and Hunters lists, which DemoHost.Show walks.
 */
using System.Collections.Generic;
using UnityEngine;
using static CuteRPGPack.Demo.SceneKit;

namespace CuteRPGPack.Demo
{
    /// <summary>Monsters, hunters and the level-test character.</summary>
    public partial class DemoScene
    {
        public HunterNameplateManager Nameplates;

        private void BuildMonsters()
        {
            MonsterSoundData sounds = Asset<MonsterSoundData>("MonsterSounds",
                ("hitSounds", Sounds("monster_hit_1", "monster_hit_2")), ("attackSound", Sound("monster_attack")),
                ("aggroSound", Sound("monster_aggro")), ("deathSound", Sound("monster_death")), ("respawnSound", Sound("monster_respawn")));
            // One clip array is shared by every monster. Each attack fires OnAttackHit partway
            // through, e.g. at 0.6 s of Attack3's 1.2 s.
            AnimationClip[] clips =
            {
                Clip("Locomotion", 1f, true), Clip("GetHit", 0.3f), Clip("Death", 1.2f),
                Clip("Attack1", 1f, false, ("OnAttackHit", 0.4f)), Clip("Attack2", 1f, false, ("OnAttackHit", 0.4f)),
                Clip("Attack3", 1.2f, false, ("OnAttackHit", 0.6f))
            };
            // Level sets the stats in Monster, e.g. Slime at level 1 gets 80 health and 5 to 10
            // damage.
            Monster("Slime", 1, MonsterTier.Normal, new Vector3(10f, 0f, 8f), clips, sounds);
            Monster("Wolf", 3, MonsterTier.Normal, new Vector3(-10f, 0f, 12f), clips, sounds);
            Monster("Goblin", 5, MonsterTier.Elite, new Vector3(16f, 0f, -8f), clips, sounds);
            Monster("Orc", 8, MonsterTier.Elite, new Vector3(-16f, 0f, -12f), clips, sounds);
            Monster("Dragon", 12, MonsterTier.Boss, new Vector3(30f, 0f, 30f), clips, sounds);
        }

        private MonsterController Monster(string name, int level, MonsterTier tier, Vector3 position, AnimationClip[] clips, MonsterSoundData sounds)
        {
            GameObject go = Obj(name, null, position);
            go.layer = MonsterLayer;
            Add<CapsuleCollider>(go, ("center", new Vector3(0f, 0.75f, 0f)), ("radius", 0.6f), ("height", 1.5f));
            AddAnimator(go, 1, clips);
            // Stats grow linearly with level. Dragon at 12 gets 60 + 240 = 300 health, 16 minimum
            // damage and 32 maximum damage.
            MonsterData data = Asset<MonsterData>(name + "Data", ("displayName", name), ("monsterLevel", level), ("monsterTier", tier),
                ("maxHealth", 60f + 20f * level), ("minDamage", 4f + level), ("maxDamage", 8f + 2f * level), ("bodyRadius", 0.6f));
            var monster = Add<MonsterController>(go, ("data", data), ("statScaler", Scaler));
            // The HitPoint child must exist before the Find on the next line. It sits 1 unit up,
            // inside the capsule that spans y 0 to 1.5.
            Obj("HitPoint", go.transform, new Vector3(0f, 1f, 0f));
            // Wires whatever MonsterHealthSystem is on the object at this point. That component is
            // not added in this method.
            Set(go.GetComponent<MonsterHealthSystem>(), "hitPoint", go.transform.Find("HitPoint"));
            go.AddComponent<HitFlashEffect>();
            Add<MonsterAudioHandler>(go, ("soundData", sounds));
            go.AddComponent<MonsterDistanceFader>();
            Visual(name + "Body", go.transform);
            Monsters.Add(monster);
            return monster;
        }

        private void BuildHunters()
        {
            // The nameplate manager is created before either hunter.
            Nameplates = Obj("HunterNameplates").AddComponent<HunterNameplateManager>();
            Hunter("Hunter1", new Vector3(-22f, 0f, 22f), Warrior, CharacterGender.Male);
            Hunter("Hunter2", new Vector3(-28f, 0f, 22f), Archer, CharacterGender.Female);
        }

        private void Hunter(string name, Vector3 position, WeaponClassData startingClass, CharacterGender gender)
        {
            GameObject go = BuildCharacter(name, position, false);
            var data = ScriptableObject.CreateInstance<HunterData>();
            data.name = name + "Data";
            // A single string holding four comma-separated names, alongside three nameplate
            // colours.
            data.hunterName = "Aria, Bram, Cora, Dorn";
            data.nameColors = new[] { new Color(1f, 0.6f, 0.2f), new Color(0.3f, 0.8f, 1f), new Color(0.6f, 1f, 0.4f) };
            data.startingClass = startingClass;
            data.gender = gender;
            data.startingLevel = 3;
            // HunterBrain is added after BuildCharacter, which gave this non-player rig
            // HunterAIInput instead of PlayerInputHandler.
            Hunters.Add(Add<HunterBrain>(go, ("data", data), ("townCenter", TownCenter), ("statScaler", Scaler)));
        }

        private void BuildLevelTester()
        {
            LevelTester = Obj("LevelTester", null, new Vector3(5f, 0f, -5f));
            LevelTester.AddComponent<CharacterLevelSystem>();
            LevelTester.AddComponent<WeaponClassProvider>();
            var classes = new List<WeaponClassEntry>();
            foreach (WeaponClassData c in Classes)
            {
                var entry = new WeaponClassEntry { WeaponClass = c, Weapons = new List<GameObject>(), SecondaryWeapons = new List<GameObject>() };
                // Adds four placeholder weapons per class as direct children, e.g.
                // TestWarriorWeapon_1 to TestWarriorWeapon_4, with no secondaries. Show lists
                // these names.
                for (int i = 1; i <= 4; i++) entry.Weapons.Add(Obj("Test" + c.ClassName + "Weapon_" + i, LevelTester.transform));
                classes.Add(entry);
            }
            Add<WeaponEquipHandler>(LevelTester, ("classes", classes));
            Add<LevelTestInput>(LevelTester, ("weaponClasses", Classes));
        }
    }
}
