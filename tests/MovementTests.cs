/*
 * Drives the demo scene through a fresh DemoHost in each test by pressing keys, clicking at ground
 * coordinates and advancing simulated time. It then checks the player's position, its state
 * machine's current state, animator parameters, energy, target, monster title, projectiles and
 * skill-slot UI. The private helpers read private fields through SceneKit, turn a component's x
 * and z into a click, poll a condition one frame at a time, and pin a weapon class's damage so hit
 * amounts are exact. The tests are timing-sensitive: their ranges assume the host's Wait and Frame
 * advance the scene in the same simulated seconds the assertions reason about.
 */
using System;
using System.IO;
using System.Linq;
using CuteRPGPack.Demo;
using TMPro;
using UnityEngine;
using Xunit;

namespace CuteRPGPack.Tests
{
    public class MovementTests
    {
        [Fact]
        public void WasdMovesThePlayerAndTheAnimatorFollows()
        {
            // Every test builds its own host, so the scene state from one test never carries into
            // the next within this class.
            var host = new DemoHost();
            GameObject player = host.Scene.Player;

            host.Keyboard.Press("w");
            host.Wait(1f);

            // After one second with W held, a z between 3 and 5 allows a walk speed of roughly 3
            // to 5 units per second, including any start-up acceleration.
            Assert.InRange(player.transform.position.z, 3f, 5f);
            Assert.Equal("MovingState", StateOf(player));
            Assert.True(player.GetComponent<Animator>().GetFloat("Speed") > 0.4f);

            // Left Shift runs at twice the walk speed.
            float z = player.transform.position.z;
            // W stays held from the earlier Press. A gain of 3.5 to 4.5 over half a second means
            // about 7 to 9 units per second.
            host.Keyboard.Press("leftShift");
            host.Wait(0.5f);
            Assert.InRange(player.transform.position.z - z, 3.5f, 4.5f);
            Assert.True(player.GetComponent<Animator>().GetFloat("Speed") > 0.95f);

            // Left Shift is still held here, so this also checks that running needs a movement key
            // and Shift alone leaves the player idle.
            host.Keyboard.Release("w");
            host.Wait(0.5f);
            Assert.Equal("IdleState", StateOf(player));
        }

        [Theory]
        [InlineData(1, 0f, false)]   // one click walks
        [InlineData(2, 0f, true)]    // a double click runs
        [InlineData(2, 0.4f, false)] // two clicks further apart than the double-click limit walk
        public void GroundClickWalksThereAndADoubleClickRuns(int clicks, float gap, bool runs)
        {
            var host = new DemoHost();
            GameObject player = host.Scene.Player;
            host.Wait(0.3f);

            // ClickAt takes x and z on the ground plane, which is why the arrival check below
            // compares against (0, 0, -6).
            host.ClickAt(0f, -6f);
            if (clicks == 2)
            {
                // A gap of 0 puts both clicks in the same instant, while 0.4 s is wide enough to
                // be read as two single clicks.
                host.Wait(gap);
                host.ClickAt(0f, -6f);
            }
            host.Wait(0.4f);

            Assert.Equal("MovingState", StateOf(player));
            // The Speed parameter is 0.75 for a walk and 1 for a run, within a tolerance of 0.05.
            Assert.Equal(runs ? 1f : 0.75f, player.GetComponent<Animator>().GetFloat("Speed"), 0.05f);

            host.Wait(1.5f);
            // At 1.9 s after the first click the player must be within 0.3 of the clicked point
            // and have stopped.
            Assert.True(Vector3.Distance(player.transform.position, new Vector3(0f, 0f, -6f)) < 0.3f);
            Assert.Equal("IdleState", StateOf(player));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)] // onto a standing Slime's head, 1.5 above the NavMesh: the player comes down there, below it
        public void SpaceJumpsAndThePlayerLands(bool ontoSlime)
        {
            var host = new DemoHost();
            GameObject player = host.Scene.Player;
            var animator = player.GetComponent<Animator>();
            if (ontoSlime)
            {
                // Disabling the controller and clearing its agent path keeps the Slime standing
                // still. Warping the player 5 units to its -x side puts the Slime in the path of
                // the rightward run.
                MonsterController slime = host.Scene.Monsters[0];
                slime.enabled = false;
                slime.GetComponent<UnityEngine.AI.NavMeshAgent>().ResetPath();
                player.GetComponent<CharacterMotor>().Warp(slime.transform.position + new Vector3(-5f, 0f, 0f));
            }
            host.Keyboard.Press("d"); // a running jump: the body lands ahead of its takeoff point
            host.Wait(0.5f); // also lets the audio handler start listening, a frame after Start
            float takeoffX = player.transform.position.x;
            float landedX = 0f;
            // The handler is attached only after the run-up, so landedX records where the jump
            // came down, not any earlier grounding.
            player.GetComponent<CharacterMotor>().OnLanded += () => landedX = player.transform.position.x;
            // Console output is captured so the audio log lines printed during the jump can be
            // asserted afterwards.
            string sounds = TestKit.Capture(() =>
            {
                host.Tap("space");
                host.Wait(0.3f);
                // 0.3 s after the tap the player must be airborne by height, by motor state, by
                // the animator bool and by the playing clip.
                Assert.True(player.transform.position.y > 0.5f);
                Assert.False(player.GetComponent<CharacterMotor>().IsGrounded);
                Assert.False(animator.GetBool("IsGrounded"));
                Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Jump"));

                // 1.5 s in total after takeoff is allowed for the landing.
                host.Wait(1.2f);
            });

            Assert.True(landedX > takeoffX + 1f, $"landed at x={landedX}, took off at x={takeoffX}");
            // D is still held, so the player keeps moving right after touching down.
            Assert.True(player.transform.position.x > landedX); // walks on from where it came down
            Assert.True(player.GetComponent<CharacterMotor>().IsGrounded);
            // Height returns to 0 in both cases, including after landing on the Slime, whose head
            // is above the NavMesh.
            Assert.Equal(0f, player.transform.position.y, 0.05f);
            Assert.True(animator.GetBool("IsGrounded"));
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Locomotion"));
            Assert.Contains("[Audio] Player: jump", sounds);
            Assert.Contains("[Audio] Player: land", sounds);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)] // a click on the player's own body is a ground click too
        public void ClickingAMonsterShowsItsTitleAndAGroundClickHidesIt(bool onOwnBody)
        {
            var host = new DemoHost();
            GameObject player = host.Scene.Player;
            MonsterController slime = host.Scene.Monsters[0];
            var title = host.Scene.MonsterTitle;

            // The two clicks are 0.4 s apart, too slow to count as a double click, so the second
            // click only re-targets.
            ClickOn(host, slime);
            host.Wait(0.4f);
            ClickOn(host, slime); // slower than a double click: targets again, no attack
            host.Wait(0.4f);

            // The target is the Slime's health component itself, compared by reference.
            Assert.Same(slime.Health, player.GetComponent<PlayerTargetingSystem>().CurrentTarget);
            Assert.Equal("Slime  Lv.1", Text(title, "NameText"));
            Assert.Equal("Decent Challenge", Text(title, "DifficultyText"));
            Assert.Equal("80 / 80", Text(title, "HealthText"));
            // An alpha above 0.6 shows the title has faded in; the player has not moved, since
            // targeting alone starts no attack.
            Assert.True(title.GetComponent<CanvasGroup>().alpha > 0.6f);
            Assert.Equal("IdleState", StateOf(player));

            // The player's own Transform is a Component, so ClickOn can aim at the body's x and z.
            if (onOwnBody) ClickOn(host, player.transform);
            else host.ClickAt(0f, -3f);
            host.Wait(1f);

            Assert.True(title.GetComponent<CanvasGroup>().alpha < 0.05f);
            // The ground click fades the title out but leaves the target unchanged.
            Assert.Same(slime.Health, player.GetComponent<PlayerTargetingSystem>().CurrentTarget);
        }

        [Theory]
        [InlineData(false)] // click to target, then the attack key
        [InlineData(true)]  // double click on the monster
        public void AttackWalksIntoRangeThenHitsWithDamageEnergyNumberAndFlash(bool doubleClick)
        {
            var host = new DemoHost();
            // Fixing damage at 20 with no crits makes the hit exact: 80 health drops to 60.
            FixDamage(host.Scene.Warrior, 20f);
            GameObject player = host.Scene.Player;
            MonsterController slime = host.Scene.Monsters[0];
            Renderer body = slime.GetComponentInChildren<Renderer>();

            // One click needs the F key to start the attack; a double click starts it by itself.
            // Either way the player first walks toward the Slime.
            ClickOn(host, slime, doubleClick ? 2 : 1);
            if (!doubleClick) host.Tap("f");
            host.Wait(0.3f);
            Assert.Equal("MovingState", StateOf(player));

            // This polls for up to 4 s, which covers the approach and the first swing.
            WaitUntil(host, () => slime.Health.CurrentHealth < 80f, 4f);

            Assert.True(player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Warrior_Slash"));
            Assert.True(Vector3.Distance(player.transform.position, slime.transform.position) - 0.6f <= 2.1f);
            Assert.Equal(60f, slime.Health.CurrentHealth);
            // Energy starting at 100 and ending at 95 means the basic attack costs 5.
            Assert.Equal(95f, player.GetComponent<CharacterEnergySystem>().CurrentEnergy);
            Assert.Contains(host.Scene.DamageNumbers.GetComponentsInChildren<TMP_Text>(), t => t.text == "20");
            // Right after the hit the renderer's emission is lit and the Slime's scale is changed;
            // 0.3 s later both must be back to black and to one.
            Assert.True(Emission(body).r > 0.3f);
            Assert.NotEqual(Vector3.one, slime.transform.localScale);

            host.Wait(0.3f);
            Assert.Equal(Color.black, Emission(body));
            Assert.Equal(Vector3.one, slime.transform.localScale);
        }

        [Fact]
        public void ASkillOnCooldownDoesNotFireUntilTheCooldownEnds()
        {
            var host = new DemoHost();
            GameObject player = host.Scene.Player;
            var energy = player.GetComponent<CharacterEnergySystem>();

            // The X skill costs 15 energy, taking 100 to 85. The second X plus F inside the
            // cooldown spends nothing and leaves the player idle.
            host.Tap("x");
            host.Tap("f");
            Assert.Equal(85f, energy.CurrentEnergy);
            host.Wait(1f); // the clip is over, the 3 s cooldown is not
            Assert.Equal("IdleState", StateOf(player));

            host.Tap("x");
            host.Tap("f");
            Assert.Equal(85f, energy.CurrentEnergy);
            Assert.Equal("IdleState", StateOf(player));

            // After 1 s plus 2 s, the 3 s cooldown has passed, so F fires again.
            host.Wait(2f);
            host.Tap("f");
            Assert.Equal("AttackingState", StateOf(player));
        }

        [Fact]
        public void AnAttackWithoutEnoughEnergyDoesNotFire()
        {
            var host = new DemoHost();
            // Each cost of 150 exceeds the 100 energy the player starts with, so no skill can be
            // paid for.
            SceneKit.Set(host.Scene.Warrior, "skillEnergyCosts", new[] { 150f, 150f, 150f });
            GameObject player = host.Scene.Player;

            host.Tap("f");

            Assert.Equal("IdleState", StateOf(player));
            Assert.Equal(100f, player.GetComponent<CharacterEnergySystem>().CurrentEnergy);
        }

        [Fact]
        public void BlockedInputMovesAndFiresNothing()
        {
            var host = new DemoHost();
            GameObject player = host.Scene.Player;
            MonsterController slime = host.Scene.Monsters[0];
            var input = player.GetComponent<PlayerInputHandler>();
            // Input is blocked before any key or click, so every action below should be dropped.
            input.SetInputBlocked(true);

            host.Keyboard.Press("w");
            host.Tap("space");
            host.Tap("f");
            host.Tap("z");
            ClickOn(host, slime, 2);
            host.ClickAt(0f, -6f);
            host.Wait(0.5f);

            // The player starts at the origin, so an exact zero proves no movement at all.
            Assert.Equal(Vector3.zero, player.transform.position);
            Assert.Null(player.GetComponent<PlayerTargetingSystem>().CurrentTarget);
            Assert.Equal(100f, player.GetComponent<CharacterEnergySystem>().CurrentEnergy);
            Assert.Equal("IdleState", StateOf(player));

            // W has been held since the Press above, so unblocking alone is enough to start
            // walking forward.
            input.SetInputBlocked(false);
            host.Wait(0.5f);
            Assert.True(player.transform.position.z > 1f);
        }

        [Theory]
        [InlineData("x")]
        [InlineData("SkillSlot2")]
        public void ArcherSkillShootsAnArrowThatHurtsOnArrivalWhileTheSlotCountsDown(string input)
        {
            var host = new DemoHost();
            FixDamage(host.Scene.Archer, 15f);
            host.Click("ArcherIcon");
            MonsterController slime = host.Scene.Monsters[0];
            // Slot index 1 is the second slot, which the SkillSlot2 button drives and which holds
            // the archer's piercing arrow.
            SkillSlotUI slot = SceneKit.Get<SkillSlotUI[]>(host.Scene.SkillBar, "slots")[1];
            Assert.Equal("Archer_PiercingArrow", slot.skillNameText.text);

            ClickOn(host, slime);
            // Single-character inputs are keys; longer ones are button names.
            if (input.Length == 1) host.Tap(input);
            else host.Click(input);
            WaitUntil(host, () => Active<ProjectileBase>().Length > 0, 3f);

            Transform arrow = Active<ProjectileBase>()[0].transform;
            // The arrow is found while still more than 8 units from the Slime with its health
            // untouched, so damage comes on arrival, not on firing.
            Assert.True(Vector3.Distance(arrow.position, slime.transform.position) > 8f);
            Assert.Equal(80f, slime.Health.CurrentHealth);
            // The cooldown overlay is partly visible, and the remaining time shown is between 2
            // and 3 seconds.
            Assert.InRange(slot.cooldownGroup.alpha, 0.5f, 0.85f);
            Assert.InRange(float.Parse(slot.cooldownText.text), 2f, 3f);

            WaitUntil(host, () => slime.Health.CurrentHealth < 80f, 2f);
            // With damage fixed at 15, 80 health drops to 65. The arrow is deactivated on impact.
            Assert.Equal(65f, slime.Health.CurrentHealth);
            Assert.False(arrow.gameObject.activeSelf);
            // Exactly one impact effect is active, placed near the health component's hit point.
            ImpactFX impact = Assert.Single(Active<ImpactFX>());
            Assert.True(Vector3.Distance(impact.transform.position, slime.Health.HitPoint.position) < 0.5f);

            // A further 2.5 s ends the cooldown, which clears the overlay to alpha 0 and empties
            // the text.
            host.Wait(2.5f);
            Assert.Equal(0f, slot.cooldownGroup.alpha);
            Assert.Equal(string.Empty, slot.cooldownText.text);
        }

        [Fact]
        public void BowRopeSnapsToTheHandThenWobblesBack()
        {
            var host = new DemoHost();
            host.Scene.PlayerCustomizer.SetClass(host.Scene.Archer);
            // One frame lets the class change take effect before the hand's children are searched.
            host.Frame();
            Transform hand = host.Scene.Player.transform.Find("RightHand");
            // Only the active rope_middle under the right hand is taken, since the search also
            // returns inactive ones.
            Transform rope = hand.GetComponentsInChildren<Transform>().First(t => t.name == "rope_middle" && t.gameObject.activeInHierarchy);
            Transform bow = rope.parent;
            Vector3 rest = rope.localPosition;

            // The tap immediately moves the rope onto the hand at zero local offset.
            host.Tap("f");
            Assert.Same(hand, rope.parent);
            Assert.Equal(Vector3.zero, rope.localPosition);

            host.Wait(0.5f);
            Assert.Same(bow, rope.parent);
            float wobble = 0f;
            // The largest z offset from rest is tracked over 30 frames; it must exceed 0.02 to
            // show a wobble after the rope returns to the bow.
            for (int i = 0; i < 30; i++)
            {
                host.Frame();
                wobble = Mathf.Max(wobble, Mathf.Abs(rope.localPosition.z - rest.z));
            }
            Assert.True(wobble > 0.02f);

            host.Wait(0.7f); // the attack's end returns it and wobbles once more
            Assert.Equal(rest, rope.localPosition);
        }

        /// <summary>
        /// Reads the private currentState through SceneKit and returns its type name, or null when
        /// there is no state.
        /// </summary>
        internal static string StateOf(GameObject character) =>
            SceneKit.Get<ICharacterState>(character.GetComponent<CharacterStateMachine>(), "currentState")?.GetType().Name;

        /// <summary>
        /// Maps the target's world x and z to a ground click; clicks defaults to 1.
        /// </summary>
        private static void ClickOn(DemoHost host, Component target, int clicks = 1) =>
            host.ClickAt(target.transform.position.x, target.transform.position.z, clicks);

        private static void WaitUntil(DemoHost host, Func<bool> condition, float seconds)
        {
            // The loop stops as soon as the condition holds, or after about seconds / FrameTime
            // frames. The condition is checked once more so a timeout fails with the message.
            for (float t = 0f; t < seconds && !condition(); t += DemoHost.FrameTime) host.Frame();
            Assert.True(condition(), "not reached in " + seconds + " s");
        }

        /// <summary>
        /// Zero crit chance and equal min and max damage make every hit deal exactly the given
        /// amount.
        /// </summary>
        private static void FixDamage(WeaponClassData weaponClass, float damage)
        {
            SceneKit.Set(weaponClass, "critChance", 0f);
            SceneKit.Set(weaponClass, "minDamage", damage);
            SceneKit.Set(weaponClass, "maxDamage", damage);
        }

        /// <summary>
        /// FindObjectsByType skips inactive objects by default, so only live projectiles and
        /// effects are returned, in no set order.
        /// </summary>
        private static T[] Active<T>() where T : UnityEngine.Object =>
            UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None);

        /// <summary>
        /// Finds the named child of the UI object and returns its text.
        /// </summary>
        private static string Text(Component ui, string name) => ui.transform.Find(name).GetComponent<TMP_Text>().text;

        /// <summary>
        /// Reads the renderer's own property block rather than its shared material, so only
        /// per-renderer overrides such as the hit flash show up.
        /// </summary>
        private static Color Emission(Renderer renderer)
        {
            var block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(block);
            return block.GetColor(Shader.PropertyToID("_EmissionColor"));
        }
    }
}
