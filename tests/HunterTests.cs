/*
 * Tests for the AI hunters, driven through a DemoHost. They check that hunters wear nameplates
 * with names and colours unique while the pool lasts, and that they idle in town before hunting
 * monsters within their level range. They also cover attacking, levelling up, kiting when hurt,
 * and dying and reviving in town. Private state is read by name through SceneKit: the brain's
 * _state is compared through its ToString text, and the data asset is edited before waiting.
 * WaitFor steps frames until a condition holds or a simulated time runs out.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using CuteRPGPack.Demo;
using TMPro;
using UnityEngine;
using Xunit;

namespace CuteRPGPack.Tests
{
    public class HunterTests
    {
        [Fact]
        public void HuntersIdleInTownThenHuntInRangeAttackThroughTheInputPathAndLevelUp()
        {
            var host = new DemoHost();
            host.Frame();
            host.Frame(); // the starting level is applied two frames after Start
            HunterBrain[] hunters = host.Scene.Hunters.ToArray();
            TMP_Text[] plates = hunters.Select(Plate).ToArray();
            // Plate text is the name, two spaces, then the level inside an 80% size tag. "Aria
            // <size=80%>Lv.3</size>" gives "Aria" in group 1, and any other level fails the match
            // and gives an empty name.
            string[] names = plates.Select(p => Regex.Match(p.text, @"^(\w+)  <size=80%>Lv\.3</size>$").Groups[1].Value).ToArray();
            Assert.All(names, n => Assert.Contains(n, new[] { "Aria", "Bram", "Cora", "Dorn" }));
            Assert.NotEqual(names[0], names[1]);
            Assert.NotEqual(plates[0].color, plates[1].color);
            Assert.Contains(plates[0].color, Data(hunters[0]).nameColors);
            Assert.Equal(hunters[0].transform.position + Vector3.up * 2.4f, plates[0].transform.position);
            foreach (HunterBrain h in hunters)
            {
                // Equipment scaled to level 4, upgraded every level: the next level-up shows the last weapon.
                Data(h).maxLevel = 4;
                Data(h).weaponUpgradeInterval = 1;
                Data(h).levelRangeAbove = 0; // prey a level-3 hunter beats: the Slime and the Wolf, not the Goblin or the Orc
            }
            // Starting positions, compared after 3 s to show that the hunters stayed put while
            // idling in town.
            Vector3[] starts = hunters.Select(h => h.transform.position).ToArray();

            host.Wait(3f);
            Assert.All(hunters, h => Assert.Equal("TownIdle", State(h)));
            Assert.Equal(starts, hunters.Select(h => h.transform.position));

            HunterBrain hunter = null;
            // The assignment inside the lambda keeps the first hunter found hunting within 8 s.
            Assert.True(WaitFor(host, 8f, () => (hunter = hunters.FirstOrDefault(h => State(h) == "Hunting")) != null));
            MonsterController target = SceneKit.Get<MonsterController>(hunter, "_currentTarget");
            // With levelRangeAbove at 0, the target cannot be above the hunter's level 3.
            Assert.InRange(target.Data.MonsterLevel, 1, 3);
            // The brain targets through the same PlayerTargetingSystem the player uses, which must
            // hold the target's health component.
            Assert.Same(target.Health, hunter.GetComponent<PlayerTargetingSystem>().CurrentTarget);
            float full = target.Health.CurrentHealth;
            bool attacked = false;
            // attacked is ORed in on every frame, since the attacking state may have passed by the
            // time health first drops.
            Assert.True(WaitFor(host, 8f, () =>
            {
                attacked |= MovementTests.StateOf(hunter.gameObject) == "AttackingState";
                return target.Health.CurrentHealth < full;
            }));
            Assert.True(attacked);

            HunterBrain leveled = null;
            // Waits for any hunter to reach level 4, the new maxLevel. With an upgrade interval of
            // 1, that hunter's weapon index must then be 3.
            Assert.True(WaitFor(host, 15f, () => (leveled = hunters.FirstOrDefault(h => h.GetComponent<CharacterLevelSystem>().Level == 4)) != null));
            Assert.EndsWith("  <size=80%>Lv.4</size>", Plate(leveled).text);
            Assert.Equal(3, leveled.GetComponent<CharacterCustomizer>().WeaponIndex);
        }

        [Fact]
        public void NamesAndColoursStayUniqueUntilThePoolRunsOutAndAreReleasedOnDestroy()
        {
            var host = new DemoHost();
            GameObject source = host.Scene.Hunters[0].gameObject;
            var hunters = host.Scene.Hunters.ToList();
            // Clones of the first hunter are added so that there are more hunters than the four
            // pool names; the fifth name, names[4], must exist.
            for (int i = 0; i < 3; i++) hunters.Add(UnityEngine.Object.Instantiate(source).GetComponent<HunterBrain>());
            host.Frame();

            string[] names = hunters.Select(h => SceneKit.Get<string>(h, "_resolvedName")).ToArray();
            Color[] colours = hunters.Select(h => Plate(h).color).ToArray();
            string[] pool = { "Aria", "Bram", "Cora", "Dorn" };
            Color[] palette = Data(hunters[0]).nameColors;
            // The first four hunters take the four pool names in some order, and the fifth repeats
            // one of them.
            Assert.Equal(pool, names.Take(4).OrderBy(n => n));
            Assert.Contains(names[4], pool);
            // Sorting both sides by red lets the first three plates use each palette colour once
            // in any order. The comparison requires a palette of three colours, and later plates
            // may repeat them.
            Assert.Equal(palette.OrderBy(c => c.r), colours.Take(3).OrderBy(c => c.r));
            Assert.All(colours.Skip(3), c => Assert.Contains(c, palette));

            // Picks a hunter not named like the fifth, destroys it, and expects the next new
            // hunter to take the freed name.
            HunterBrain leaving = hunters.First(h => SceneKit.Get<string>(h, "_resolvedName") != names[4]);
            string freed = SceneKit.Get<string>(leaving, "_resolvedName");
            UnityEngine.Object.Destroy(leaving.gameObject);
            // The frame between Destroy and Instantiate lets the destruction run before the
            // newcomer resolves a name.
            host.Frame();
            HunterBrain newcomer = UnityEngine.Object.Instantiate(source).GetComponent<HunterBrain>();
            host.Frame();
            Assert.Equal(freed, SceneKit.Get<string>(newcomer, "_resolvedName"));
        }

        [Fact]
        public void TargetsAreOnlyMonstersWithinTheLevelRangeBoundsIncluded()
        {
            var host = new DemoHost();
            HunterBrain[] hunters = host.Scene.Hunters.ToArray();
            // Set before any frame runs, so every hunter starts at level 6.
            foreach (HunterBrain h in hunters) Data(h).startingLevel = 6;
            // Monsters are Lv 1, 3, 5, 8 and 12: Lv6 -1/+1 allows only the Goblin (5), Lv6 -0/+2 only the Orc (8).
            Data(hunters[0]).levelRangeBelow = 1;
            Data(hunters[0]).levelRangeAbove = 1;
            Data(hunters[1]).levelRangeBelow = 0;
            Data(hunters[1]).levelRangeAbove = 2;

            // Waits until every hunter is hunting, then checks that each target is the one monster
            // its range allows.
            Assert.True(WaitFor(host, 10f, () => hunters.All(h => State(h) == "Hunting")));
            Assert.All(hunters, h => Assert.Equal(6, h.GetComponent<CharacterLevelSystem>().Level));
            Assert.Equal("Goblin", SceneKit.Get<MonsterController>(hunters[0], "_currentTarget").name);
            Assert.Equal("Orc", SceneKit.Get<MonsterController>(hunters[1], "_currentTarget").name);
        }

        [Fact]
        public void HurtHunterKitesBelowTheThresholdDiesRevivesInTownAndLeavesOnlyWhenHealed()
        {
            var host = new DemoHost();
            HunterBrain hunter = null;
            Assert.True(WaitFor(host, 10f, () => (hunter = host.Scene.Hunters.FirstOrDefault(h => State(h) == "Hunting")) != null));
            var health = hunter.GetComponent<CharacterHealthSystem>();
            MonsterController target = SceneKit.Get<MonsterController>(hunter, "_currentTarget");
            float max = health.MaxHealth;

            // 69% damage leaves 31% health, and the hunter keeps hunting. Another 2% drops it to
            // 29%, below the 30% threshold, so it starts kiting.
            health.TakeDamage(max * 0.69f);
            host.Frame();
            Assert.Equal("Hunting", State(hunter));
            health.TakeDamage(max * 0.02f);
            host.Frame();
            Assert.Equal("Kiting", State(hunter));
            // Kiting drops the target, and in 1 s the hunter must open the distance by more than 3
            // units.
            Assert.Null(SceneKit.Get<MonsterController>(hunter, "_currentTarget"));
            float distance = Vector3.Distance(hunter.transform.position, target.transform.position);
            host.Wait(1f);
            Assert.True(Vector3.Distance(hunter.transform.position, target.transform.position) > distance + 3f);

            Data(hunter).townIdleTime = 1f; // read on each return to town
            // Full-health damage kills it: it then has no movement state and shows expression 16.
            health.TakeDamage(max);
            host.Frame();
            Assert.Null(MovementTests.StateOf(hunter.gameObject));
            Assert.Equal(16, SceneKit.Get<int>(hunter.GetComponent<CharacterCustomizer>(), "_expressionIndex")); // KO
            // After 5.1 s it must be at the town centre with full health, idling in town.
            host.Wait(5.1f);
            Assert.Equal(host.Scene.TownCenter.transform.position, hunter.transform.position);
            Assert.Equal(max, health.CurrentHealth);
            Assert.Equal("TownIdle", State(hunter));
            Assert.Equal("IdleState", MovementTests.StateOf(hunter.gameObject));

            // In town it leaves only with health at 1 - 0.30 or more, even after the idle time.
            health.TakeDamage(max * 0.31f);
            // Health is now 69% of max, below the required 70%, so it stays even past the 1 s idle
            // time.
            host.Wait(1.5f);
            Assert.Equal("TownIdle", State(hunter));
            // Healing 2% brings it to 71%, at least 70%, and it leaves to hunt within one frame.
            health.Heal(max * 0.02f);
            host.Frame();
            Assert.Equal("Hunting", State(hunter));
        }

        private static HunterData Data(HunterBrain h) => SceneKit.Get<HunterData>(h, "data");

        private static TMP_Text Plate(HunterBrain h) => SceneKit.Get<TMP_Text>(h, "_nameplateText");

        /// <summary>
        /// The state is read as object and compared by its ToString text, so tests match state
        /// names as strings.
        /// </summary>
        private static string State(HunterBrain h) => SceneKit.Get<object>(h, "_state").ToString();

        /// <summary>Runs frames until the condition holds, for at most the given simulated time.</summary>
        internal static bool WaitFor(DemoHost host, float seconds, Func<bool> condition)
        {
            // The frame budget is seconds divided by DemoHost.FrameTime, rounded. The condition is
            // checked before each frame and once more after the last, and a true result returns at
            // once.
            for (int i = 0; i < Mathf.RoundToInt(seconds / DemoHost.FrameTime); i++)
            {
                if (condition()) return true;
                host.Frame();
            }
            return condition();
        }
    }
}
