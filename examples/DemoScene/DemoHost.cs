/*
 * Drives the demo scene from code. The constructor unloads the engine host, seeds Unity's random
 * generator, builds the scene, adds a virtual keyboard and mouse, starts the scene and runs one
 * frame. Each input helper changes device or UI state and then advances time through Frame, which
 * steps the engine by a fixed 1/60 s. Run turns one typed line into a call to one of these
 * helpers. Show writes a text snapshot of the HUD and actors to a writer, reading several private
 * fields by name through SceneKit's Get.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using static CuteRPGPack.Demo.SceneKit;

namespace CuteRPGPack.Demo
{
    /// <summary>
    /// Plays Unity's part: builds the demo scene, adds the keyboard and mouse, runs frames, and reads typed commands.
    /// The tests drive the same host.
    /// </summary>
    public class DemoHost
    {
        /// <summary>
        /// Fixed step for every frame. Wait converts seconds to frame counts with it, so 1 s is 60
        /// frames.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        public DemoScene Scene { get; }
        public Keyboard Keyboard { get; }
        public Mouse Mouse { get; }

        /// <summary>
        /// The seed defaults to 1. Two hosts built with the same seed start Unity's random
        /// generator in the same state.
        /// </summary>
        public DemoHost(int seed = 1)
        {
            EngineHost.Unload();
            // Seeding comes before Build, so any random draws made while building come from the
            // seeded sequence.
            UnityEngine.Random.InitState(seed);
            Scene = DemoScene.Build();
            Keyboard = Keyboard.Add();
            Mouse = Mouse.Add();
            // The devices are added before StartScene. The single Frame after it means the first
            // command acts on a scene that has already run once.
            EngineHost.StartScene();
            Frame();
        }

        public void Frame() => EngineHost.Frame(FrameTime);

        public void Wait(float seconds)
        {
            // Rounds to the nearest whole frame: 0.5 s gives 30 frames, 0.01 s gives 1 (0.6
            // rounded), and 0.005 s gives none (0.3 rounded).
            for (int i = 0; i < Mathf.RoundToInt(seconds / FrameTime); i++) Frame();
        }

        /// <summary>
        /// The key is held for exactly one frame. One more frame after the release lets the release
        /// be processed too.
        /// </summary>
        public void Tap(string key)
        {
            Keyboard.Press(key);
            Frame();
            Keyboard.Release(key);
            Frame();
        }

        /// <summary>Left-clicks the screen point over a world point (twice for a double click).</summary>
        public void ClickAt(float x, float z, int clicks = 1)
        {
            // Throws when Camera.main is null. The message names the open preview menu as the case
            // where that happens.
            Camera cam = Camera.main ?? throw new ArgumentException("no main camera to click through (the preview menu is open)");
            // Projects a point on the y = 0 plane, so x and z are ground coordinates in world
            // units.
            Vector3 screen = cam.WorldToScreenPoint(new Vector3(x, 0f, z));
            Mouse.SetPosition(new Vector2(screen.x, screen.y));
            // Each click is a press frame followed by a release frame, so clicks = 2 gives two
            // full clicks over four frames.
            for (int i = 0; i < clicks; i++)
            {
                Mouse.Press(MouseButton.Left);
                Frame();
                Mouse.Release(MouseButton.Left);
                Frame();
            }
        }

        /// <summary>Delivers a UI hover and click to the named object, as the EventSystem would.</summary>
        public void Click(string objectName)
        {
            // GameObject.Find returns only active objects, so a hidden target also makes this
            // throw.
            GameObject target = GameObject.Find(objectName) ?? throw new ArgumentException("no object named " + objectName);
            // The pointer position is the target's transform position. On the overlay canvas built
            // in BuildUi, that is its pixel position.
            var data = new PointerEventData { position = target.transform.position };
            // The five pointer events go straight to the target, without raycasts, in the order a
            // hover-and-click produces. One frame then runs so the scene updates once after the
            // click.
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerEnterHandler);
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerClickHandler);
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerExitHandler);
            Frame();
        }

        /// <summary>Drags over the preview image with the left (orbit) or middle (pan) button.</summary>
        public void Drag(float dx, float dy, MouseButton button)
        {
            // The drag starts over the preview image, where orbit and pan are read.
            Mouse.SetPosition(Scene.PreviewCamera.rawImage.transform.position);
            Frame();   // the pointer arrives first, so its move is not part of the drag
            Mouse.Press(button);
            Frame();
            // The whole movement arrives as one delta in a single frame, between the press frame
            // and the release frame.
            Mouse.AddDelta(new Vector2(dx, dy));
            Frame();
            Mouse.Release(button);
            Frame();
        }

        public void Scroll(float amount)
        {
            // The pointer is put over the preview image first. The half-second wait runs 30 frames
            // after the scroll.
            Mouse.SetPosition(Scene.PreviewCamera.rawImage.transform.position);
            Mouse.AddScroll(amount);
            Wait(0.5f);
        }

        /// <summary>Runs one typed command; a wrong one throws with a one-line message.</summary>
        public void Run(string line, TextWriter output)
        {
            // Splits on spaces and tabs and drops empty entries, so repeated blanks between words
            // are fine.
            string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines whose first word starts with # do nothing, so command files
            // can hold comments.
            if (w.Length == 0 || w[0].StartsWith("#")) return;
            // Parses with the invariant culture, so decimals always use a dot, as in wait 0.5. F
            // reads a word only when called, so each command touches only the words it uses.
            float F(int i) => float.Parse(w[i], CultureInfo.InvariantCulture);
            switch (w[0])
            {
                case "wait": Wait(F(1)); break;
                case "key": Tap(w[1]); break;
                // hold and release split a tap apart, so a key can stay down across other
                // commands, e.g. hold w, wait 1, release w.
                case "hold": Keyboard.Press(w[1]); Frame(); break;
                case "release": Keyboard.Release(w[1]); Frame(); break;
                case "click": Click(w[1]); break;
                case "clickat": ClickAt(F(1), F(2)); break;
                case "dclickat": ClickAt(F(1), F(2), 2); break;
                // The pan button is chosen only when a fourth word is exactly middle. Any other
                // word, or none, gives the left orbit button.
                case "drag": Drag(F(1), F(2), w.Length > 3 && w[3] == "middle" ? MouseButton.Middle : MouseButton.Left); break;
                case "scroll": Scroll(F(1)); break;
                case "show": Show(output); break;
                // Any other first word throws, with that word in the message.
                default: throw new ArgumentException("unknown command " + w[0]);
            }
        }

        /// <summary>Prints what the screen shows: HUD texts, characters, monsters, hunters, villagers, the customizer, ambience.</summary>
        public void Show(TextWriter o)
        {
            // Prints time, time scale, fog colour or off, and the skybox material's _Rotation
            // value.
            o.WriteLine($"== t={Time.time:F1}s timeScale={Time.timeScale} fog={(RenderSettings.fog ? RenderSettings.fogColor.ToString() : "off")} sky={Scene.Sky.skyboxMaterial.GetFloat("_Rotation"):F1}");
            // Lists only TMP texts that have non-empty text, as name=text joined with " | ".
            o.WriteLine("HUD: " + string.Join(" | ", Scene.Canvas.GetComponentsInChildren<TMP_Text>()
                .Where(t => !string.IsNullOrEmpty(t.text)).Select(t => t.name + "=" + t.text)));
            o.WriteLine($"Monster title alpha {Scene.MonsterTitle.GetComponent<CanvasGroup>().alpha:F2}, damage numbers: " +
                string.Join(" ", Scene.DamageNumbers.GetComponentsInChildren<TMP_Text>().Select(t => t.text)));
            // Shows main camera off whenever Camera.main is null, the same condition that makes
            // ClickAt throw.
            o.WriteLine($"Preview menu alpha {Scene.PreviewCamera.menuCanvasGroup.alpha:F2}, main camera {(Camera.main != null ? "on" : "off")}, " +
                $"preview camera at {Scene.PreviewCamera.previewCamera.transform.position}");
            GameObject p = Scene.Player;
            var health = p.GetComponent<CharacterHealthSystem>();
            var level = p.GetComponent<CharacterLevelSystem>();
            // The as-cast leaves null for a target that is not a Component, which prints as none.
            var target = p.GetComponent<PlayerTargetingSystem>().CurrentTarget as Component;
            var animator = p.GetComponent<Animator>();
            // The emote settings are the asset stored in EmoteHandler's settings field. The
            // current emote is the first expression whose state name matches the active state on
            // the expression layer. When none matches, emote is null and the emote part of the
            // line is left out.
            var emotes = Get<AnimatorBuilderSettings>(p.GetComponent<EmoteHandler>(), "settings");
            string emote = emotes.Expressions.Select(e => e.StateName)
                .FirstOrDefault(n => animator.GetCurrentAnimatorStateInfo(emotes.ExpressionLayerIndex).IsName(n));
            o.WriteLine($"Player {p.transform.position} state={StateName(p)} hp={health.CurrentHealth:F0}/{health.MaxHealth:F0} " +
                $"energy={p.GetComponent<CharacterEnergySystem>().CurrentEnergy:F0} Lv{level.Level} exp={level.CurrentExp} " +
                $"class={p.GetComponent<WeaponClassProvider>().Current?.ClassName} target={(target != null ? target.name : "none")} " +
                $"speed={animator.GetFloat("Speed"):F2} blocked={p.GetComponent<PlayerInputHandler>().IsBlocked}" +
                (emote != null ? $" emote={emote} weight={animator.GetLayerWeight(emotes.ExpressionLayerIndex):F2}" : ""));
            CharacterCustomizer c = Scene.PlayerCustomizer;
            // Lists every leaf transform under the player, skipping particle systems such as
            // LevelUpParticle, with Describe adding detail for some pieces.
            o.WriteLine($"Customizer {c.CurrentGender} {c.CurrentArmorType} weapon#{c.WeaponIndex} npc={c.IsNPCMode} shows: " +
                string.Join(" ", p.GetComponentsInChildren<Transform>().Where(t => t.childCount == 0)
                    .Where(t => t.GetComponent<ParticleSystem>() == null).Select(Describe)));
            foreach (MonsterController m in Scene.Monsters)
            {
                // The state is the type name of the monster's private _currentState, and stays
                // empty when that field is null.
                o.WriteLine($"Monster {m.name} Lv{m.Data.MonsterLevel} {m.transform.position} hp={m.Health.CurrentHealth:F0}/{m.Health.MaxHealth:F0} " +
                    $"state={Get<ICharacterState>(m, "_currentState")?.GetType().Name} target={(m.HasTarget ? m.Target.name : "none")}");
            }
            foreach (HunterBrain h in Scene.Hunters)
            {
                var hp = h.GetComponent<CharacterHealthSystem>();
                // Reads the hunter's private nameplate text and _state by name. _state is printed
                // through its ToString.
                o.WriteLine($"Hunter {h.name} \"{Get<TMP_Text>(h, "_nameplateText")?.text}\" {h.transform.position} {Get<object>(h, "_state")} " +
                    $"hp={hp.CurrentHealth:F0}/{hp.MaxHealth:F0} class={h.GetComponent<WeaponClassProvider>().Current?.ClassName} weapon#{h.GetComponent<CharacterCustomizer>().WeaponIndex}");
            }
            foreach (VillagerBrain v in Scene.Villagers) o.WriteLine($"Villager {v.name} {v.transform.position} {Get<object>(v, "_state")}");
            var tester = Scene.LevelTester;
            // GetComponentsInChildren includes the tester's own transform, so it is filtered out.
            // That leaves the placeholder weapons made in BuildLevelTester.
            o.WriteLine($"LevelTester Lv{tester.GetComponent<CharacterLevelSystem>().Level} class={tester.GetComponent<WeaponClassProvider>().Current?.ClassName} " +
                "weapon=" + string.Join(",", tester.GetComponentsInChildren<Transform>().Where(t => t != tester.transform).Select(t => t.name)));
        }

        /// <summary>
        /// A null current state is printed as Dead.
        /// </summary>
        private static string StateName(GameObject character) =>
            Get<ICharacterState>(character.GetComponent<CharacterStateMachine>(), "currentState")?.GetType().Name ?? "Dead";

        private static string Describe(Transform t)
        {
            // A bow is not a leaf because it has a rope_middle child. The rope therefore stands in
            // for the bow and prints the bow's name.
            if (t.name == "rope_middle") return t.parent.name;
            var r = t.GetComponent<Renderer>();
            // Face and Eyes pieces that have a renderer print as name(material). This makes
            // expression and eye colour changes show up in the output.
            return r != null && (t.name.EndsWith("Face") || t.name.EndsWith("Eyes")) ? t.name + "(" + r.sharedMaterial.name + ")" : t.name;
        }
    }
}
