using CuteRPGPack;
using UnityEngine;

// =============================================================================
// HunterData.cs
// Configuration asset for a Hunter character, read by HunterBrain. Holds the
// name pool, nameplate colours, loadout, starting level and the timings and
// thresholds of the town-idle / hunting / kiting loop.
//
// Key notes:
//   - hunterName is a comma-separated pool; each Hunter in the scene picks a
//     name not yet taken (a single name is used as is).
//   - nameColors works the same way: each Hunter picks an unused colour.
//   - Health thresholds are fractions of max health (0.30 = 30%).
//   - Expression indices follow CustomizerLibrary.expressionSets (see
//     HunterBrain.cs).
// =============================================================================
[CreateAssetMenu(fileName = "NewHunter", menuName = "CuteRPGPack/Hunter Data")]
public class HunterData : ScriptableObject
{
    // -------------------------------------------------------------------------
    // Identity
    // -------------------------------------------------------------------------
    [Header("Identity")]
    [Tooltip("Comma-separated name pool, e.g. \"Aria, Bram, Cora\". Each Hunter picks an unused one.")]
    public string hunterName = "Hunter";
    [Tooltip("Nameplate colour pool. Each Hunter picks an unused one.")]
    public Color[] nameColors = { Color.white };

    // -------------------------------------------------------------------------
    // Loadout
    // -------------------------------------------------------------------------
    [Header("Loadout")]
    public WeaponClassData startingClass;
    [Tooltip("Used unless the HeroMenuController suggests an armor for the class.")]
    public ArmorType       armorType;
    public CharacterGender gender;
    [Min(1)] public int    startingLevel = 1;

    // -------------------------------------------------------------------------
    // Town
    // -------------------------------------------------------------------------
    [Header("Town")]
    [Tooltip("Max random delay added to the first town idle, so Hunters leave at different times.")]
    public float initialStaggerMax = 4f;
    [Tooltip("Seconds spent idling in town before hunting.")]
    public float townIdleTime = 4f;

    // -------------------------------------------------------------------------
    // Hunting
    // -------------------------------------------------------------------------
    [Header("Hunting")]
    [Tooltip("Monsters down to this many levels below the Hunter are targets (never below level 1).")]
    [Min(0)] public int levelRangeBelow = 5;
    [Tooltip("Monsters up to this many levels above the Hunter are targets.")]
    [Min(0)] public int levelRangeAbove = 8;

    // -------------------------------------------------------------------------
    // Retreat
    // -------------------------------------------------------------------------
    [Header("Retreat")]
    [Tooltip("Kite away below this health fraction; leave town again only above 1 - this.")]
    [Range(0f, 1f)] public float retreatHealthThreshold = 0.30f;
    [Tooltip("How far to run from the target when kiting.")]
    public float kiteDistance = 10f;
    [Tooltip("Seconds to wait after kiting before hunting again.")]
    public float kiteRecoveryTime = 3f;

    // -------------------------------------------------------------------------
    // Progression
    // -------------------------------------------------------------------------
    [Header("Progression")]
    [Tooltip("Level the equipment upgrades are scaled against.")]
    [Min(1)] public int maxLevel = 100;
    [Tooltip("Upgrade the weapon every N levels.")]
    [Min(1)] public int weaponUpgradeInterval = 5;
    [Tooltip("Upgrade the armor every N levels.")]
    [Min(1)] public int armorUpgradeInterval = 10;

    // -------------------------------------------------------------------------
    // Expressions
    // 0=Idle 1=Happy 2=Sad 3=Flirty 4=Angry 5=Scared 6=Confused 7=Blank
    // 8=NearOK 9=HitL 10=HitR 11=Attack 12=Dodge 13=Wink 14=Excited
    // 15=Sleepy 16=KO 17=Dizzy 18=Shh 19=Bored
    // -------------------------------------------------------------------------
    [Header("Expressions")]
    public int idleExpressionIndex    = 0;
    public int huntingExpressionIndex = 4;
    public int kitingExpressionIndex  = 5;
    public int levelUpExpressionIndex = 14;
    [Tooltip("Dizzy face below this health fraction.")]
    [Range(0f, 1f)] public float dizzyHealthThreshold = 0.15f;
}
