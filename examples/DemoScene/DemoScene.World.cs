/*
 * Builds the shared foundations and the hero rig. BuildWorld adds the stat scaler, ground, main
 * camera, respawn point and town centre. BuildClasses makes the three weapon classes and caches
 * the animator settings, character clips, sounds, and face and eye materials in private fields.
 * BuildCharacter assembles a character from those cached values, so BuildWorld and BuildClasses
 * must run first. The player and the hunters both go through BuildCharacter and differ only in
 * input and player-only parts, and BuildCustomizer adds the modular model pieces under the root.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using static CuteRPGPack.Demo.SceneKit;

namespace CuteRPGPack.Demo
{
    /// <summary>Ground, camera, the three classes, the player and the hunters' shared character build.</summary>
    public partial class DemoScene
    {
        /// <summary>
        /// Twenty names, which BuildClasses numbers from 1 into material names: Face_1_Idle through
        /// Face_20_Bored.
        /// </summary>
        private static readonly string[] ExpressionNames =
        {
            "Idle", "Happy", "Sad", "Flirty", "Angry", "Scared", "Confused", "Blank", "NearOK", "HitL",
            "HitR", "Attack", "Dodge", "Wink", "Excited", "Sleepy", "KO", "Dizzy", "Shh", "Bored"
        };

        /// <summary>
        /// Seven part names, used for the armor part objects in BuildCustomizer and for the
        /// body-visibility entries in BuildMenu.
        /// </summary>
        private static readonly string[] BodyParts = { "Head", "Chest", "Arm", "Belly", "Legs", "Foot", "Hands" };

        /// <summary>
        /// These fields are filled by BuildClasses and read by every BuildCharacter call.
        /// </summary>
        private List<Material> _expressionMaterials;
        private List<Material> _eyeMaterials;
        private AnimatorBuilderSettings _animatorSettings;
        private CharacterSoundData _characterSounds;
        private AnimationClip[] _characterClips;

        private void BuildWorld()
        {
            Scaler = Asset<StatScaler>("StatScaler");
            // A 200 by 200 box of height 1 centred at y -0.5, so its top face is the y = 0 plane
            // that ClickAt projects onto.
            Ground = Obj("Ground", null, new Vector3(0f, -0.5f, 0f));
            Ground.layer = GroundLayer;
            Ground.transform.localScale = new Vector3(200f, 1f, 200f);
            Ground.AddComponent<BoxCollider>();

            GameObject cam = Obj("MainCamera", null, new Vector3(0f, 30f, -30f));
            // The tag lets Camera.main find this camera.
            cam.tag = "MainCamera";
            // From (0, 30, -30) the camera looks at the origin, a 45 degree view down onto the
            // player's start.
            cam.transform.LookAt(Vector3.zero);
            MainCamera = cam.AddComponent<Camera>();

            RespawnPoint = Obj("RespawnPoint", null, new Vector3(0f, 0f, -5f)).AddComponent<RespawnPoint>();
            // The hunters start around this point, and the village is built around it.
            TownCenter = Obj("TownCenter", null, new Vector3(-25f, 0f, 25f));
        }

        private void BuildClasses()
        {
            Add<ProjectilePoolManager>(Obj("ProjectilePool"));
            // Projectile and impact prefabs are shared among skills. All three Archer skills fire
            // the same arrow prefab.
            GameObject arrow = Prefab("Arrow", typeof(ProjectileBase), typeof(TrailRenderer));
            GameObject arrowImpact = Prefab("ArrowImpact", typeof(ImpactFX));
            GameObject fireball = Prefab("Fireball", typeof(ProjectileBase), typeof(TrailRenderer));
            GameObject fireImpact = Prefab("FireImpact", typeof(ImpactFX));
            GameObject slamImpact = Prefab("SlamImpact", typeof(ImpactFX));

            // The trailing FX arguments apply per skill, in order. The Warrior's first skill has
            // none.
            Warrior = WeaponClass("Warrior", 1, 2f, 15f, 25f, "Slash", "Cleave", "Whirlwind",
                null, new SkillFXData { impactPrefab = slamImpact }, new SkillFXData { impactPrefab = slamImpact });
            // The Archer skills differ only in FX: the second wobbles and the third flies at speed
            // 25.
            Archer = WeaponClass("Archer", 2, 12f, 10f, 18f, "Shot", "PiercingArrow", "RainOfArrows",
                new SkillFXData { projectilePrefab = arrow, impactPrefab = arrowImpact },
                new SkillFXData { projectilePrefab = arrow, impactPrefab = arrowImpact, wobbleAmplitude = 0.3f },
                new SkillFXData { projectilePrefab = arrow, impactPrefab = arrowImpact, projectileSpeed = 25f });
            Mage = WeaponClass("Mage", 3, 9f, 12f, 22f, "Spark", "Fireball", "Meteor",
                new SkillFXData { impactPrefab = fireImpact },
                new SkillFXData { projectilePrefab = fireball, impactPrefab = fireImpact, wobbleAmplitude = 0.5f },
                new SkillFXData { impactPrefab = fireImpact });
            // BuildCharacter, BuildCustomizer and BuildLevelTester iterate the classes in this
            // order.
            Classes = new[] { Warrior, Archer, Mage };

            // The first four entries must stay Idle, Walk, Run and Jump, because the settings
            // below take clips[0] to clips[3]. Walk and Run each fire FootonGround twice per
            // cycle.
            var clips = new List<AnimationClip>
            {
                Clip("Idle", 2f, true), Clip("Walk", 0.8f, true, ("FootonGround", 0.2f), ("FootonGround", 0.6f)),
                Clip("Run", 0.6f, true, ("FootonGround", 0.15f), ("FootonGround", 0.45f)), Clip("Jump", 0.6f), Clip("Death", 1.5f)
            };
            var emotes = new List<AnimatorBuilderSettings.ExpressionEntry>();
            foreach (string emote in new[] { "Neutral", "Wave", "Cheer", "Laugh", "Bow", "Dance", "Cry" })
            {
                // The state name is the clip name, e.g. Emote_Wave. Show matches this name against
                // the expression layer.
                AnimationClip clip = Clip("Emote_" + emote, 2f);
                clips.Add(clip);
                emotes.Add(new AnimatorBuilderSettings.ExpressionEntry { StateName = clip.name, Clip = clip });
            }
            // Every character's animator gets the attack clips of all three classes.
            foreach (WeaponClassData c in Classes) clips.AddRange(c.AttackClips);
            _characterClips = clips.ToArray();
            // ExpressionLayerIndex 4 is the last of the five layers that BuildCharacter gives
            // AddAnimator.
            _animatorSettings = Asset<AnimatorBuilderSettings>("AnimatorBuilderSettings",
                ("IdleClip", clips[0]), ("WalkClip", clips[1]), ("RunClip", clips[2]), ("JumpClip", clips[3]), ("Expressions", emotes), ("ExpressionLayerIndex", 4));

            _characterSounds = Asset<CharacterSoundData>("CharacterSounds",
                ("footstepSounds", Sounds("footstep_1", "footstep_2")), ("jumpSound", Sound("jump")), ("landSound", Sound("land")),
                ("hitReceivedSounds", Sounds("hurt_1", "hurt_2")), ("levelUpSound", Sound("level_up")),
                ("weaponEquipSound", Sound("weapon_equip")), ("armorEquipSound", Sound("armor_equip")),
                ("deathSound", Sound("death")), ("reviveSound", Sound("revive")));

            _expressionMaterials = new List<Material>();
            // The index is shifted by one in the name, so index 0 gives Face_1_Idle.
            for (int i = 0; i < ExpressionNames.Length; i++) _expressionMaterials.Add(Mat("Face_" + (i + 1) + "_" + ExpressionNames[i]));
            _eyeMaterials = new List<Material> { Mat("Eye_Blue"), Mat("Eye_Green"), Mat("Eye_Brown"), Mat("Eye_Red") };
        }

        private WeaponClassData WeaponClass(string name, int holdingLayer, float range, float minDamage, float maxDamage,
            string skill1, string skill2, string skill3, params SkillFXData[] fx)
        {
            // Clip and sound names come from the class and skill names: Archer with Shot gives
            // clip Archer_Shot and sounds archer_shot and archer_shot_hit.
            var attackClips = new[] { skill1, skill2, skill3 };
            // Cooldowns and energy costs apply per skill index, e.g. the third skill costs 30
            // energy and has a 6 s cooldown. Each attack clip lasts 0.9 s, with OnAttackHit at
            // 0.45 s.
            return Asset<WeaponClassData>(name,
                ("className", name), ("holdingLayerIndex", holdingLayer), ("attackRange", range),
                ("minDamage", minDamage), ("maxDamage", maxDamage), ("skillFX", fx),
                ("attackClips", System.Array.ConvertAll(attackClips, s => Clip(name + "_" + s, 0.9f, false, ("OnAttackHit", 0.45f)))),
                ("attackCooldowns", new[] { 0.8f, 3f, 6f }), ("skillEnergyCosts", new[] { 5f, 15f, 30f }),
                ("attackSounds", System.Array.ConvertAll(attackClips, s => Sound(name.ToLower() + "_" + s.ToLower()))),
                ("attackHitSounds", System.Array.ConvertAll(attackClips, s => Sound(name.ToLower() + "_" + s.ToLower() + "_hit"))));
        }

        private void BuildPlayer()
        {
            // The player starts at the origin, where the main camera aims.
            Player = BuildCharacter("Player", new Vector3(0f, 0f, 0f), true);
            PlayerCustomizer = Player.GetComponent<CharacterCustomizer>();
        }

        /// <summary>The hero rig the player and the hunters share; the player gets its input and respawn parts.</summary>
        private GameObject BuildCharacter(string name, Vector3 position, bool isPlayer)
        {
            GameObject root = Obj(name, null, position);
            root.layer = CharacterLayer;
            Add<CapsuleCollider>(root, ("center", new Vector3(0f, 1f, 0f)), ("radius", 0.4f), ("height", 2f));
            // Five animator layers. Layer 4 is the expression layer and gets full weight below.
            Animator animator = AddAnimator(root, 5, _characterClips);
            RuntimeAnimatorController controller = animator.runtimeAnimatorController;
            controller.defaultState = "Locomotion";
            // Speed values 0, 0.5 and 1 map to idle, walk and run. Show prints this Speed value.
            controller.blendTrees["Locomotion"] = new BlendTree
            {
                blendParameter = "Speed", thresholds = new[] { 0f, 0.5f, 1f }, motions = new[] { _animatorSettings.IdleClip, _animatorSettings.WalkClip, _animatorSettings.RunClip }
            };
            controller.triggerTransitions["Jump"] = _animatorSettings.JumpClip.name;
            controller.layerWeights[_animatorSettings.ExpressionLayerIndex] = 1f;
            // Emote states exit to Empty, and attack states return to Locomotion.
            foreach (AnimatorBuilderSettings.ExpressionEntry emote in _animatorSettings.Expressions) controller.exitTransitions[emote.StateName] = "Empty";
            foreach (WeaponClassData c in Classes)
            {
                foreach (AnimationClip attack in c.AttackClips) controller.exitTransitions[attack.name] = "Locomotion";
            }
            root.AddComponent<CharacterMotor>();
            root.AddComponent<AudioSource>();
            Add<AnimatorLayerController>(root, ("animator", animator));
            Add<CharacterAnimatorController>(root, ("animator", animator));
            root.AddComponent<WeaponClassProvider>();
            ParticleSystem levelUp = Obj("LevelUpParticle", root.transform).AddComponent<ParticleSystem>();
            Add<CharacterLevelSystem>(root, ("levelUpParticle", levelUp));
            Add<CharacterHealthSystem>(root, ("statScaler", Scaler));
            Add<CharacterEnergySystem>(root, ("statScaler", Scaler));
            // The player gets PlayerIdentity and PlayerInputHandler. Other characters get
            // HunterAIInput instead.
            if (isPlayer)
            {
                root.AddComponent<PlayerIdentity>();
                root.AddComponent<PlayerInputHandler>();
            }
            else
            {
                root.AddComponent<HunterAIInput>();
            }
            // Ground raycasts use only the ground layer. MainCamera must already exist here, which
            // BuildWorld provides.
            Add<MovementDestinationProvider>(root, ("statScaler", Scaler), ("groundLayer", (LayerMask)(1 << GroundLayer)),
                ("cameraTransform", MainCamera.transform));
            root.AddComponent<PlayerTargetingSystem>();

            // One hand transform serves as the weapon parent, the right-hand reference and the FX
            // launch point.
            Transform hand = Obj("RightHand", root.transform, new Vector3(0.4f, 1.2f, 0.2f)).transform;
            Add<CharacterStateMachine>(root, ("rightHandTransform", hand), ("fxLaunchPoint", hand), ("statScaler", Scaler));
            Add<EmoteHandler>(root, ("animator", animator), ("settings", _animatorSettings));
            BuildCustomizer(root, hand);
            if (isPlayer)
            {
                root.AddComponent<PlayerExpressionHandler>();
                // The RespawnPoint comes from BuildWorld.
                Add<PlayerRespawnSystem>(root, ("respawnPoint", RespawnPoint));
            }
            root.AddComponent<HitFlashEffect>();
            Add<CharacterAudioHandler>(root, ("soundData", _characterSounds));
            return root;
        }

        /// <summary>The modular model: per gender bodies, hairs, beards, armor levels with parts, face and eyes; NPCs; weapons.</summary>
        private void BuildCustomizer(GameObject root, Transform hand)
        {
            // Each gender gets three bodies and three hairs. Beards are added only for Male, so
            // nothing goes into Female's beards list.
            GenderModelEntry Gender(string gender)
            {
                var entry = new GenderModelEntry { root = Obj(gender, root.transform) };
                Transform t = entry.root.transform;
                for (int i = 0; i < 3; i++)
                {
                    entry.bodies.Add(Visual(gender + "Body_" + i, t).gameObject);
                    entry.hairs.Add(Obj(gender + "Hair_" + i, t));
                    if (gender == "Male") entry.beards.Add(Obj(gender + "Beard_" + i, t));
                }
                // Three armor types times three levels. Each set is a parent of seven part
                // objects, e.g. MaleHeavyArmor_2 holds HeavyArmor2_Head through HeavyArmor2_Hands.
                foreach (var (armor, levels) in new[] { ("HeavyArmor", entry.heavyArmorLevels), ("LightArmor", entry.lightArmorLevels), ("Robe", entry.robeLevels) })
                {
                    for (int level = 1; level <= 3; level++)
                    {
                        GameObject set = Obj(gender + armor + "_" + level, t);
                        foreach (string part in BodyParts) Obj(armor + level + "_" + part, set.transform);
                        levels.Add(set);
                    }
                }
                // Face and eyes are Visual pieces, which Show's Describe prints together with
                // their material.
                entry.face = Visual(gender + "Face", t);
                entry.eyes = Visual(gender + "Eyes", t);
                return entry;
            }

            var npcs = new List<GameObject>();
            foreach (string npc in new[] { "NPC_Merchant", "NPC_Guard", "NPC_Elder" }) npcs.Add(Obj(npc, root.transform));

            GameObject weapons = Obj("Weapons", hand);
            // All weapons share one parent under the hand.
            weapons.AddComponent<BowRopeHandler>();
            WeaponClassEntry Weapons(WeaponClassData weaponClass, string weapon, string secondary)
            {
                var entry = new WeaponClassEntry { WeaponClass = weaponClass, Weapons = new List<GameObject>(), SecondaryWeapons = new List<GameObject>() };
                for (int i = 1; i <= 4; i++)
                {
                    GameObject w = Obj(weapon + "_" + i, weapons.transform);
                    // Every bow gets a rope_middle child, which Show reports under the bow's name.
                    if (weapon == "Bow") Obj("rope_middle", w.transform);
                    entry.Weapons.Add(w);
                    // Only the Warrior has secondaries: Shield_1 to Shield_4, matched by index
                    // with Sword_1 to Sword_4.
                    if (secondary != null) entry.SecondaryWeapons.Add(Obj(secondary + "_" + i, weapons.transform));
                }
                return entry;
            }

            // The weapon entries follow the order Warrior, Archer, Mage, each with four weapons
            // under the hand.
            Add<CharacterCustomizer>(root, ("maleModel", Gender("Male")), ("femaleModel", Gender("Female")), ("npcModels", npcs),
                ("weaponClasses", new List<WeaponClassEntry> { Weapons(Warrior, "Sword", "Shield"), Weapons(Archer, "Bow", null), Weapons(Mage, "Staff", null) }),
                ("expressions", _expressionMaterials), ("eyeColors", _eyeMaterials));
        }
    }
}
