/*
 * Builds the screen-space HUD on a new Canvas: player stats and level panels, the monster title
 * and a four-slot skill bar. It then adds a world-space canvas for damage numbers, plus the fog,
 * sky and screenshot objects. Three local helpers make named rectangles, labels and ten-segment
 * bars. Each HUD script receives its parts through SceneKit's Add field list. BuildMenu later
 * parents its menu to this Canvas.
 */
using My.DemoScene;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static CuteRPGPack.Demo.SceneKit;

namespace CuteRPGPack.Demo
{
    public partial class DemoScene
    {
        public PlayerStatsUI StatsUi;
        public LevelUI LevelUi;
        public MonsterTitleUI MonsterTitle;
        public SkillBarUI SkillBar;
        public DamageNumberSpawner DamageNumbers;
        public DynamicFogController Fog;
        public SkyRotator Sky;
        public ScreenshotAndTimeHandler ScreenshotHandler;

        /// <summary>
        /// The screen-space HUD (player stats, level, monster title, skill bar), the damage numbers and the ambience
        /// objects. On the overlay canvas a local position is pixels from the parent (origin bottom left).
        /// </summary>
        private void BuildUi()
        {
            Canvas = Add<Canvas>(Obj("Canvas"));
            Transform hud = Canvas.transform;

            // Rectangles default to 160 by 30 px.
            GameObject Rect(string name, Transform parent, float x, float y, float width = 160f, float height = 30f)
                => Ui<RectTransform>(name, parent, x, y, width, height).gameObject;

            TMP_Text Label(string name, Transform parent, float x, float y)
                => Add<TextMeshProUGUI>(Rect(name, parent, x, y));

            // Segmented bar: the parent's children Bar1..Bar10, each an Image whose alpha the HUD script sets.
            Transform Bars(string name, Transform parent, float x, float y, Color color)
            {
                // Ten 20 px segments spaced 22 px apart inside a 220 px parent, from Bar1 at x 0
                // to Bar10 at x 198.
                Transform bars = Rect(name, parent, x, y, 220f, 12f).transform;
                for (int i = 0; i < 10; i++)
                {
                    Add<Image>(Rect("Bar" + (i + 1), bars, i * 22f, 0f, 20f, 12f), ("color", color));
                }
                return bars;
            }

            Transform stats = Rect("PlayerStats", hud, 40f, 40f).transform;
            // Value texts sit at x 240, just right of the 220 px bars. Within the panel at (40,
            // 40), health is at y 80, energy at 50 and attack at 20.
            StatsUi = Add<PlayerStatsUI>(stats.gameObject,
                ("healthBarsParent", Bars("HealthBars", stats, 0f, 80f, new Color(0.9f, 0.2f, 0.2f))),
                ("healthValueText", Label("HealthText", stats, 240f, 80f)),
                ("energyBarsParent", Bars("EnergyBars", stats, 0f, 50f, new Color(0.2f, 0.5f, 1f))),
                ("energyValueText", Label("EnergyText", stats, 240f, 50f)),
                ("attackValueText", Label("AttackText", stats, 0f, 20f)),
                ("statScaler", Scaler));

            Transform level = Rect("LevelPanel", hud, 40f, 160f).transform;
            // The level panel sits at (40, 160), with the exp bar below its text.
            LevelUi = Add<LevelUI>(level.gameObject,
                ("levelText", Label("LevelText", level, 0f, 20f)),
                ("expBarsParent", Bars("ExpBars", level, 0f, 0f, new Color(1f, 0.85f, 0.2f))));

            Transform title = Rect("MonsterTitle", hud, 860f, 980f).transform;
            // The title gets a CanvasGroup whose alpha Show prints.
            MonsterTitle = Add<MonsterTitleUI>(title.gameObject,
                ("canvasGroup", title.gameObject.AddComponent<CanvasGroup>()),
                ("nameText", Label("NameText", title, 0f, 60f)),
                ("difficultyText", Label("DifficultyText", title, 0f, 35f)),
                ("healthBarsParent", Bars("HealthBars", title, 0f, 15f, new Color(0.9f, 0.2f, 0.2f))),
                ("healthValueText", Label("HealthText", title, 240f, 15f)),
                ("attackValueText", Label("AttackText", title, 0f, -10f)),
                ("statScaler", Scaler));

            // Slot roots SkillSlot1..4 are the clickable icons (the cooldown overlay and texts are children).
            Transform bar = Rect("SkillBar", hud, 800f, 60f).transform;
            // Four 80 px square slots, 90 px apart at x 0, 90, 180 and 270.
            var slots = new SkillSlotUI[4];
            for (int i = 0; i < slots.Length; i++)
            {
                GameObject root = Rect("SkillSlot" + (i + 1), bar, i * 90f, 0f, 80f, 80f);
                Add<Image>(root);
                GameObject cooldown = Rect("Cooldown", root.transform, 0f, 0f, 80f, 80f);
                // A black overlay at 80% opacity covers the whole slot. Its CanvasGroup becomes
                // the slot's cooldownGroup.
                Add<Image>(cooldown, ("color", new Color(0f, 0f, 0f, 0.8f)));
                slots[i] = new SkillSlotUI
                {
                    slotRoot = root,
                    cooldownGroup = cooldown.AddComponent<CanvasGroup>(),
                    cooldownText = Label("CooldownText", cooldown.transform, 0f, 0f),
                    skillNameText = Label("NameText", root.transform, 0f, -55f)
                };
            }
            SkillBar = Add<SkillBarUI>(bar.gameObject, ("slots", slots));

            // Damage numbers float at world positions, so they live on a world-space canvas (as the spawner's tooltip asks).
            GameObject popup = Prefab("DamagePopup", typeof(RectTransform));
            TMP_Text popupLabel = Obj("Label", popup.transform).AddComponent<TextMeshProUGUI>();
            Add<DamagePopup>(popup, ("label", popupLabel));
            GameObject numbers = Obj("DamageNumbers");
            // The spawner's canvas is world-space and uses MainCamera, so MainCamera must already
            // exist.
            DamageNumbers = Add<DamageNumberSpawner>(numbers,
                ("popupPrefab", popup.GetComponent<DamagePopup>()),
                ("parentCanvas", Add<Canvas>(numbers, ("renderMode", RenderMode.WorldSpace), ("worldCamera", MainCamera))));

            Fog = Add<DynamicFogController>(Obj("FogController"));
            // A procedural skybox material whose _Rotation value Show reports.
            Sky = Add<SkyRotator>(Obj("SkyRotator"), ("skyboxMaterial", new Material(Shader.Find("Skybox/Procedural")) { name = "Skybox" }));
            ScreenshotHandler = Add<ScreenshotAndTimeHandler>(Obj("ScreenshotAndTime"));
        }
    }
}
