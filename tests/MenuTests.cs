/*
 * xUnit tests that drive a DemoHost scene through clicks on named UI objects, key taps, mouse
 * drags and timed waits. They then read back the player's active child objects, renderer material
 * names and UI text to check the hero menu, NPC mode, the body visibility menu, the preview camera
 * and the player's facial expressions. Each test builds its own DemoHost. The helpers at the end
 * turn scene state into comparable strings. Shows lists active children in ordinal name order,
 * Material reads a shared material name, and Face parses the number after the first underscore of
 * the male face material.
 */
using System;
using System.IO;
using System.Linq;
using CuteRPGPack.Demo;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace CuteRPGPack.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Path under the player of the weapon holder whose active children Shows lists as the
        /// equipped weapon models.
        /// </summary>
        private const string Weapons = "RightHand/Weapons";

        // --- Player expressions ---------------------------------

        [Fact]
        public void PlayerFaceFollowsLevelUpDamageDeathRespawnAndCombat()
        {
            // Face reads the male face material, so these checks rely on the default male hero
            // being shown.
            var host = new DemoHost();
            var health = host.Scene.Player.GetComponent<CharacterHealthSystem>();
            Assert.Equal(20, Face(host));           // the starting class raises OnLevelUp: level-up face
            // A wait of 3.1 s outlasts the level-up face shown at construction.
            host.Wait(3.1f);
            Assert.Equal(2, Face(host));            // then the default face

            health.TakeDamage(10f);                 // as a monster's hit
            // A hit may pick any of several hurt faces, so each of them is accepted.
            Assert.Contains(Face(host), new[] { 3, 5, 6, 10, 11 });
            health.TakeDamage(75f);                 // 15 of 100 left: dizzy
            Assert.Equal(18, Face(host));
            // 500 exceeds the 15 left and kills the player, and one Frame lets the death take
            // effect before the KO face is read.
            health.TakeDamage(500f);
            host.Frame();
            Assert.Equal(17, Face(host));           // KO, eyes hidden
            Assert.DoesNotContain("MaleEyes", Shows(host, "Male"));

            // A wait of 5.5 s covers the respawn countdown, which the respawn test in MonsterTests
            // shows ticking from 5 down to 1.
            host.Wait(5.5f);
            Assert.Equal(2, Face(host));            // respawned
            Assert.Contains("MaleEyes", Shows(host, "Male"));
            // Clicking the ground at the first monster's x and z makes it the player's target.
            Vector3 slime = host.Scene.Monsters[0].transform.position;
            host.ClickAt(slime.x, slime.z);
            Assert.Equal(9, Face(host));            // a target: combat face
        }

        [Fact]
        public void LevelUpFaceOutranksDamageAndLowEnergyMakesDizzy()
        {
            var host = new DemoHost();
            // A hit taken while the level-up face from construction is still up leaves face 20, so
            // the level-up face takes priority over damage.
            host.Scene.Player.GetComponent<CharacterHealthSystem>().TakeDamage(10f);
            Assert.Equal(20, Face(host));
            host.Wait(3.1f);
            // With no damage taken, spending 85 of the energy alone is expected to bring up the
            // dizzy face. 2.1 s later the face is back to the default.
            host.Scene.Player.GetComponent<CharacterEnergySystem>().UseEnergy(85f);
            Assert.Equal(18, Face(host));
            host.Wait(2.1f);
            Assert.Equal(2, Face(host));
        }

        [Fact]
        public void IdleChatterShowsAnIdleFaceThenTheDefaultAgain()
        {
            var host = new DemoHost();
            host.Wait(3.1f);
            int[] idle = { 7, 8, 14, 15, 16, 20 };
            // At most 60 × 20 = 1200 frames, which is 20 s at the 60 frames a second the
            // MonsterTests helper implies, stopping as soon as an idle face appears.
            for (int i = 0; i < 60 * 20 && !idle.Contains(Face(host)); i++) host.Frame();
            Assert.Contains(Face(host), idle);
            host.Wait(3.1f);
            Assert.Equal(2, Face(host));
        }

        // --- Hero menu -------------------------------------------

        [Fact]
        public void HeroMenuClicksChangeTheModel()
        {
            var host = new DemoHost();
            // The starting look is a male warrior in heavy armor level 1, with sword and shield
            // level 1.
            Assert.Equal("MaleBeard_0 MaleBody_0 MaleEyes MaleFace MaleHair_0 MaleHeavyArmor_1", Shows(host, "Male"));
            Assert.Equal("Shield_1 Sword_1", Shows(host, Weapons));

            // Names are clicked in order. First the archer class, then weapon and armor level
            // down, where stepping below the lowest wraps to the highest, and then the color,
            // hair, beard and eye arrows.
            Click(host, "ArcherIcon", "WeaponLevelArrowL", "ArmorLevelArrowL", "ColorArrowR", "HairArrowL", "BeardArrowR", "EyeArrowR");
            Assert.Same(host.Scene.Archer, host.Scene.Player.GetComponent<WeaponClassProvider>().Current);
            Assert.Equal("Bow_4", Shows(host, Weapons));            // arrows wrap
            Assert.Equal("MaleBeard_1 MaleBody_1 MaleEyes MaleFace MaleHair_2 MaleLightArmor_3", Shows(host, "Male"));
            Assert.Equal("3 2", Text("ArmorLevelText") + " " + Text("WeaponLevelText"));   // two weapons a level
            Assert.Equal("Eye_Green", Material(host, "Male/MaleEyes"));
            // Full alpha marks the eye arrows as usable, in contrast with the dimmed 0.3 checked
            // below.
            Assert.Equal(1f, Icon("EyeArrowR").color.a);

            Click(host, "ExpressionArrowL", "ExpressionArrowL");    // level-up face (index 19) to 17 Dizzy
            Assert.Equal(18, Face(host));
            Assert.Equal(0.3f, Icon("EyeArrowR").color.a, 3);      // eyes hidden: eye arrows dimmed

            // Hair and beard are hidden and the gender arrow switches to the female model. It
            // keeps body, armor type and level, and the dizzy face still hides the eyes.
            Click(host, "HairToggle", "BeardToggle", "GenderArrow");
            // Once the female model is shown, no male child stays active.
            Assert.Equal("", Shows(host, "Male"));
            Assert.Equal("FemaleBody_1 FemaleFace FemaleLightArmor_3", Shows(host, "Female"));

            // Choosing robe armor swaps only the armor and leaves the bow in place.
            host.Click("RobeIcon");
            Assert.Equal("FemaleBody_1 FemaleFace FemaleRobe_3", Shows(host, "Female"));
            Assert.Equal("Bow_4", Shows(host, Weapons));

            host.Click("WarriorIcon");              // the class's suggested armor ...
            Assert.Equal(ArmorType.HeavyArmor, host.Scene.PlayerCustomizer.CurrentArmorType);
            host.Click("ArcherIcon");               // ... until one was picked for the class (Robe above)
            Assert.Equal(ArmorType.HeavyArmor, host.Scene.PlayerCustomizer.CurrentArmorType);

            // The backdrop toggle deactivates the PreviewBackdrop object found under the preview
            // camera.
            host.Click("BackdropToggle");
            Assert.False(host.Scene.PreviewCamera.previewCamera.transform.Find("PreviewBackdrop").gameObject.activeSelf);
        }

        [Fact]
        public void NpcModeShowsOneNpcAndLeavingItRestoresTheHero()
        {
            var host = new DemoHost();
            // A hair change gives the hero a non-default look, so the restore check below proves
            // the look was kept and not reset.
            host.Click("HairArrowR");
            string hero = Shows(host, "Male") + " | " + Shows(host, Weapons);
            host.Click("NpcArrowL");
            Assert.Equal("NPC_Elder", Shows(host, "", "NPC"));   // wrapped from the first
            // In NPC mode both the hero's male children and the weapons are hidden.
            Assert.Equal("", Shows(host, "Male") + Shows(host, Weapons));
            // Leaving NPC mode must rebuild exactly the string captured before entering it.
            host.Click("NpcToggle");
            Assert.Equal(hero, Shows(host, "Male") + " | " + Shows(host, Weapons));
            Assert.Equal("", Shows(host, "", "NPC"));

            // The right arrow enters NPC mode again, this time with another NPC.
            host.Click("NpcArrowR");
            Assert.Equal("NPC_Merchant", Shows(host, "", "NPC"));
            host.Click("WeaponLevelArrowR");                     // a weapon arrow leaves NPC mode
            // The weapon level steps from 1 to 2 as the hero returns.
            Assert.Equal("Shield_2 Sword_2", Shows(host, Weapons));
            Assert.False(host.Scene.PlayerCustomizer.IsNPCMode);
        }

        // --- CharacterCustomizer rules -----------------------------------

        [Fact]
        public void NextPrevWrapAndSetIndexClamps()
        {
            var host = new DemoHost();
            CharacterCustomizer c = host.Scene.PlayerCustomizer;
            // Index 19 is the last expression (suffix 20), so NextExpression wraps to index 0,
            // which is suffix 1.
            c.SetExpressionIndex(19);
            c.NextExpression();
            Assert.Equal(1, Face(host));
            // PrevBody from body 0 wraps to the last body, MaleBody_2.
            c.PrevBody();
            Assert.Contains("MaleBody_2", Shows(host, "Male"));

            // Out-of-range values clamp to the nearest end. Weapon 99 becomes Sword_4, hair -5
            // becomes hair 0, armor 99 becomes level 3, expression 99 becomes index 19 (suffix
            // 20), and eye color 99 becomes the last color, Eye_Red.
            c.SetWeaponIndexClamped(99);
            c.SetHairIndex(-5);
            c.SetArmorLevel(99);
            c.SetExpressionIndex(99);
            c.SetEyeColorIndex(99);
            Assert.Equal("Shield_4 Sword_4", Shows(host, Weapons));
            Assert.Equal("MaleBeard_0 MaleBody_2 MaleEyes MaleFace MaleHair_0 MaleHeavyArmor_3", Shows(host, "Male"));
            Assert.Equal(20, Face(host));
            Assert.Equal("Eye_Red", Material(host, "Male/MaleEyes"));
        }

        /// <summary>
        /// Each row gives a face suffix, the material it should select and whether that face hides
        /// the eyes.
        /// </summary>
        [Theory]
        [InlineData(17, "Face_17_KO", true)]
        [InlineData(18, "Face_18_Dizzy", true)]
        [InlineData(16, "Face_16_Sleepy", true)]
        [InlineData(1, "Face_1_Idle", false)]
        public void ExpressionSuffixIsIndexPlusOneAndExceptionFacesHideTheEyes(int suffix, string face, bool eyesHidden)
        {
            var host = new DemoHost();
            CharacterCustomizer c = host.Scene.PlayerCustomizer;
            // The face is set by index (suffix minus one), reset to index 0, and then set again by
            // suffix. Both routes must give the same material.
            c.SetExpressionIndex(suffix - 1);
            Assert.Equal(face, Material(host, "Male/MaleFace"));
            c.SetExpressionIndex(0);
            c.SetExpressionBySuffix(suffix);
            Assert.Equal(face, Material(host, "Male/MaleFace"));
            Assert.Equal(eyesHidden, c.IsExceptionExpression);
            Assert.Equal(eyesHidden, !Shows(host, "Male").Contains("MaleEyes"));
        }

        [Fact]
        public void ArmorSoundOnlyForARealArmorOrGenderChange()
        {
            var host = new DemoHost();
            // Six clicks are traced here. Heavy armor is already worn, so it makes no sound; the
            // level up makes one; light armor makes one; light armor again is no change; gender
            // makes one; hair is not armor. That adds up to the three expected sounds.
            string log = TestKit.Capture(() =>
            {
                foreach (string name in new[] { "HeavyArmorIcon", "ArmorLevelArrowR", "LightArmorIcon", "LightArmorIcon", "GenderArrow", "HairArrowR" })
                {
                    host.Click(name);
                    host.Wait(0.25f);               // equip sounds closer than 0.2 s are one sound
                }
            });
            // Only whole lines naming the player's armor_equip sound are counted.
            Assert.Equal(3, log.Split('\n').Count(l => l.Trim() == "[Audio] Player: armor_equip"));
        }

        [Fact]
        public void GenderToggleKeepsTheChosenOptions()
        {
            var host = new DemoHost();
            CharacterCustomizer c = host.Scene.PlayerCustomizer;
            // These options are set on the male model before the gender is toggled.
            c.SetHairIndex(2);
            c.SetBeardIndex(2);                     // the female model has no beards
            c.NextBody();
            c.SetWeaponIndexClamped(2);
            c.SetArmorType(ArmorType.LightArmor);
            c.SetArmorLevel(3);
            c.SetExpressionIndex(4);
            c.SetEyeColorIndex(2);

            // The female model takes over the same hair, body, armor, expression and eye color
            // indices. Expression index 4 is suffix 5 (Face_5_Angry), eye color index 2 is
            // Eye_Brown, and weapon index 2 is level 3.
            c.ToggleGender();
            Assert.Equal("FemaleBody_1 FemaleEyes FemaleFace FemaleHair_2 FemaleLightArmor_3", Shows(host, "Female"));
            Assert.Equal("Face_5_Angry Eye_Brown", Material(host, "Female/FemaleFace") + " " + Material(host, "Female/FemaleEyes"));
            Assert.Equal("Shield_3 Sword_3", Shows(host, Weapons));
            // Toggling back shows MaleBeard_2 again, so the beard index survived a model that has
            // no beards.
            c.ToggleGender();
            Assert.Equal("MaleBeard_2 MaleBody_1 MaleEyes MaleFace MaleHair_2 MaleLightArmor_3", Shows(host, "Male"));
        }

        [Fact]
        public void SetClassHandsTheClassOnToTheProvider()
        {
            var host = new DemoHost();
            CharacterCustomizer c = host.Scene.PlayerCustomizer;
            // NextWeapon moves to the second weapon. Staff_1 after SetClass shows that this index
            // is not carried over to the mage.
            c.NextWeapon();
            c.SetClass(host.Scene.Mage);
            // One frame lets the provider and the HUD pick up the new class.
            host.Frame();
            Assert.Same(host.Scene.Mage, host.Scene.Player.GetComponent<WeaponClassProvider>().Current);
            Assert.Equal("Staff_1", Shows(host, Weapons));
            var hud = new StringWriter();
            // Show writes the HUD text into the writer, which is then searched for the mage's
            // attack range, level and name.
            host.Show(hud);
            Assert.Contains("AttackText=12 - 22 | LevelText=1 | NameText=Mage_Spark", hud.ToString());

            c.SetClass(host.Scene.Archer);
            c.NextWeapon();
            // Reads the private _ropeMiddleJoint field of the bow's BowRopeHandler. Its parent
            // must be the newly shown Bow_2, so the rope follows weapon changes.
            var rope = SceneKit.Get<Transform>(host.Scene.Player.GetComponentInChildren<BowRopeHandler>(), "_ropeMiddleJoint");
            Assert.Equal("Bow_2", rope.parent.name);
            // Each hunter in the scene must also end up with a current class.
            Assert.All(host.Scene.Hunters, h => Assert.NotNull(h.GetComponent<WeaponClassProvider>().Current));
        }

        // --- Body visibility menu --------------------------------

        [Fact]
        public void BodyMenuFadesInHidesTheHeadThroughArmorChangesAndCloses()
        {
            var host = new DemoHost();
            var hero = host.Scene.HeroMenu.GetComponent<CanvasGroup>();
            var body = host.Scene.BodyVisibility.GetComponent<CanvasGroup>();
            // The body visibility menu starts fully transparent.
            Assert.Equal(0f, body.alpha);
            host.Click("BodyIcon");
            // Just after the click the fade is still under way, so alpha lies strictly between the
            // ends.
            Assert.InRange(body.alpha, 0.01f, 0.99f);
            host.Wait(0.3f);
            // After 0.3 s the hero menu is hidden and the body menu is fully shown and
            // interactable.
            Assert.Equal((0f, 1f, true), (hero.alpha, body.alpha, body.interactable));

            // Hiding the head leaves the other six armor parts active.
            host.Click("BodyPart_Head");
            Assert.Equal("HeavyArmor1_Arm HeavyArmor1_Belly HeavyArmor1_Chest HeavyArmor1_Foot HeavyArmor1_Hands HeavyArmor1_Legs",
                Shows(host, "Male/MaleHeavyArmor_1"));
            Click(host, "ArmorLevelArrowR", "RobeIcon", "GenderArrow");   // the part stays hidden
            Assert.Equal("Robe2_Arm Robe2_Belly Robe2_Chest Robe2_Foot Robe2_Hands Robe2_Legs", Shows(host, "Female/FemaleRobe_2"));
            // A second click on the head shows it again, on the robe now worn.
            host.Click("BodyPart_Head");
            Assert.Contains("Robe2_Head", Shows(host, "Female/FemaleRobe_2"));

            // The exit reverses the fade: the hero menu comes back and the body menu is no longer
            // interactable.
            host.Click("BodyMenuExit");
            host.Wait(0.3f);
            Assert.Equal((1f, 0f, false), (hero.alpha, body.alpha, body.interactable));
        }

        // --- Preview camera --------------------------------------

        [Fact]
        public void ETogglesThePreviewWhereDragOrbitsPansAndScrollZooms()
        {
            var host = new DemoHost();
            CharacterPreviewCamera preview = host.Scene.PreviewCamera;
            Transform cam = preview.previewCamera.transform;
            // Tapping e opens the preview. The main camera turns off, the preview camera and its
            // raw image turn on, and the raw image shows the camera's target RenderTexture.
            host.Tap("e");
            host.Wait(0.3f);
            Assert.False(host.Scene.MainCamera.gameObject.activeSelf);
            Assert.True(cam.gameObject.activeSelf && preview.rawImage.enabled && preview.menuCanvasGroup.alpha == 1f);
            Assert.Same(preview.previewCamera.targetTexture, Assert.IsType<RenderTexture>(preview.rawImage.texture));
            // Holding w for 0.3 s must not move the player from the origin while the preview
            // blocks input.
            host.Keyboard.Press("w");
            host.Wait(0.3f);
            host.Keyboard.Release("w");
            Assert.True(Flat(host.Scene.Player.transform.position).magnitude < 0.01f);   // input blocked

            // A 100 px horizontal left drag orbits 40 degrees around the player, which is 0.4
            // degrees per pixel here.
            host.Drag(100f, 0f, MouseButton.Left);
            Assert.Equal(40f, Mathf.Atan2(-cam.position.x, -cam.position.z) * Mathf.Rad2Deg, 0);   // round the player at 0
            float pitch = cam.forward.y;
            // After a 100 px vertical middle drag and 0.5 s, forward.y must have dropped by more
            // than 0.05.
            host.Drag(0f, 100f, MouseButton.Middle);
            host.Wait(0.5f);
            Assert.True(cam.forward.y < pitch - 0.05f);
            // One scroll step brings the camera to 1.45–1.55 m from the player on the ground
            // plane.
            host.Scroll(1f);
            Assert.InRange(Flat(cam.position).magnitude, 1.45f, 1.55f);

            // A second e closes the preview, restores the main camera and unblocks input.
            host.Tap("e");
            host.Wait(0.3f);
            Assert.True(host.Scene.MainCamera.gameObject.activeSelf);
            Assert.False(cam.gameObject.activeSelf || preview.rawImage.enabled);
            Assert.False(host.Scene.Player.GetComponent<PlayerInputHandler>().IsBlocked);
        }

        [Fact]
        public void DragAndScrollOutsideThePreviewLeaveTheCamera()
        {
            var host = new DemoHost();
            Transform cam = host.Scene.PreviewCamera.previewCamera.transform;
            host.Tap("e");
            host.Mouse.SetPosition(new Vector2(300f, 540f));    // over the hero menu
            host.Frame();
            // Press, move plus scroll, and release arrive in separate frames, as a real drag
            // would.
            Vector3 before = cam.position;
            host.Mouse.Press(MouseButton.Left);
            host.Frame();
            host.Mouse.AddDelta(new Vector2(100f, 0f));
            host.Mouse.AddScroll(1f);
            host.Frame();
            host.Mouse.Release(MouseButton.Left);
            host.Wait(0.3f);
            // Neither the drag nor the scroll over the menu may move the preview camera.
            Assert.Equal(before, cam.position);
        }

        // --- UI feedback and sounds ------------------------------

        [Fact]
        public void IconFeedbackAndUiSounds()
        {
            var host = new DemoHost();
            GameObject archer = GameObject.Find("ArcherIcon");
            // Pointer events are sent straight to the icon through ExecuteEvents, with no raycast
            // by the event system.
            ExecuteEvents.Execute(archer, new PointerEventData(), ExecuteEvents.pointerEnterHandler);
            host.Wait(0.3f);
            Assert.True(archer.transform.localScale.x > 1.08f);     // hover grows
            ExecuteEvents.Execute(archer, new PointerEventData(), ExecuteEvents.pointerDownHandler);
            host.Wait(0.3f);
            Assert.True(archer.transform.localScale.x < 0.92f);     // press shrinks

            // A full click through the host logs both the hover sound and the click sound.
            string log = TestKit.Capture(() => host.Click("ArcherIcon"));
            Assert.Contains("[Audio] UIAudio: ui_hover", log);
            Assert.Contains("[Audio] UIAudio: ui_click", log);
            host.Wait(1f);
            // After the wait, the archer's armor, light armor, is current, which shows the click
            // handler ran.
            Assert.Equal(ArmorType.LightArmor, host.Scene.PlayerCustomizer.CurrentArmorType);   // the click ran
            // Colors are compared as strings, so float noise below the printed precision does not
            // fail the check.
            Assert.Equal(new Color(1f, 0.82f, 0.18f, 1f).ToString(), Icon("ArcherIcon").color.ToString());   // selected
            Assert.Equal(Color.white.ToString(), Icon("WarriorIcon").color.ToString());
        }

        // --- Helpers -----------------------------------------------------

        /// <summary>The active children of a player object, sorted by name, as the demo's `show` lists them.</summary>
        private static string Shows(DemoHost host, string path, string prefix = "")
        {
            // An empty path means the player root itself; otherwise Find resolves a
            // slash-separated child path.
            Transform parent = path == "" ? host.Scene.Player.transform : host.Scene.Player.transform.Find(path);
            // Ordinal sorting keeps the order fixed across cultures, so MaleBeard_0 comes before
            // MaleBody_0. A non-empty prefix keeps only matching children, such as NPC_.
            return string.Join(" ", parent.Cast<Transform>().Where(t => t.gameObject.activeInHierarchy && t.name.StartsWith(prefix))
                .Select(t => t.name).OrderBy(n => n, StringComparer.Ordinal));
        }

        private static void Click(DemoHost host, params string[] names)
        {
            foreach (string name in names) host.Click(name);
        }

        /// <summary>
        /// Name of the shared material on the renderer found at the given path under the player.
        /// </summary>
        private static string Material(DemoHost host, string path) =>
            host.Scene.Player.transform.Find(path).GetComponent<Renderer>().sharedMaterial.name;

        // The male face's expression suffix (Face_17_KO → 17)
        private static int Face(DemoHost host) => int.Parse(Material(host, "Male/MaleFace").Split('_')[1]);

        /// <summary>
        /// Searches the whole scene by name, not only under the player.
        /// </summary>
        private static Image Icon(string name) => GameObject.Find(name).GetComponent<Image>();

        private static string Text(string name) => GameObject.Find(name).GetComponent<TMP_Text>().text;

        /// <summary>
        /// Drops the height so that distances are measured on the ground plane.
        /// </summary>
        private static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);
    }
}
