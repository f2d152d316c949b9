/*
 * Tests for the player's emotes and character audio, driving a DemoHost through taps, key presses,
 * clicks and simulated waits. The emote tests read the Animator's current state and layer weights.
 * The audio tests read what AudioLog captures: it swaps Console.Out while it lives and keeps each
 * "[Audio] Player: " line with the Time.time it was written. SceneKit.Get and SceneKit.Set reach
 * members by name, so a test can change settings such as damage, debounce time or respawn delay
 * before acting. Each test builds its own host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CuteRPGPack.Demo;
using UnityEngine;
using Xunit;

namespace CuteRPGPack.Tests
{
    public class CharacterTests
    {
        /// <summary>
        /// The animator layer the emote states are checked on. For the valid case the theory also
        /// writes it into the settings' ExpressionLayerIndex.
        /// </summary>
        private const int ExpressionLayer = 4;

        // ---- Emotes ------------------------------------------------------

        [Fact]
        public void EmoteKeysPlayTheirExpressionStatesOnTheExpressionLayer()
        {
            var host = new DemoHost();
            Animator animator = host.Scene.Player.GetComponent<Animator>();

            // Key 4 starts the wave emote, and after 0.5 s it is still inside its 2 s clip.
            host.Tap("4");
            host.Wait(0.5f);
            Assert.True(animator.GetCurrentAnimatorStateInfo(ExpressionLayer).IsName("Emote_Wave"));
            Assert.Equal(1f, animator.GetLayerWeight(ExpressionLayer)); // the layer controller leaves the layer it does not manage
            // The emote has a layer of its own, so the base layer stays in Locomotion and the
            // warrior's holding layer keeps its weight.
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Locomotion"));
            WeaponClassData warrior = host.Scene.Warrior;
            Assert.Equal(warrior.HoldingWeight, animator.GetLayerWeight(warrior.HoldingLayerIndex), 0.01f);

            host.Wait(1.5f); // the clip's 2 s are over
            Assert.False(animator.GetCurrentAnimatorStateInfo(ExpressionLayer).IsName("Emote_Wave"));

            // Checked with no Wait after the tap.
            host.Tap("9");
            Assert.True(animator.GetCurrentAnimatorStateInfo(ExpressionLayer).IsName("Emote_Cry"));
        }

        // Key 9 asks for emote 6: nothing plays (and nothing throws) when the settings hold fewer entries or the layer is not built (-1).
        [Theory]
        [InlineData(3, ExpressionLayer)]
        [InlineData(7, -1)]
        public void AnEmoteTheSettingsCannotPlayPlaysNothing(int entries, int layerIndex)
        {
            var host = new DemoHost();
            GameObject player = host.Scene.Player;
            // The names are taken before the list is cut, so PlayingEmote still looks for states
            // whose entries were removed.
            var settings = SceneKit.Get<AnimatorBuilderSettings>(player.GetComponent<EmoteHandler>(), "settings");
            string[] names = settings.Expressions.Select(e => e.StateName).ToArray();
            settings.Expressions = settings.Expressions.GetRange(0, entries);
            settings.ExpressionLayerIndex = layerIndex;

            // Console.Error is redirected so that anything the handler reports is captured. It is
            // restored in finally even if the tap throws, and the captured text must then be
            // empty.
            TextWriter previous = Console.Error;
            var errors = new StringWriter();
            Console.SetError(errors);
            try
            {
                host.Tap("9");
            }
            finally
            {
                Console.SetError(previous);
            }

            Assert.Null(PlayingEmote(player, names));
            Assert.Equal("", errors.ToString());
        }

        [Fact]
        public void EmoteKeysAreIgnoredWhileThePreviewMenuBlocksInput()
        {
            var host = new DemoHost();
            GameObject player = host.Scene.Player;
            string[] names = SceneKit.Get<AnimatorBuilderSettings>(player.GetComponent<EmoteHandler>(), "settings")
                .Expressions.Select(e => e.StateName).ToArray();

            // E opens the preview menu, which must mark the player's input handler as blocked
            // before the emote key is tapped.
            host.Tap("e");
            Assert.True(player.GetComponent<PlayerInputHandler>().IsBlocked);
            host.Tap("4");

            Assert.Null(PlayingEmote(player, names));
        }

        /// <summary>
        /// Returns the first emote name playing on any layer, scanning from layer 0 upward, or null
        /// if there is none. Because every layer is scanned, the check holds whichever layer the
        /// settings point at.
        /// </summary>
        private static string PlayingEmote(GameObject player, string[] names)
        {
            Animator animator = player.GetComponent<Animator>();
            for (int layer = 0; layer < animator.layerCount; layer++)
            {
                string name = names.FirstOrDefault(n => animator.GetCurrentAnimatorStateInfo(layer).IsName(n));
                if (name != null) return name;
            }
            return null;
        }

        // ---- Character audio -----------------------------------------------

        [Fact]
        public void WalkingStepsJumpAndLandPlayTheirSoundsAndStandingStillIsSilent()
        {
            var host = new DemoHost();
            // The log listens only from here, so sounds made while the host is built are not
            // counted. Disposing it at the end of the test restores Console.Out.
            using var log = AudioLog.Listen();

            // Holding s for 1 s walks, and at least two footsteps must be heard.
            host.Keyboard.Press("s");
            host.Wait(1f);
            host.Keyboard.Release("s");
            Assert.True(log.Clips.Count(c => c.StartsWith("footstep_")) >= 2, string.Join(",", log.Clips));

            host.Tap("space");
            host.Wait(1.5f);
            // The number of sounds heard 1.5 s after the jump. One more second of standing must
            // add nothing to it.
            int heard = log.Heard.Count;
            host.Wait(1f);

            // No steps in the air (the jump state plays) nor once standing.
            Assert.Equal(new[] { "jump", "land" }, log.Clips.SkipWhile(c => c.StartsWith("footstep_")));
            Assert.Equal(heard, log.Heard.Count);
        }

        // The walk clip's steps are 0.4 s apart: with a 0.5 s debounce every other one is dropped.
        [Fact]
        public void FootstepsCloserThanTheDebounceTimeAreDropped()
        {
            var host = new DemoHost();
            var sounds = SceneKit.Get<CharacterSoundData>(host.Scene.Player.GetComponent<CharacterAudioHandler>(), "soundData");
            // The debounce is raised above the clip's 0.4 s step spacing. A step 0.4 s after a
            // kept one is dropped and the next, at 0.8 s, is kept, so 2 s of walking keeps two or
            // three steps.
            sounds.footstepDebounceTime = 0.5f;
            using var log = AudioLog.Listen();

            host.Keyboard.Press("s");
            host.Wait(2f);

            float[] steps = log.Heard.Where(h => h.clip.StartsWith("footstep_")).Select(h => h.time).ToArray();
            Assert.InRange(steps.Length, 2, 3);
            for (int i = 1; i < steps.Length; i++) Assert.True(steps[i] - steps[i - 1] >= 0.5f, string.Join(",", steps));
        }

        // Archer suggests light armor: the class and armor change together give one equip sound.
        [Fact]
        public void AClassChangePlaysOneEquipSoundAndALaterArmorChangeItsOwn()
        {
            var host = new DemoHost();
            // The log starts after this frame, so only sounds from the clicks below are counted.
            host.Frame();
            using var log = AudioLog.Listen();

            host.Click("ArcherIcon");
            Assert.Equal(ArmorType.LightArmor, host.Scene.PlayerCustomizer.CurrentArmorType);
            Assert.Contains("weapon_equip", log.Clips);
            Assert.DoesNotContain("armor_equip", log.Clips);

            // After a 0.3 s pause the armor arrow must add exactly one armor_equip, while
            // weapon_equip stays at one.
            host.Wait(0.3f);
            host.Click("ArmorLevelArrowR");
            Assert.Equal(1, log.Clips.Count(c => c == "armor_equip"));
            Assert.Equal(1, log.Clips.Count(c => c == "weapon_equip"));
        }

        [Fact]
        public void AnAttackPlaysItsSkillAndHitSoundsAndTheKillLevelsUp()
        {
            var host = new DemoHost();
            MonsterController slime = host.Scene.Monsters[0];
            // Damage is fixed at 1000 so that one hit kills the first monster, which brings the
            // level-up sound.
            SceneKit.Set(host.Scene.Warrior, "minDamage", 1000f);
            SceneKit.Set(host.Scene.Warrior, "maxDamage", 1000f);
            using var log = AudioLog.Listen();

            Vector3 at = slime.transform.position;
            host.ClickAt(at.x, at.z, 2);
            host.Wait(2f);

            // Footsteps from walking up to the slime are filtered out. The remaining sounds must
            // be slash, hit and level-up, in that order.
            Assert.Equal(new[] { "warrior_slash", "warrior_slash_hit", "level_up" },
                log.Clips.Where(c => !c.StartsWith("footstep_")));
        }

        [Fact]
        public void AKillingBlowPlaysHurtAndDeathAndTheRespawnPlaysRevive()
        {
            var host = new DemoHost();
            MonsterController slime = host.Scene.Monsters[0];
            // The slime's damage is set to 1000 so one hit kills the player. A 1 s respawn delay
            // puts the revive inside the 3.5 s wait.
            SceneKit.Set(slime.Data, "minDamage", 1000f);
            SceneKit.Set(slime.Data, "maxDamage", 1000f);
            SceneKit.Set(host.Scene.Player.GetComponent<PlayerRespawnSystem>(), "respawnDelay", 1f);
            using var log = AudioLog.Listen();

            Vector3 at = slime.transform.position;
            host.ClickAt(at.x - 1.5f, at.z - 1.5f);
            host.Wait(3.5f);

            string[] heard = log.Clips.Where(c => !c.StartsWith("footstep_")).ToArray();
            Assert.Equal(3, heard.Length);
            // Only the prefix of the first clip is fixed.
            Assert.StartsWith("hurt_", heard[0]);
            Assert.Equal(new[] { "death", "revive" }, heard.Skip(1));
        }

        /// <summary>Collects the player's "[Audio] Player: clip" lines with the time they played.</summary>
        private sealed class AudioLog : StringWriter
        {
            private const string Prefix = "[Audio] Player: ";
            /// <summary>
            /// Read when the log is constructed, before Listen swaps Console.Out, so Dispose
            /// restores the writer that was active before.
            /// </summary>
            private readonly TextWriter _previous = Console.Out;

            public readonly List<(float time, string clip)> Heard = new List<(float time, string clip)>();

            public IEnumerable<string> Clips => Heard.Select(h => h.clip);

            public static AudioLog Listen()
            {
                var log = new AudioLog();
                Console.SetOut(log);
                return log;
            }

            /// <summary>
            /// Only WriteLine(string) is overridden and it does not call the base method, so
            /// matching lines are neither buffered nor shown while listening.
            /// </summary>
            public override void WriteLine(string value)
            {
                // Lines without the prefix are dropped. A kept entry pairs the clip name after the
                // prefix with Time.time when it was written.
                if (value != null && value.StartsWith(Prefix)) Heard.Add((Time.time, value.Substring(Prefix.Length)));
            }

            protected override void Dispose(bool disposing)
            {
                Console.SetOut(_previous);
                base.Dispose(disposing);
            }
        }
    }
}
