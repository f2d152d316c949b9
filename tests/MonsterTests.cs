/*
 * xUnit tests that run the demo scene frame by frame to check monster AI and combat, damage
 * scaling, experience and levels, health and energy regeneration, the player's death and respawn,
 * and distance culling. Many tests first pin random values such as minDamage, maxDamage and
 * critChance through SceneKit.Set on private fields, so hit sizes come out exact. Timing is
 * counted in frames: FramesUntil steps the host and returns the count, which times
 * DemoHost.FrameTime gives seconds. Sound order is checked in the text gathered by
 * TestKit.Capture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CuteRPGPack.Demo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CuteRPGPack.Tests
{
    /// <summary>Monsters, EXP and levels, health and energy, death and respawn; and the rules they rest on.</summary>
    public class MonsterTests
    {
        [Fact]
        public void MonsterPatrolsChasesHitsThePlayerAtTheEventDiesAndRespawns()
        {
            // The whole run is captured so the order of the slime's sounds can be checked at the
            // end.
            string log = TestKit.Capture(() =>
            {
                var host = new DemoHost();
                MonsterController slime = host.Scene.Monsters[0];
                GameObject player = host.Scene.Player;
                var health = player.GetComponent<CharacterHealthSystem>();
                // Fixed 10 damage with no crit, and a 2 s respawn delay, make the numbers and
                // waits below exact.
                FixedHits(slime, 10f, 0f);
                SceneKit.Set(slime, "respawnDelay", 2f);

                // After 1 s the slime patrols, is at least 0.5 from its spawn point and stays
                // within its patrol radius.
                host.Wait(1f);
                Assert.Equal("MonsterPatrolState", StateOf(slime));
                float fromSpawn = Vector3.Distance(slime.transform.position, slime.SpawnPoint);
                Assert.InRange(fromSpawn, 0.5f, slime.Data.PatrolRadius);

                // A player 3 m away draws the slime into an attack. Health is still 100 when the
                // attack starts, and the hit lands 0.35–0.45 s later.
                Warp(player, slime.transform.position + new Vector3(3f, 0f, 0f));
                Assert.True(FramesUntil(host, () => slime.Animator.IsAttacking) > 0);
                Assert.Equal(100f, health.CurrentHealth);
                float hitDelay = FramesUntil(host, () => health.CurrentHealth < 100f) * DemoHost.FrameTime;
                Assert.InRange(hitDelay, 0.35f, 0.45f);
                Assert.Equal(90f, health.CurrentHealth);
                // Exactly one popup appears, showing the 10 in red.
                DamagePopup popup = Assert.Single(host.Scene.DamageNumbers.GetComponentsInChildren<DamagePopup>());
                TMP_Text number = SceneKit.Get<TMP_Text>(popup, "label");
                Assert.Equal("10", number.text);
                Assert.Equal(new Color(1f, 0.25f, 0.25f), number.color);
                // Some player renderer has a non-black emission in its property block after the
                // hit.
                Assert.Contains(player.GetComponentsInChildren<Renderer>(true), r => Emission(r) != Color.black);

                // The player strikes back with the attack key: a hit, then the kill.
                SceneKit.Set(host.Scene.Warrior, "critChance", 0f);
                SceneKit.Set(host.Scene.Warrior, "minDamage", 50f);
                SceneKit.Set(host.Scene.Warrior, "maxDamage", 50f);
                // Clicking the slime makes it the target and f attacks. 50 damage against 80
                // leaves 30, and the second hit kills.
                host.ClickAt(slime.transform.position.x, slime.transform.position.z);
                host.Tap("f");
                host.Wait(1f);
                Assert.Equal(30f, slime.Health.CurrentHealth);
                host.Tap("f");
                host.Wait(1f);
                Assert.True(slime.Health.IsDead);
                Assert.True(slime.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Death"));
                var level = player.GetComponent<CharacterLevelSystem>();
                Assert.Equal((2, 10), (level.Level, level.CurrentExp));   // 20 EXP for the player's kill, once

                // Moving the player away lets the slime respawn at its spawn point with full 80
                // health and back in patrol.
                Warp(player, Vector3.zero);
                FramesUntil(host, () => !slime.Health.IsDead);
                Assert.True(Vector3.Distance(slime.SpawnPoint, slime.transform.position) < 0.1f);
                Assert.Equal(80f, slime.Health.CurrentHealth);
                Assert.Equal("MonsterPatrolState", StateOf(slime));
            });
            // Each sound must appear, and their first occurrences must be in this order.
            // monster_hit_ is a prefix, so any hit variant matches.
            string[] sounds = { "monster_aggro", "monster_attack", "monster_hit_", "monster_death", "monster_respawn" };
            int[] at = sounds.Select(s => log.IndexOf("[Audio] Slime: " + s, StringComparison.Ordinal)).ToArray();
            Assert.DoesNotContain(-1, at);
            Assert.Equal(at.OrderBy(i => i), at);
        }

        [Fact]
        public void PlayerKillGivesExpAndTheLevelUpRescalesStatsHudAndGear()
        {
            var host = new DemoHost();
            MonsterController slime = host.Scene.Monsters[0];
            GameObject player = host.Scene.Player;
            // expOverride raises the slime's EXP so that one kill gives many levels at once.
            SceneKit.Set(slime.Data, "expOverride", 220f);
            SceneKit.Set(host.Scene.Warrior, "minDamage", 1000f);
            SceneKit.Set(host.Scene.Warrior, "maxDamage", 1000f);
            Warp(player, slime.transform.position + new Vector3(3f, 0f, 0f));

            host.ClickAt(slime.transform.position.x, slime.transform.position.z, 2);
            host.Wait(1.5f);

            // 20 EXP x 220 = 4400: levels 2..30 take 10 x (1 + ... + 29) = 4350, 50 left.
            var level = player.GetComponent<CharacterLevelSystem>();
            Assert.True(slime.Health.IsDead);
            Assert.Equal((30, 50), (level.Level, level.CurrentExp));
            var health = player.GetComponent<CharacterHealthSystem>();
            // Health and energy are filled to the new maximums, not just raised.
            Assert.Equal(163.42f, health.MaxHealth, 0.01f);
            Assert.Equal(health.MaxHealth, health.CurrentHealth);
            var energy = player.GetComponent<CharacterEnergySystem>();
            Assert.Equal(123.78f, energy.MaxEnergy, 0.01f);
            Assert.Equal(energy.MaxEnergy, energy.CurrentEnergy);
            Assert.Equal(8.51f, player.GetComponent<MovementDestinationProvider>().RunSpeed, 0.01f);

            Assert.Equal("30", Text(host.Scene.LevelUi, "LevelText"));
            Image[] bars = GameObject.Find("ExpBars").GetComponentsInChildren<Image>();
            Assert.Equal(new[] { 1f, 0.67f, 0f }, bars.Take(3).Select(b => (float)Math.Round(b.color.a, 2)));
            // LevelUI upgrades every 5 (weapon) and 10 (armor) levels: level 30 of 100 is weapon 1 of 0-3, armor 2 of 1-3.
            Assert.Equal(1, host.Scene.PlayerCustomizer.WeaponIndex);
            Assert.True(player.transform.Find("Male/MaleHeavyArmor_2").gameObject.activeSelf);
            // The level-up particle on the player is playing after the jump.
            Assert.True(player.transform.Find("LevelUpParticle").GetComponent<ParticleSystem>().isPlaying);
        }

        [Fact]
        public void DamageAndAnAttacksEnergyShowInTheHudAndComeBackAfterTheirDelays()
        {
            var host = new DemoHost();
            GameObject player = host.Scene.Player;
            var health = player.GetComponent<CharacterHealthSystem>();
            var energy = player.GetComponent<CharacterEnergySystem>();
            // A 2 s regen delay sets when health starts coming back.
            SceneKit.Set(health, "regenDelay", 2f);
            // At level 1 the warrior's attack range reads 15 - 25.
            Assert.Equal("15 - 25", Text(host.Scene.StatsUi, "AttackText"));

            // 30 damage, plus one attack that costs 5 energy. 1.8 s later health still waits at 70
            // and energy is at 95.
            health.TakeDamage(30f);
            host.Tap("f");
            host.Wait(1.8f);
            Assert.Equal((70f, 95f), (health.CurrentHealth, energy.CurrentEnergy));
            Assert.Equal(("70 / 100", "95 / 100"), (Text(host.Scene.StatsUi, "HealthText"), Text(host.Scene.StatsUi, "EnergyText")));

            // By 3.2 s health has just begun to regenerate and energy is full again.
            host.Wait(1.4f);
            Assert.InRange(health.CurrentHealth, 70.9f, 71.5f);
            Assert.Equal(100f, energy.CurrentEnergy);
            Assert.Equal(("72 / 100", "100 / 100"), (Text(host.Scene.StatsUi, "HealthText"), Text(host.Scene.StatsUi, "EnergyText")));
        }

        [Fact]
        public void ThePlayerDiesBlockedThenRespawnsAtTheRespawnPointAfterTheCountdown()
        {
            var host = new DemoHost();
            GameObject player = host.Scene.Player;
            var health = player.GetComponent<CharacterHealthSystem>();
            var input = player.GetComponent<PlayerInputHandler>();
            var ticks = new List<float>();
            // Collects each countdown value the respawn system reports.
            player.GetComponent<PlayerRespawnSystem>().OnRespawnTick += ticks.Add;
            Warp(player, new Vector3(3f, 0f, 3f));

            // A lethal hit. w is held during death, but the player must stay at (3, 0, 3) with
            // input blocked.
            health.TakeDamage(500f);
            host.Keyboard.Press("w");
            host.Wait(1f);
            Assert.True(player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Death"));
            Assert.True(input.IsBlocked);
            Assert.Equal(new Vector3(3f, 0f, 3f), player.transform.position);

            host.Keyboard.Release("w");
            host.Wait(4.1f);
            // Five ticks count down from 5 to 1 before the respawn.
            Assert.Equal(new[] { 5f, 4f, 3f, 2f, 1f }, ticks);
            Assert.Equal(host.Scene.RespawnPoint.Position, player.transform.position);
            Assert.Equal(100f, health.CurrentHealth);
            Assert.Equal("IdleState", MovementTests.StateOf(player));
            Assert.False(input.IsBlocked);
            // Movement works again after the respawn.
            host.Keyboard.Press("w");
            host.Wait(0.3f);
            Assert.True(player.transform.position.z > -4.8f);
        }

        [Theory]
        [InlineData(0, 80f)]        // Slime L1 Normal: 80 unscaled
        [InlineData(2, 330.40f)]    // Goblin L5 Elite: 160 x 1.0325 x 2
        [InlineData(4, 1033.33f)]   // Dragon L12 Boss: 300 x 1.1481 x 3
        public void MonsterHealthScalesWithLevelAndTier(int monster, float expected)
        {
            var host = new DemoHost();
            MonsterHealthSystem health = host.Scene.Monsters[monster].Health;
            // Both the maximum and the current health equal the scaled value at spawn.
            Assert.Equal(expected, health.MaxHealth, 0.01f);
            Assert.Equal(expected, health.CurrentHealth, 0.01f);
        }

        [Theory]
        [InlineData(0, 0, 0f, 10f)]      // Slime L1 vs player L1
        [InlineData(0, 0, 1f, 20f)]      // a crit doubles it
        [InlineData(4, 0, 0f, 28.70f)]   // Dragon L12 Boss: x 1.1481 level x 2.5 tier
        [InlineData(0, 150, 0f, 8f)]     // player L6, five levels above: -20%
        [InlineData(0, 4350, 0f, 2.5f)]  // player L30: the reduction stops at 75%
        public void MonsterHitScalesWithLevelTierCritAndTheLevelGap(int monster, int playerExp, float critChance, float expected)
        {
            var host = new DemoHost();
            MonsterController m = host.Scene.Monsters[monster];
            GameObject player = host.Scene.Player;
            var health = player.GetComponent<CharacterHealthSystem>();
            // 10 base damage, with the row's crit chance.
            FixedHits(m, 10f, critChance);
            // EXP sets the player level first. 150 reaches level 6 (10 + 20 + 30 + 40 + 50), and
            // 4350 reaches level 30.
            player.GetComponent<CharacterLevelSystem>().AddExperience(playerExp);
            float full = health.CurrentHealth;

            // At 1.2 m the monster attacks, and the first drop in health is exactly one hit.
            Warp(player, m.transform.position + new Vector3(1.2f, 0f, 0f));
            FramesUntil(host, () => health.CurrentHealth < full);
            Assert.Equal(expected, full - health.CurrentHealth, 0.01f);
        }

        [Fact]
        public void AMonsterWhoseCooldownListIsEmptyStillAttacks()
        {
            var host = new DemoHost();
            MonsterController slime = host.Scene.Monsters[0];
            var health = host.Scene.Player.GetComponent<CharacterHealthSystem>();
            SceneKit.Set(slime.Data, "attackCooldowns", new float[0]);   // what an unset serialized array holds

            Warp(host.Scene.Player, slime.transform.position + new Vector3(1.2f, 0f, 0f));
            // Passing means FramesUntil saw damage within its limit; otherwise it throws and the
            // test fails.
            FramesUntil(host, () => health.CurrentHealth < 100f);
        }

        [Fact]
        public void OnlyAMonsterThePlayerHitGivesExpAndRespawnClearsTheMark()
        {
            var host = new DemoHost();
            MonsterController slime = host.Scene.Monsters[0];
            GameObject player = host.Scene.Player;
            var level = player.GetComponent<CharacterLevelSystem>();
            SceneKit.Set(slime, "respawnDelay", 1f);
            SceneKit.Set(host.Scene.Warrior, "critChance", 0f);
            SceneKit.Set(host.Scene.Warrior, "maxDamage", 15f);

            // Damage that does not come from the player kills the slime but gives no EXP.
            slime.Health.TakeDamage(1000f);
            Assert.Equal((1, 0), (level.Level, level.CurrentExp));
            FramesUntil(host, () => !slime.Health.IsDead);

            Warp(player, slime.transform.position + new Vector3(2f, 0f, 0f));
            // The player's hit, at most 15, marks the slime. The 1000 that follows is not the
            // player's, yet the kill still pays because of the mark.
            host.ClickAt(slime.transform.position.x, slime.transform.position.z);
            host.Tap("f");
            FramesUntil(host, () => slime.Health.CurrentHealth < 80f);
            slime.Health.TakeDamage(1000f);
            Assert.Equal((2, 10), (level.Level, level.CurrentExp));   // 20 EXP, once
            // A frame later the EXP has not been given a second time.
            host.Frame();
            Assert.Equal((2, 10), (level.Level, level.CurrentExp));

            Warp(player, Vector3.zero);
            // After this respawn the mark is cleared, so a kill by other damage gives nothing.
            FramesUntil(host, () => !slime.Health.IsDead);
            slime.Health.TakeDamage(1000f);
            host.Frame();
            Assert.Equal((2, 10), (level.Level, level.CurrentExp));
        }

        [Fact]
        public void HealthRegenWaitsForTheDelayAndEachHitRestartsIt()
        {
            var host = new DemoHost();
            var health = host.Scene.Player.GetComponent<CharacterHealthSystem>();
            SceneKit.Set(health, "regenDelay", 1f);

            // The second hit at 0.6 s restarts the 1 s delay. At 1.5 s, 0.9 s after it, health is
            // still 60; by 1.8 s regen has begun.
            health.TakeDamage(30f);
            host.Wait(0.6f);
            health.TakeDamage(10f);
            host.Wait(0.9f);
            Assert.Equal(60f, health.CurrentHealth);
            host.Wait(0.3f);
            Assert.True(health.CurrentHealth > 60f);
        }

        [Fact]
        public void AFarMonstersRenderersAreCulledAndShownAgainWithHysteresis()
        {
            var host = new DemoHost();
            MonsterController dragon = host.Scene.Monsters[4];
            Renderer body = dragon.GetComponentInChildren<Renderer>(true);
            Vector3 camera = host.Scene.MainCamera.transform.position;
            Assert.False(body.enabled);   // 73 m from the camera, cull beyond 55

            (float distance, bool shown)[] steps = { (50f, false), (40f, true), (50f, true), (60f, false) };
            foreach (var (distance, shown) in steps)
            {
                // x is 0 and z is offset by sqrt(d² − y²), so the distance to the camera at height
                // y is the step's distance.
                Warp(dragon.gameObject, new Vector3(0f, 0f, camera.z + Mathf.Sqrt(distance * distance - camera.y * camera.y)));
                host.Wait(0.2f);
                Assert.Equal(shown, body.enabled);
            }
        }

        /// <summary>
        /// Single throws if no text, or more than one, has that name under the panel.
        /// </summary>
        private static string Text(Component panel, string name) =>
            panel.GetComponentsInChildren<TMP_Text>().Single(t => t.name == name).text;

        /// <summary>
        /// Equal min and max make the damage fixed, and the crit chance is set per test.
        /// </summary>
        private static void FixedHits(MonsterController monster, float damage, float critChance)
        {
            SceneKit.Set(monster.Data, "minDamage", damage);
            SceneKit.Set(monster.Data, "maxDamage", damage);
            SceneKit.Set(monster.Data, "critChance", critChance);
        }

        /// <summary>
        /// Moves the character through its CharacterMotor's Warp rather than by setting the
        /// transform.
        /// </summary>
        private static void Warp(GameObject character, Vector3 position) => character.GetComponent<CharacterMotor>().Warp(position);

        /// <summary>Runs frames until the condition holds (at most 3 s); returns how many.</summary>
        private static int FramesUntil(DemoHost host, Func<bool> condition)
        {
            // 180 frames is the 3 s limit, which means 60 frames a second.
            for (int frames = 0; frames < 180; frames++)
            {
                if (condition()) return frames;
                host.Frame();
            }
            throw new Xunit.Sdk.XunitException("condition not reached in 3 s");
        }

        private static Color Emission(Renderer renderer)
        {
            // The emission is read from the renderer's property block, not from its material.
            var block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(block);
            return block.GetColor(Shader.PropertyToID("_EmissionColor"));
        }

        /// <summary>
        /// Reads the private _currentState field and gives the state's type name, or null when
        /// there is none.
        /// </summary>
        private static string StateOf(MonsterController monster) =>
            SceneKit.Get<ICharacterState>(monster, "_currentState")?.GetType().Name;
    }
}
