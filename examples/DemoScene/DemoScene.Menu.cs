/*
 * Builds the character menu on the HUD canvas: a preview camera rendering into a masked image, the
 * hero customization panel, and a body-visibility panel occupying the same rectangle. Controllers
 * are wired through SceneKit's Set by private field name. Icons are placed by pixel offsets from
 * their panel, and the arrow rows are laid out by RowY. It reads Player, PlayerCustomizer,
 * MainCamera, Canvas and the three classes, so those must already be built.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static CuteRPGPack.Demo.SceneKit;

namespace CuteRPGPack.Demo
{
    public partial class DemoScene
    {
        public HeroMenuController HeroMenu;
        public BodyVisibilityController BodyVisibility;
        public CharacterPreviewCamera PreviewCamera;
        public UIAudioHandler UiAudio;

        /// <summary>
        /// The character menu E opens (CharacterPreviewCamera fades its group in): the preview image on the right,
        /// the hero menu on the left and the body visibility menu in its place; the link buttons stay on screen.
        /// As in BuildUi, a local position is pixels from the parent; every clickable image has its own name.
        /// </summary>
        private void BuildMenu()
        {
            UiAudio = Add<UIAudioHandler>(Obj("UIAudio"), ("hoverClip", Sound("ui_hover")), ("clickClip", Sound("ui_click")));

            // A full 1920 by 1080 rectangle at the canvas origin. Its CanvasGroup, added below, is
            // the group the preview camera fades.
            RectTransform menu = Ui<RectTransform>("CharacterMenu", Canvas.transform, 0, 0, 1920, 1080);
            // Covers the right side of the screen, 720 by 900 centred at (1440, 540). The preview
            // image fills it.
            Image mask = MenuIcon("PreviewMask", menu, 1440, 540, 720, 900);
            // The preview camera gets its own object, separate from the menu hierarchy.
            var previewCamera = Obj("PreviewCamera").AddComponent<Camera>();
            PreviewCamera = Add<CharacterPreviewCamera>(menu.gameObject,
                ("previewCamera", previewCamera),
                ("rawImage", Ui<RawImage>("PreviewImage", mask.transform, 0, 0, 720, 900)),
                ("maskImage", mask),
                ("menuCanvasGroup", menu.gameObject.AddComponent<CanvasGroup>()),
                ("followTarget", Player.transform),
                ("playerInputHandler", Player.GetComponent<PlayerInputHandler>()),
                ("mainCamera", MainCamera));
            // The backdrop is a child of the preview camera, 6 units ahead, so it stays in frame
            // as the camera moves.
            GameObject backdrop = Visual("PreviewBackdrop", previewCamera.transform).gameObject;
            backdrop.transform.localPosition = new Vector3(0f, 0f, 6f);

            // Hero menu: class and armor type icons, then one row per arrow pair, then gender and the bottom icons
            Image hero = MenuIcon("HeroMenu", menu, 300, 540, 520, 1000);
            HeroMenu = Add<HeroMenuController>(hero.gameObject,
                ("customizer", PlayerCustomizer),
                ("startingClass", Warrior),
                ("startingArmorType", ArmorType.HeavyArmor),
                ("startingGender", CharacterGender.Male));

            var classIcons = new List<ClassEntry>();
            // Three class icons, 120 px apart on the row at y 440.
            foreach (var (data, name, x) in new[] { (Warrior, "WarriorIcon", -120f), (Archer, "ArcherIcon", 0f), (Mage, "MageIcon", 120f) })
            {
                classIcons.Add(new ClassEntry { icon = MenuIcon(name, hero.transform, x, 440), classData = data });
            }
            Set(HeroMenu, "classes", classIcons);

            foreach (ArmorType type in Enum.GetValues(typeof(ArmorType)))
            {
                string name = type + "Icon";
                // The field name is the enum name plus Icon, with a lowercase first letter, e.g.
                // LightArmor becomes lightArmorIcon. x steps 120 px per enum value, starting at
                // -120.
                Set(HeroMenu, char.ToLower(name[0]) + name.Substring(1), MenuIcon(name, hero.transform, -120 + 120 * (int)type, 360));
            }

            var rows = new (string name, string left, string right)[]
            {
                ("WeaponLevel", "weaponLevelLArrow", "weaponLevelRArrow"),
                ("ArmorLevel", "protectorLevelLArrow", "protectorLevelRArrow"),
                ("Color", "colorChangeArrowL", "colorChangeArrowR"),
                ("Hair", "hairChangeArrowL", "hairChangeArrowR"),
                ("Beard", "beardChangeArrowL", "beardChangeArrowR"),
                ("Expression", "expressionChangeArrowL", "expressionChangeArrowR"),
                ("Eye", "eyeChangeArrowL", "eyeChangeArrowR"),
                ("Npc", "npcChangeArrowL", "npcChangeArrowR"),
            };
            // Rows are 70 px apart going down from y 280 by table index: WeaponLevel at 280, Hair
            // at 70, Npc at -210. A name missing from the table would get index -1 and y 350.
            float RowY(string row) => 280 - 70 * Array.FindIndex(rows, r => r.name == row);
            foreach (var row in rows)
            {
                // Arrows sit 180 px left and right of the row centre, 48 px square, and are named
                // e.g. HairArrowL.
                Set(HeroMenu, row.left, MenuIcon(row.name + "ArrowL", hero.transform, -180, RowY(row.name), 48, 48));
                Set(HeroMenu, row.right, MenuIcon(row.name + "ArrowR", hero.transform, 180, RowY(row.name), 48, 48));
            }

            // The frame and the text overlap at the row centre, between that row's arrows.
            LevelColorDisplay LevelDisplay(string row, int groupSize) => new LevelColorDisplay
            {
                coloredImages = new[] { MenuIcon(row + "Frame", hero.transform, 0, RowY(row), 120, 56) },
                text = Ui<TextMeshProUGUI>(row + "Text", hero.transform, 0, RowY(row), 120, 56),
                groupSize = groupSize
            };
            // Group sizes differ: 2 for weapon levels, 1 for armor levels.
            Set(HeroMenu, "weaponLevelDisplay", LevelDisplay("WeaponLevel", 2));
            Set(HeroMenu, "protectorLevelDisplay", LevelDisplay("ArmorLevel", 1));

            // Toggle icons also sit at their row's centre.
            ToggleableSection Section(string row, bool startActive) => new ToggleableSection
            {
                icon = MenuIcon(row + "Toggle", hero.transform, 0, RowY(row)),
                startActive = startActive
            };
            Set(HeroMenu, "hairSection", Section("Hair", true));
            Set(HeroMenu, "beardSection", Section("Beard", true));
            // The NPC section starts inactive, while hair and beard start active.
            Set(HeroMenu, "npcSection", Section("Npc", false));

            Set(HeroMenu, "genderChangeArrow", MenuIcon("GenderArrow", hero.transform, 180, -280, 48, 48));
            // The hero panel image itself is coloured along with the gender badge.
            Set(HeroMenu, "genderColoredImages", new[] { MenuIcon("GenderBadge", hero.transform, 0, -280), hero });

            Set(HeroMenu, "extraSections", new List<ExtraToggleSection>
            {
                new ExtraToggleSection { icon = MenuIcon("BackdropToggle", hero.transform, 0, -410), targetObject = backdrop }
            });
            Set(HeroMenu, "classArmorSuggestions", new List<ClassArmorSuggestion>
            {
                new ClassArmorSuggestion { classData = Warrior, suggestedArmorType = ArmorType.HeavyArmor },
                new ClassArmorSuggestion { classData = Archer, suggestedArmorType = ArmorType.LightArmor },
                new ClassArmorSuggestion { classData = Mage, suggestedArmorType = ArmorType.Robe },
            });

            // The save button saves from the Player root.
            Image save = MenuIcon("SaveButton", hero.transform, 120, -410);
            Add<PrefabSaver>(save.gameObject, ("saveButton", save), ("characterRoot", Player));

            // Body visibility menu: opened by the body icon, in the hero menu's place
            Image body = MenuIcon("BodyMenu", menu, 300, 540, 520, 1000);
            // One entry per BodyParts name, 100 px apart going down from y 360, e.g. Head at 360
            // and Hands at -240. partSuffix is the same name the armor part objects end with in
            // BuildCustomizer.
            var parts = new List<BodyPartEntry>();
            for (int i = 0; i < BodyParts.Length; i++)
            {
                parts.Add(new BodyPartEntry { icon = MenuIcon("BodyPart_" + BodyParts[i], body.transform, 0, 360 - 100 * i), partSuffix = BodyParts[i] });
            }
            // Both panels get a CanvasGroup here for the controller to switch between. The body
            // icon sits on the hero panel and the exit button on the body panel.
            BodyVisibility = Add<BodyVisibilityController>(body.gameObject,
                ("menu1CanvasGroup", hero.gameObject.AddComponent<CanvasGroup>()),
                ("bodyVisibilityMenuCanvasGroup", body.gameObject.AddComponent<CanvasGroup>()),
                ("bodyIcon", MenuIcon("BodyIcon", hero.transform, -120, -410)),
                ("exitButton", MenuIcon("BodyMenuExit", body.transform, 180, 440, 48, 48)),
                ("customizer", PlayerCustomizer),
                ("bodyParts", parts));

            // Link buttons, top right, outside the menu
            MenuIcon("OpenURLButton", Canvas.transform, 1780, 1040).gameObject.AddComponent<OpenURLButton>();
            // The link buttons are children of Canvas rather than the menu, so the menu's
            // CanvasGroup does not fade them.
            MenuIcon("DiscordButton", Canvas.transform, 1860, 1040).gameObject.AddComponent<DiscordButton>();
        }

        private static Image MenuIcon(string name, Transform parent, float x, float y, float w = 64f, float h = 64f)
        {
            // Every icon gets its own sprite carrying the icon's name.
            Image image = Ui<Image>(name, parent, x, y, w, h);
            image.sprite = new Sprite { name = name };
            return image;
        }
    }
}
