/*
 * Runs the village demo for simulated time and checks villager behaviour, the level tester's keys,
 * fog and skybox against the day clock, the time-scale and screenshot keys, and what the link and
 * save buttons print. Villager tests poll with HunterTests.WaitFor and read each brain's private
 * state and face target through SceneKit. Output tests capture the console with TestKit.Capture
 * and compare the printed lines.
 */
using System;
using System.IO;
using System.Linq;
using CuteRPGPack.Demo;
using UnityEngine;
using Xunit;

namespace CuteRPGPack.Tests
{
    public class WorldTests
    {
        /// <summary>
        /// These are the animator bools that count as a reply to a greeting or a talk.
        /// </summary>
        private static readonly string[] Reactions = { "Yes", "No", "Laugh" };

        [Fact]
        public void VillagersWanderGreetTalkDanceAndVisitTheShopkeeper()
        {
            var host = new DemoHost();
            VillagerBrain keeper = host.Scene.Villagers.Single(v => v.IsShopKeeper);
            VillagerBrain[] folk = host.Scene.Villagers.Where(v => !v.IsShopKeeper).ToArray();
            Vector3 spot = host.Scene.Village.shops[0].customerSpot.position;
            Vector3[] starts = folk.Select(v => v.transform.position).ToArray();
            bool wandered = false, greeted = false, talked = false, danced = false, served = false;

            // The flags are OR-ed in over the polls, so each behaviour only has to be seen once
            // within the 60 s, not all at once.
            Assert.True(HunterTests.WaitFor(host, 60f, () =>
            {
                for (int i = 0; i < folk.Length; i++)
                {
                    VillagerBrain v = folk[i];
                    Animator a = v.GetComponent<Animator>();
                    VillagerBrain other = Face(v)?.GetComponent<VillagerBrain>();
                    // A weight of 1 on animator layer 1 is taken to mean the villager is
                    // expressing.
                    bool expressing = a.GetLayerWeight(1) == 1f;
                    wandered |= State(v) == "Wander" && a.GetFloat("Speed") > 0.2f && Vector3.Distance(starts[i], v.transform.position) > 1f;
                    // Greeting and talking count only when two non-keeper villagers face each
                    // other.
                    if (other != null && !other.IsShopKeeper && Face(other) == v.transform && expressing)
                    {
                        greeted |= a.GetBool("Wave");
                        talked |= a.GetBool("Talk") && Reactions.Any(other.GetComponent<Animator>().GetBool);
                    }
                    // Served needs the keeper busy and facing this villager, with the villager
                    // within 1 unit of the shop's customer spot and the keeper replying.
                    served |= other == keeper && Face(keeper) == v.transform && State(keeper) == "Busy"
                        && Vector3.Distance(spot, v.transform.position) < 1f && keeper.GetComponent<Animator>().GetLayerWeight(1) == 1f && Reactions.Any(keeper.GetComponent<Animator>().GetBool);
                }
                // Dancing counts only when at least two busy villagers with no face target dance
                // during the same poll.
                danced |= folk.Count(v => v.IsBusy && Face(v) == null && v.GetComponent<Animator>().GetBool("HappyDance")
                    && v.GetComponent<Animator>().GetLayerWeight(1) == 1f) >= 2;
                return wandered && greeted && talked && danced && served;
            }), $"wandered {wandered}, greeted {greeted}, talked {talked}, danced {danced}, served {served}");
        }

        [Fact]
        public void AnIgnoredVillagerRunsOffAndTheGreetersEndLeavesItBe()
        {
            var host = new DemoHost();
            // An ignore chance of 1 makes every greeting get ignored.
            host.Scene.Village.ignoreChance = 1f;
            VillagerBrain[] folk = host.Scene.Villagers.Where(v => !v.IsShopKeeper).ToArray();
            VillagerBrain greeter = null;
            // The assignment inside the predicate keeps the first busy villager that faces an idle
            // non-keeper.
            Assert.True(HunterTests.WaitFor(host, 10f, () =>
                (greeter = folk.FirstOrDefault(v => v.IsBusy && Face(v)?.GetComponent<VillagerBrain>() is { IsShopKeeper: false, IsBusy: false })) != null));
            VillagerBrain runner = Face(greeter).GetComponent<VillagerBrain>();
            var agent = runner.GetComponent<UnityEngine.AI.NavMeshAgent>();
            Assert.Equal(host.Scene.Village.runSpeed, agent.speed);

            (string, Vector3, float) before = default;
            // Snapshots the runner on every poll while the greeter is busy. Tuple equality then
            // checks that the greeter finishing changed none of the runner's state, destination or
            // speed.
            Assert.True(HunterTests.WaitFor(host, 5f, () =>
            {
                if (!greeter.IsBusy) return true;
                before = (State(runner), agent.destination, agent.speed);
                return false;
            }));
            Assert.Equal(before, (State(runner), agent.destination, agent.speed));
        }

        [Fact]
        public void LevelKeysMoveTheTestersLevelAndWeaponAndClassKeysResetItToTheClassStart()
        {
            var host = new DemoHost();
            GameObject tester = host.Scene.LevelTester;
            var level = tester.GetComponent<CharacterLevelSystem>();
            var classes = tester.GetComponent<WeaponClassProvider>();
            // Archer starts at level 10, so switching to it moves the level away from the
            // warrior's.
            SceneKit.Set(host.Scene.Archer, "startingLevel", 10);
            // Lists every descendant of the tester except itself, joined by commas, so exactly one
            // weapon must be shown.
            string Shown() => string.Join(",", tester.GetComponentsInChildren<Transform>().Where(t => t != tester.transform).Select(t => t.name));
            Assert.Equal("TestWarriorWeapon_1", Shown());

            // Four taps take the level from 1 to 5, which swaps in the second warrior weapon; one
            // step down to 4 swaps back.
            for (int i = 0; i < 4; i++) host.Tap("equals");
            Assert.Equal(5, level.Level);
            Assert.Equal("TestWarriorWeapon_2", Shown());
            host.Tap("minus");
            Assert.Equal(4, level.Level);
            Assert.Equal("TestWarriorWeapon_1", Shown());

            // Switching class resets the level to the Archer start of 10, and the next key still
            // levels that class.
            host.Tap("digit2");
            Assert.Same(host.Scene.Archer, classes.Current);
            Assert.Equal(10, level.Level);
            Assert.Equal("TestArcherWeapon_3", Shown());
            host.Tap("equals");
            Assert.Equal(11, level.Level);
            Assert.Same(host.Scene.Archer, classes.Current);
        }

        [Fact]
        public void FogColourFollowsTheTimeOfDayAndTheSkyboxTurns()
        {
            var host = new DemoHost();
            Assert.True(RenderSettings.fog);
            AssertColour(host.Scene.Fog.dayColor, RenderSettings.fogColor); // noon

            host.Wait(2f); // half an hour a second: 13:00, a sixth of the way from day to dusk
            AssertColour(new Color(0.75f, 0.733f, 0.85f), RenderSettings.fogColor);
            Assert.InRange(host.Scene.Sky.skyboxMaterial.GetFloat("_Rotation"), 1.95f, 2.1f);
        }

        [Fact]
        public void F1TogglesSlowMotionAndF2SavesAScreenshotOnTheDesktop()
        {
            var host = new DemoHost();
            // Slow motion scales fixedDeltaTime with timeScale: 0.02 × 0.2 = 0.004, so one waited
            // second advances game time by 0.2.
            host.Tap("f1");
            Assert.Equal(0.2f, Time.timeScale);
            Assert.Equal(0.004f, Time.fixedDeltaTime, 5);
            float before = Time.time;
            host.Wait(1f);
            Assert.Equal(0.2f, Time.time - before, 2);
            host.Tap("f1");
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(0.02f, Time.fixedDeltaTime, 5);

            // HOME is pointed at a fresh temporary folder with a Desktop, so the screenshot lands
            // there. The finally block restores HOME and deletes the folder even if an assertion
            // fails.
            string home = Environment.GetEnvironmentVariable("HOME");
            string temp = Path.Combine(Path.GetTempPath(), "shot_" + Guid.NewGuid().ToString("N"));
            string desktop = Path.Combine(temp, "Desktop");
            Directory.CreateDirectory(desktop);
            try
            {
                Environment.SetEnvironmentVariable("HOME", temp);
                string output = TestKit.Capture(() => host.Tap("f2"));
                string shot = Assert.Single(Directory.GetFiles(desktop, "Unity6_Capture_*.png"));
                Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, File.ReadAllBytes(shot).Take(4));
                Assert.Contains("[Screenshot] " + shot, output);
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
                Directory.Delete(temp, true);
            }
        }

        [Theory]
        [InlineData("DiscordButton", new[] { "https://discord.gg/examplecode" })]
        [InlineData("OpenURLButton", new[] { "https://af.unity.com/ot/EXAMPLE_LINK_1/", "https://af.unity.com/ot/EXAMPLE_LINK_2/" })]
        public void LinkButtonsSendTheTrackingRequestBeforeOpeningEachUrl(string button, string[] urls)
        {
            var host = new DemoHost();
            string output = TestKit.Capture(() =>
            {
                host.Click(button);
                host.Wait(0.1f);
            });

            // For each URL, the expected lines are a tracking GET carrying the URL without its
            // first eight characters, with slashes percent-encoded, followed by the open line. The
            // order matters.
            var expected = urls.SelectMany(u => new[]
            {
                "[WebRequest] GET https://tracker.example/AssetStore/DemoData/track.php?link=https%3a%2f%2f" + u.Substring(8).Replace("/", "%2f"),
                "[OpenURL] " + u
            });
            // Only request and open lines are kept, and they must match the expected sequence
            // exactly.
            Assert.Equal(expected, Lines(output).Where(l => l.StartsWith("[WebRequest]") || l.StartsWith("[OpenURL]")));
        }

        [Fact]
        public void SaveButtonLogsThatSavingNeedsTheEditor()
        {
            var host = new DemoHost();
            string output = TestKit.Capture(() => host.Click("SaveButton"));
            Assert.Contains("[Warning] [PrefabSaver] Prefab saving requires the Unity Editor.", Lines(output));
        }

        /// <summary>
        /// The private _state field is compared by its ToString name.
        /// </summary>
        private static string State(VillagerBrain v) => SceneKit.Get<object>(v, "_state").ToString();

        private static Transform Face(VillagerBrain v) => SceneKit.Get<Transform>(v, "_faceTarget");

        /// <summary>
        /// Compares only r, g and b within 0.01 each; alpha is ignored.
        /// </summary>
        private static void AssertColour(Color expected, Color actual)
        {
            Assert.True(Mathf.Abs(expected.r - actual.r) < 0.01f && Mathf.Abs(expected.g - actual.g) < 0.01f
                && Mathf.Abs(expected.b - actual.b) < 0.01f, $"expected {expected}, got {actual}");
        }

        private static string[] Lines(string output) => output.Split(Environment.NewLine);
    }
}
