/*
 * Keyboard test controls read through the Input System each frame: plus or equals raises the level
 * on CharacterLevelSystem, minus lowers it, and 1 to 3 equip a configured weapon class at the
 * current level. The level system is required; the equip handler may be absent.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace CuteRPGPack
{
    public class LevelTestInput : MonoBehaviour
    {
        [Header("Level")]
        [SerializeField] private float holdInterval = 0.1f;

        [Header("Class Switching (1-2-3)")]
        [SerializeField] private WeaponClassData[] weaponClasses;

        private CharacterLevelSystem levelSystem;
        private WeaponEquipHandler equipHandler;
        private float holdTimer;

        private void Awake()
        {
            levelSystem = GetComponent<CharacterLevelSystem>();
            equipHandler = GetComponent<WeaponEquipHandler>();
        }

        private void Update()
        {
            Keyboard kb = Keyboard.current;
            if (kb == null || levelSystem == null) return;

            // A fresh press steps at once; while held, the timer fires one more step each time it
            // reaches holdInterval, so 0.1 gives about ten levels per second.
            if (kb.numpadPlusKey.isPressed || kb.equalsKey.isPressed)
            {
                holdTimer += Time.deltaTime;
                if (kb.numpadPlusKey.wasPressedThisFrame || kb.equalsKey.wasPressedThisFrame)
                    ChangeLevel(1);
                else if (holdTimer >= holdInterval)
                {
                    holdTimer = 0f;
                    ChangeLevel(1);
                }
            }
            else
            {
                holdTimer = 0f;
            }

            // Lowering has no hold-repeat: one step per press.
            if (kb.numpadMinusKey.wasPressedThisFrame || kb.minusKey.wasPressedThisFrame)
                ChangeLevel(-1);

            if (weaponClasses != null)
            {
                if (kb.digit1Key.wasPressedThisFrame) SwitchClass(0);
                if (kb.digit2Key.wasPressedThisFrame) SwitchClass(1);
                if (kb.digit3Key.wasPressedThisFrame) SwitchClass(2);
            }
        }

        private void ChangeLevel(int delta)
        {
            if (delta > 0) levelSystem.IncreaseLevel(1);
            else levelSystem.DecreaseLevel(1);
            Debug.Log($"[LevelTest] Level: {levelSystem.Level}");
        }

        /// <summary>
        /// Indices past the array and empty entries are ignored.
        /// </summary>
        private void SwitchClass(int index)
        {
            if (index >= weaponClasses.Length) return;
            if (weaponClasses[index] == null) return;

            equipHandler?.EquipClass(weaponClasses[index], levelSystem.Level);
            Debug.Log($"[LevelTest] Class: {weaponClasses[index].ClassName}");
        }
    }
}
