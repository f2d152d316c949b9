/*
 * Drives one AI Hunter through a loop of town idle, monster hunting and retreat, and sends every
 * action through the HunterAIInput on the same GameObject instead of moving or attacking directly.
 * Update dispatches on _state. Each Enter* method resets the shared timers, drops the current
 * target and sets a face, and each Update* method counts down until it hands off to the next
 * state. Health, level and target-death events feed back into this loop: a kill grants EXP and
 * starts a short retarget wait, damage changes the face, a level-up changes equipment, and death
 * pauses everything until ReviveRoutine returns the Hunter to TownIdle. Static name and colour
 * sets are shared by all live Hunters so that each one gets a distinct nameplate where the pools
 * allow it.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using CuteRPGPack;

// =============================================================================
// HunterBrain.cs
// Autonomous game-brain for a Hunter character (PlayerOwnership.HunterAI).
// Owns all monster-engagement logic: target selection, combat timing, HP
// retreat, town idle, death/revive. The body controllers (CharacterController,
// CharacterMotor, SkillExecutionSystem) are unchanged — HunterBrain issues
// commands through HunterAIInput, which delivers them through the same
// IInputProvider path a human player uses.
//
// Expression indices (CustomizerLibrary.expressionSets):
//   0=Idle   1=Happy   2=Sad    3=Flirty  4=Angry   5=Scared
//   6=Confused 7=Blank  8=NearOK 9=HitL   10=HitR   11=Attack
//  12=Dodge  13=Wink   14=Excited 15=Sleepy 16=KO    17=Dizzy 18=Shh 19=Bored
// =============================================================================
public class HunterBrain : MonoBehaviour
{
    // -------------------------------------------------------------------------
    // Configuration
    // -------------------------------------------------------------------------
    [Header("Configuration")]
    [SerializeField] private HunterData data;

    // -------------------------------------------------------------------------
    // Town
    // -------------------------------------------------------------------------
    [Header("Town")]
    [SerializeField] private GameObject townCenter;
    [SerializeField] private float      townArrivalDistance = 3f;

    // -------------------------------------------------------------------------
    // EXP
    // -------------------------------------------------------------------------
    [Header("EXP")]
    [SerializeField] private StatScaler statScaler;

    // -------------------------------------------------------------------------
    // Nameplate
    // -------------------------------------------------------------------------
    [Header("Nameplate")]
    [SerializeField] private float nameplateHeight = 2.4f;

    // -------------------------------------------------------------------------
    // Debug
    // -------------------------------------------------------------------------
    [Header("Debug")]
    [SerializeField] private bool showDebugLog = false;

    // -------------------------------------------------------------------------
    // Private References
    // -------------------------------------------------------------------------
    private HunterAIInput       _aiInput;
    private ICharacterMotor     _motor;
    private ICharacterHealth    _health;
    private ICharacterLevel     _levelSystem;
    private CharacterCustomizer _customizer;
    private PlayerTargetingSystem _targeting;
    private CharacterStateMachine _stateMachine;

    /// <summary>
    /// Filled once in Start with the active MonsterControllers in the scene, so FindBestTarget only
    /// ever sees monsters that existed and were active at that moment.
    /// </summary>
    private MonsterController[] _allMonsters;
    private MonsterController   _currentTarget;

    private TMP_Text _nameplateText;
    private Camera   _mainCamera;

    // -------------------------------------------------------------------------
    // State
    // -------------------------------------------------------------------------
    private static int _activeCount = 0;
    /// <summary>
    /// Static, so the sets are shared by every HunterBrain; entries are added while picking and
    /// removed in OnDestroy.
    /// </summary>
    private static readonly HashSet<string>  _usedNames  = new HashSet<string>();
    private static readonly HashSet<Color>   _usedColors = new HashSet<Color>();

    private string       _resolvedName;
    private Color        _resolvedColor;

    private enum HunterState { TownIdle, Hunting, Kiting }
    private HunterState _state;
    /// <summary>
    /// Its meaning depends on the state: the countdown before leaving town in TownIdle, and the
    /// delay before the next target search in Hunting.
    /// </summary>
    private float       _stateTimer;
    private bool        _isDead;

    // -------------------------------------------------------------------------
    // Kite State
    // -------------------------------------------------------------------------
    private Vector3 _kiteDestination;
    private float   _kiteTimer;
    /// <summary>
    /// False while running toward _kiteDestination and true once within 2 units, after which
    /// _kiteTimer counts the recovery wait.
    /// </summary>
    private bool    _kiteWaiting;

    // -------------------------------------------------------------------------
    // Expression Overrides
    // 0=Idle 1=Happy 2=Sad 3=Flirty 4=Angry 5=Scared 6=Confused 7=Blank
    // 8=NearOK 9=HitL 10=HitR 11=Attack 12=Dodge 13=Wink 14=Excited
    // 15=Sleepy 16=KO 17=Dizzy 18=Shh 19=Bored
    // -------------------------------------------------------------------------
    private const int   ExprKO     = 16;
    private const int   ExprDizzy  = 17;

    private Coroutine _expressionRoutine;
    /// <summary>
    /// Rank of the running temporary expression: 0 for none, 1 for random idle or combat tics and
    /// the lock-on face, 2 for damage reactions (the default), 3 for level-up. A lower rank cannot
    /// interrupt a higher one.
    /// </summary>
    private int       _expressionPriority;
    private float     _idleExpressionTimer;
    private float     _combatExpressionTimer;

    private static readonly int[] IdleRandomExpressions  = { 1, 3, 4, 6, 7, 13, 14, 15, 19 };
    private static readonly int[] CombatRandomExpressions = { 4, 9, 11, 12 };
    private static readonly int[] DamageExpressions      = { 2, 5, 9, 10 };
    private static readonly int[] HeavyDamageExpressions  = { 11, 12 };

    #region Public API

    void Awake()
    {
        _aiInput        = GetComponent<HunterAIInput>();
        _motor          = GetComponent<ICharacterMotor>();
        _health         = GetComponent<ICharacterHealth>();
        _levelSystem    = GetComponent<ICharacterLevel>();
        _customizer     = GetComponent<CharacterCustomizer>();
        _targeting      = GetComponent<PlayerTargetingSystem>();
        _stateMachine   = GetComponent<CharacterStateMachine>();

        // Reset static pools for this play session
        _activeCount++;
        // Only the brain that raises the count from 0 to 1 clears the shared pools, so later
        // Hunters see the names and colours already taken.
        if (_activeCount == 1)
        {
            _usedNames.Clear();
            _usedColors.Clear();
        }

    }

    void Start()
    {
        _allMonsters = FindObjectsByType<MonsterController>(FindObjectsInactive.Exclude);

        // Create nameplate via HunterNameplateManager (auto-discovers fonts)
        if (HunterNameplateManager.Instance != null)
        {
            _nameplateText = HunterNameplateManager.Instance.CreateNameplate();
        }

        _mainCamera = Camera.main;

        // The name and colour are resolved before ApplyHunterData, because its warning and
        // UpdateNameplate both read them.
        _resolvedName = PickUniqueName(data?.hunterName);
        _resolvedColor = PickUniqueColor(data?.nameColors);

        ApplyHunterData();

        _health.OnDied        += HandleDied;
        _health.OnDamaged     += HandleDamaged;
        _levelSystem.OnLevelUp += HandleLevelUp;

        // EnterTownIdle sets _stateTimer to townIdleTime, and the next line adds a random stagger
        // on top. For example, 4 plus 2.5 gives 6.5 s, so Hunters that spawn together leave town
        // at different times.
        EnterTownIdle();

        _stateTimer += Random.Range(0f, data != null ? data.initialStaggerMax : 4f);
    }

    void OnDestroy()
    {
        if (_health != null)
        {
            _health.OnDied    -= HandleDied;
            _health.OnDamaged -= HandleDamaged;
        }

        if (_levelSystem != null)
            _levelSystem.OnLevelUp -= HandleLevelUp;

        UnsubscribeFromTarget();

        if (_nameplateText != null)
            Destroy(_nameplateText.gameObject);

        // Release resolved name/color back to pool
        _usedNames.Remove(_resolvedName);
        _usedColors.Remove(_resolvedColor);
        _activeCount--;
    }

    void Update()
    {
        if (_isDead) return;

        switch (_state)
        {
            case HunterState.TownIdle:
                UpdateTownIdle();
                break;

            case HunterState.Hunting:
                UpdateHunting();
                break;

            case HunterState.Kiting:
                UpdateKiting();
                break;
        }
    }

    void LateUpdate()
    {
        if (_nameplateText == null) return;

        // Places the label above the Hunter and turns it to share the camera's forward direction,
        // so it always faces the view.
        _nameplateText.transform.position =
            transform.position + Vector3.up * nameplateHeight;

        if (_mainCamera != null)
            _nameplateText.transform.forward = _mainCamera.transform.forward;
    }
    #endregion

    #region State Machine
    private void EnterTownIdle()
    {
        _state      = HunterState.TownIdle;
        _stateTimer = data != null ? data.townIdleTime : 4f;

        // Sends a ground click at the Hunter's own feet through the normal input path, which drops
        // any attack in progress. The unsubscribe must come before the target is nulled, because
        // it needs the reference.
        _aiInput.CancelTargetAttack();
        UnsubscribeFromTarget();
        _currentTarget = null;

        CancelExpressionRoutine();
        ApplyStateExpression(HunterState.TownIdle);
        _idleExpressionTimer = Random.Range(3f, 8f);

        Log("-> TownIdle");
    }

    private void UpdateTownIdle()
    {
        _stateTimer -= Time.deltaTime;
        _idleExpressionTimer -= Time.deltaTime;

        if (_idleExpressionTimer <= 0f)
        {
            _idleExpressionTimer = Random.Range(4f, 12f);
            int expr = IdleRandomExpressions[Random.Range(0, IdleRandomExpressions.Length)];
            SetTemporaryExpression(expr, Random.Range(1.5f, 3f), 1);
        }

        // Once the timer runs out, the Hunter stays in town until health is back to at least (1 -
        // retreatHealthThreshold) of max. With 0.30, that is 0.70, well above the 0.30 at which
        // hunting gives way to kiting.
        if (_stateTimer > 0f) return;

        float threshold = data != null ? data.retreatHealthThreshold : 0.30f;
        if ((_health.CurrentHealth / _health.MaxHealth) < (1f - threshold))
            return;

        EnterHunting();
    }

    private void EnterHunting()
    {
        _state      = HunterState.Hunting;
        _stateTimer = 0f;

        CancelExpressionRoutine();
        ApplyStateExpression(HunterState.Hunting);
        _combatExpressionTimer = Random.Range(5f, 15f);

        Log("-> Hunting");
        PickAndEngageTarget();
    }

    private void UpdateHunting()
    {
        float threshold = data != null ? data.retreatHealthThreshold : 0.30f;
        // This check runs before anything else each frame, so dropping below the threshold forces
        // kiting even mid-fight.
        if ((_health.CurrentHealth / _health.MaxHealth) < threshold)
        {
            EnterKiting();
            return;
        }

        // Periodic combat expression (random face tic during fight)
        if (_currentTarget != null && _expressionPriority == 0)
        {
            _combatExpressionTimer -= Time.deltaTime;
            if (_combatExpressionTimer <= 0f)
            {
                _combatExpressionTimer = Random.Range(5f, 15f);
                int expr = CombatRandomExpressions[Random.Range(0, CombatRandomExpressions.Length)];
                SetTemporaryExpression(expr, Random.Range(1f, 2.5f), 1);
            }
        }

        // The search waits on _stateTimer, which is 0 right after EnterHunting, 2 s after a failed
        // search, and 0.2–1.5 s after a kill.
        if (_currentTarget == null || _currentTarget.Health.IsDead)
        {
            _stateTimer -= Time.deltaTime;
            if (_stateTimer <= 0f)
                PickAndEngageTarget();
        }
    }

    private void EnterKiting()
    {
        _state = HunterState.Kiting;
        CancelExpressionRoutine();
        ApplyStateExpression(HunterState.Kiting);
        Log("-> Kiting");

        Vector3 awayDir;
        if (_currentTarget != null)
        {
            // Points from the target to the Hunter. If there is no target, a random direction is
            // used instead.
            awayDir = transform.position - _currentTarget.transform.position;
        }
        else
        {
            awayDir = Random.insideUnitSphere;
        }

        awayDir.y = 0f;
        // A flattened vector shorter than 0.1 units cannot be normalized reliably, so the Hunter's
        // facing is used.
        if (awayDir.sqrMagnitude < 0.01f) awayDir = transform.forward;
        awayDir.Normalize();

        float        kiteDist = data != null ? data.kiteDistance : 10f;
        NavMeshHit   hit;

        // Samples a NavMesh point within half the kite distance of the ideal spot. With kiteDist
        // 10, the search looks up to 5 units around a point 10 units away.
        if (NavMesh.SamplePosition(transform.position + awayDir * kiteDist,
                out hit, kiteDist * 0.5f, NavMesh.AllAreas))
        {
            _kiteDestination = hit.position;
        }
        else
        {
            // Fallback: stay in place when no NavMesh point is found
            _kiteDestination = transform.position;
        }

        // Drop the current target before running away.
        _aiInput.CancelTargetAttack();
        UnsubscribeFromTarget();
        _currentTarget = null;

        CharacterMotor motor = GetComponent<CharacterMotor>();
        if (motor != null)
        {
            var destProvider = GetComponent<MovementDestinationProvider>();
            // Switches the agent to run speed while fleeing. The speed is the provider's RunSpeed,
            // or 8 if there is no provider.
            motor.SetAgentSpeed(destProvider != null ? destProvider.RunSpeed : 8f);
        }

        _kiteWaiting = false;
        _kiteTimer   = (data != null) ? data.kiteRecoveryTime : 3f;
    }

    private void UpdateKiting()
    {
        if (!_kiteWaiting)
        {
            // The destination is reissued every frame until the Hunter arrives within 2 units.
            _motor.SetDestination(_kiteDestination);

            if (Vector3.Distance(transform.position, _kiteDestination) <= 2f)
                _kiteWaiting = true;

            return;
        }

        _kiteTimer -= Time.deltaTime;
        // EnterHunting does not check health. If health is still below the retreat threshold, the
        // next UpdateHunting goes straight back to Kiting, away from wherever the Hunter is now.
        if (_kiteTimer <= 0f)
            EnterHunting();
    }
    #endregion

    #region Monster Selection
    private void PickAndEngageTarget()
    {
        MonsterController target = FindBestTarget();
        if (target == null)
        {
            // Makes UpdateHunting retry after 2 s instead of searching every frame.
            _stateTimer = 2f;
            Log("No target found, retrying in 2s");
            return;
        }

        EngageTarget(target);
    }

    private MonsterController FindBestTarget()
    {
        if (_allMonsters == null) return null;

        int heroLevel = _levelSystem.Level;
        // This is the allowed level window. For example, hero level 10 with levelRangeBelow 3 and
        // levelRangeAbove 2 gives monster levels 7 to 12. The lower bound never drops below 1.
        // Without data, the window is 1 to hero level + 8.
        int minLevel  = data != null ? Mathf.Max(1, heroLevel - data.levelRangeBelow) : 1;
        int maxLevel  = data != null ? heroLevel + data.levelRangeAbove                : heroLevel + 8;

        List<(MonsterController m, float dist)> candidates = new List<(MonsterController, float)>();

        foreach (var m in _allMonsters)
        {
            if (m == null || m.Health.IsDead) continue;
            int monLevel = m.Data.MonsterLevel;
            if (monLevel < minLevel || monLevel > maxLevel) continue;

            float dist = Vector3.Distance(transform.position, m.transform.position);
            candidates.Add((m, dist));
        }

        if (candidates.Count == 0) return null;

        candidates.Sort((a, b) => a.dist.CompareTo(b.dist));

        // Picks randomly among the nearest three candidates, or fewer if fewer exist, so Hunters
        // at the same spot do not always choose the same monster.
        int pickRange = Mathf.Min(3, candidates.Count);
        return candidates[Random.Range(0, pickRange)].m;
    }

    private void EngageTarget(MonsterController monster)
    {
        // The previous target's OnDied is released first, so a monster that is no longer the
        // target cannot trigger OnTargetDied or grant EXP.
        UnsubscribeFromTarget();
        _currentTarget = monster;
        _currentTarget.Health.OnDied += OnTargetDied;

        IDamageable damageable = monster.GetComponent<IDamageable>();
        if (damageable != null)
        {
            // Same path a player click on the monster takes.
            _aiInput.FireTargetClicked(damageable);
            _aiInput.FireTargetClicked(damageable);
        }

        SetTemporaryExpression(11, 2f, 1); // Attack = locked on enemy
        Log($"Target: {monster.Data.DisplayName} (Lv.{monster.Data.MonsterLevel})");
    }

    private void OnTargetDied()
    {
        // Guards against a death event arriving after the target has already been cleared.
        if (_currentTarget == null) return;

        // EXP is read from the target's data before the reference is dropped.
        GiveExpToSelf(_currentTarget);
        UnsubscribeFromTarget();
        _currentTarget = null;

        if (_state == HunterState.Hunting)
            _stateTimer = Random.Range(0.2f, 1.5f);
    }
    #endregion

    #region Progression
    private void HandleLevelUp(int newLevel)
    {
        UpdateNameplate();
        UpgradeEquipmentForLevel(newLevel);
        int idx = data != null ? data.levelUpExpressionIndex : 14; // Excited
        // Priority 3 keeps damage reactions (priority 2) and random tics (priority 1) from cutting
        // off the level-up face.
        SetTemporaryExpression(idx, 3f, 3);
        Log($"Level UP -> {newLevel}");
    }

    private void UpgradeEquipmentForLevel(int level)
    {
        if (_customizer == null || data == null) return;

        int maxLv = data.maxLevel;

        // Weapon upgrade at milestone levels
        if (level % data.weaponUpgradeInterval == 0)
        {
            int weaponCount = _customizer.GetCurrentWeaponCount();
            if (weaponCount > 1)
            {
                float ratio = Mathf.Clamp01((float)level / Mathf.Max(1, maxLv));
                // Weapons scale linearly with progress toward maxLevel. For example, level 20 of
                // 50 with 5 weapons gives 0.4 × 4 = 1.6, which rounds to index 2.
                int targetIndex = Mathf.RoundToInt(ratio * (weaponCount - 1));
                _customizer.SetWeaponIndexClamped(targetIndex);
            }
        }

        // Armor upgrade at milestone levels (armor levels 1-based)
        if (level % data.armorUpgradeInterval == 0)
        {
            int armorCount = _customizer.ArmorLevelCount;
            if (armorCount > 1)
            {
                float ratio = Mathf.Clamp01((float)level / Mathf.Max(1, maxLv));
                // Armor levels are 1-based, so the scaled index is shifted by one. For example,
                // level 20 of 50 with 4 levels gives 0.4 × 3 = 1.2, which rounds to 1, then
                // becomes level 2.
                int targetLevel = Mathf.Clamp(
                    Mathf.RoundToInt(ratio * (armorCount - 1)) + 1, 1, armorCount);
                _customizer.SetArmorLevel(targetLevel);
            }
        }
    }

    private void HandleDied()
    {
        // Setting _isDead first stops Update and any new temporary expressions. The KO face is
        // then set directly, with no priority check.
        _isDead = true;

        CancelExpressionRoutine();
        _customizer?.SetExpressionIndex(ExprKO);

        UnsubscribeFromTarget();
        _currentTarget = null;

        Log("Died, respawning in 5s");
        StartCoroutine(ReviveRoutine(5f));
    }

    private void GiveExpToSelf(MonsterController monster)
    {
        if (statScaler == null || _levelSystem == null) return;
        if (monster?.Data == null) return;

        // A positive ExpOverride takes precedence over PowerOverride as the power fed into the
        // auto reward.
        float effectivePower = monster.Data.ExpOverride > 0f
            ? monster.Data.ExpOverride
            : monster.Data.PowerOverride;

        int autoReward = statScaler.GetAutoExpReward(
            monster.Data.MonsterLevel, monster.Data.MonsterTier, effectivePower);
        // The auto reward is then adjusted by the hero's level against the monster's level. Only a
        // positive result is added.
        int finalReward = statScaler.GetExpReward(
            autoReward, _levelSystem.Level, monster.Data.MonsterLevel);

        if (finalReward > 0)
            _levelSystem.AddExperience(finalReward);
    }

    private IEnumerator ReviveRoutine(float delay)
    {
        yield return new WaitForSeconds(delay);

        // The Hunter is warped to town before Revive, so it comes back at the town center and not
        // where it died.
        if (townCenter != null)
            _motor.Warp(townCenter.transform.position);

        _health.Revive();
        _stateMachine?.Revive();
        // _isDead is cleared before EnterTownIdle, so Update resumes and temporary expressions are
        // accepted again.
        _isDead = false;

        EnterTownIdle();
        Log("Revived");
    }
    #endregion

    #region Appearance
    private void ApplyHunterData()
    {
        if (data == null) return;

        if (data.startingClass == null)
        {
            Debug.LogWarning($"[HunterBrain] '{_resolvedName}': startingClass not assigned!", this);
            return;
        }

        // Determine armor type: if HeroMenuController has a saved preference, use it;
        // otherwise fall back to the HunterData default.
        ArmorType armor = data.armorType;
        HeroMenuController menu = UnityEngine.Object.FindAnyObjectByType<HeroMenuController>();
        // A suggestion from a HeroMenuController in the scene overrides the armor type in the
        // HunterData.
        if (menu != null && menu.TryGetArmorSuggestion(data.startingClass, out ArmorType suggested))
            armor = suggested;

        _customizer?.Initialize(data.startingClass, armor, data.gender, 1);
        RandomizeAppearance();
        UpdateNameplate();

        // Any starting level above 1 is applied a couple of frames later by
        // ApplyStartingLevelDelayed, after Initialize has set level 1.
        if (data.startingLevel > 1)
            StartCoroutine(ApplyStartingLevelDelayed());
    }

    private void RandomizeAppearance()
    {
        if (_customizer == null || data == null) return;

        // Random body shape
        int bodyCount = Random.Range(0, 5);
        for (int i = 0; i < bodyCount; i++)
            _customizer.NextBody();

        // Random eye color
        if (_customizer.EyeColorCount > 0)
            _customizer.SetEyeColorIndex(Random.Range(0, _customizer.EyeColorCount));

        if (data.gender == CharacterGender.Female)
        {
            _customizer.SetBeardVisible(false);

            // Female: ~85% chance of hair, otherwise bald
            bool hasHair = Random.value > 0.15f;
            _customizer.SetHairVisible(hasHair);
            if (hasHair && _customizer.HairCount > 0)
                _customizer.SetHairIndex(Random.Range(0, _customizer.HairCount));
        }
        else
        {
            // Male: ~90% hair, ~60% beard
            bool hasHair = Random.value > 0.10f;
            _customizer.SetHairVisible(hasHair);
            if (hasHair && _customizer.HairCount > 0)
                _customizer.SetHairIndex(Random.Range(0, _customizer.HairCount));

            bool hasBeard = Random.value > 0.40f;
            _customizer.SetBeardVisible(hasBeard);
            if (hasBeard && _customizer.BeardCount > 0)
                _customizer.SetBeardIndex(Random.Range(0, _customizer.BeardCount));
        }
    }

    #region Expression Override

    private void ApplyStateExpression(HunterState state)
    {
        if (_customizer == null || data == null) return;

        // Dizzy overrides everything when health is critically low
        if (state == HunterState.Kiting && _health != null &&
            (_health.CurrentHealth / _health.MaxHealth) < data.dizzyHealthThreshold)
        {
            _customizer.SetExpressionIndex(ExprDizzy);
            return;
        }

        // Low health → Sad during hunting
        if (state == HunterState.Hunting && _health != null &&
            (_health.CurrentHealth / _health.MaxHealth) < 0.50f)
        {
            _customizer.SetExpressionIndex(2); // Sad
            return;
        }

        // Normal state-based expression
        int targetIndex = state switch
        {
            HunterState.TownIdle => data.idleExpressionIndex,
            HunterState.Hunting  => data.huntingExpressionIndex,
            HunterState.Kiting   => data.kitingExpressionIndex,
            _ => data.idleExpressionIndex
        };

        _customizer.SetExpressionIndex(targetIndex);
    }

    private void SetTemporaryExpression(int index, float duration, int priority = 2)
    {
        if (_customizer == null || _isDead) return;
        // A request is rejected only while another routine is running with a higher priority.
        // Equal or higher priority replaces it.
        if (_expressionRoutine != null && priority < _expressionPriority) return;

        CancelExpressionRoutine();
        _expressionPriority = priority;
        _expressionRoutine = StartCoroutine(TemporaryExpressionRoutine(index, duration));
    }

    private IEnumerator TemporaryExpressionRoutine(int index, float duration)
    {
        _customizer.SetExpressionIndex(index);

        yield return new WaitForSeconds(duration);

        // When the time is up, the priority is reset and the state face is restored. If the Hunter
        // died meanwhile, the KO face stays.
        _expressionRoutine = null;
        _expressionPriority = 0;

        if (!_isDead)
            ApplyStateExpression(_state);
    }

    private void HandleDamaged(float amount)
    {
        if (_isDead) return;

        float remainingRatio = _health.CurrentHealth / _health.MaxHealth;

        // Dizzy when almost dead
        float threshold = data != null ? data.dizzyHealthThreshold : 0.15f;
        int expr;
        // Dizzy wins whenever remaining health is below the threshold. Otherwise, a single hit
        // over 15% of max health counts as heavy. For example, 20 damage against 100 max is 0.2,
        // which picks an expression from HeavyDamageExpressions.
        if (remainingRatio < threshold)
        {
            expr = ExprDizzy;
        }
        else if (amount / _health.MaxHealth > 0.15f)
        {
            expr = HeavyDamageExpressions[Random.Range(0, HeavyDamageExpressions.Length)];
        }
        else
        {
            expr = DamageExpressions[Random.Range(0, DamageExpressions.Length)];
        }

        SetTemporaryExpression(expr, 1.5f);
    }

    private void CancelExpressionRoutine()
    {
        if (_expressionRoutine == null) return;

        StopCoroutine(_expressionRoutine);
        _expressionRoutine = null;
        // Resetting the priority means the next SetTemporaryExpression is never blocked by a
        // routine that was stopped.
        _expressionPriority = 0;
    }

    #endregion
    /// <summary>Waits two frames, then raises the level to the starting level
    /// and refreshes the nameplate so it shows the correct level.</summary>
    private IEnumerator ApplyStartingLevelDelayed()
    {
        yield return null;
        yield return null;

        // The level is raised only when the level system is a CharacterLevelSystem. It is raised
        // by the difference, so level 1 with startingLevel 5 calls IncreaseLevel(4).
        CharacterLevelSystem ls = _levelSystem as CharacterLevelSystem;
        if (ls != null && data.startingLevel > ls.Level)
            ls.IncreaseLevel(data.startingLevel - ls.Level);

        UpdateNameplate();
    }

    private void UpdateNameplate()
    {
        if (_nameplateText == null || data == null) return;

        int lvl = _levelSystem?.Level ?? 1;
        // The level is shown in TextMeshPro rich text at 80% size after the name.
        _nameplateText.text      = $"{_resolvedName}  <size=80%>Lv.{lvl}</size>";
        _nameplateText.color     = _resolvedColor;
    }
    #endregion

    #region Helpers
    private static string PickUniqueName(string nameField)
    {
        // A null or blank field gives "Hunter", and a single entry is returned as it is. Neither
        // is recorded in _usedNames.
        if (string.IsNullOrWhiteSpace(nameField)) return "Hunter";

        string[] parts = nameField.Split(',');
        if (parts.Length == 1)
        {
            string single = parts[0].Trim();
            return string.IsNullOrEmpty(single) ? "Hunter" : single;
        }

        // Blank entries between commas are dropped. For example, "A, B, , C" yields the pool A, B,
        // C.
        var pool = new List<string>(parts.Length);
        foreach (string p in parts)
        {
            string trimmed = p.Trim();
            if (!string.IsNullOrEmpty(trimmed)) pool.Add(trimmed);
        }

        // Fisher-Yates shuffle so each Hunter gets a different order
        for (int i = pool.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            (pool[i], pool[j]) = (pool[j], pool[i]);
        }

        // Prefer unused name; fallback to random if pool exhausted
        foreach (string name in pool)
        {
            // HashSet.Add returns false for a name already taken, so the first free name in the
            // shuffled order is claimed and returned.
            if (_usedNames.Add(name))
                return name;
        }

        // Once every name is taken, a random one is reused, and the Add has no effect.
        string fallback = pool[Random.Range(0, pool.Count)];
        _usedNames.Add(fallback);
        return fallback;
    }

    private static Color PickUniqueColor(Color[] colors)
    {
        if (colors == null || colors.Length == 0) return Color.white;

        // Shuffle color indices
        var indices = new List<int>(colors.Length);
        for (int i = 0; i < colors.Length; i++) indices.Add(i);

        for (int i = indices.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            (indices[i], indices[j]) = (indices[j], indices[i]);
        }

        foreach (int idx in indices)
        {
            Color c = colors[idx];
            if (_usedColors.Add(c))
                return c;
        }

        // When every colour is taken, a random one is returned and shared, without being recorded.
        return colors[Random.Range(0, colors.Length)];
    }

    private void UnsubscribeFromTarget()
    {
        // This only detaches the handler. Callers clear _currentTarget themselves afterwards.
        if (_currentTarget == null) return;
        _currentTarget.Health.OnDied -= OnTargetDied;
    }

    private void Log(string msg)
    {
        if (showDebugLog)
            Debug.Log($"[{_resolvedName}] {msg}");
    }
    #endregion
}
