using System;
using System.Collections.Generic;
using UnityEngine;

namespace CuteRPGPack
{
    /// <summary>
    /// Activates the correct weapon GameObjects based on the current weapon class and level.
    /// Each class rank lasts 5 levels, mapped to index = level / 5.
    /// Multiple weapon classes can be assigned; switch between them at runtime with EquipClass.
    /// Optionally assign a SecondaryWeapon (e.g. Shield) that activates at the same index as the main weapon.
    /// </summary>
    public class WeaponEquipHandler : MonoBehaviour, IWeaponEquipHandler
    {
        [SerializeField] private List<WeaponClassEntry> classes;

        private WeaponClassProvider classProvider;
        private WeaponClassEntry activeClass;
        private ICharacterLevel levelSystem;

        void Awake()
        {
            // Concrete type is fetched because SetCurrentClass is not on IWeaponClassProvider.
            classProvider = GetComponent<WeaponClassProvider>();
            levelSystem   = GetComponent<ICharacterLevel>();
            // Hides every weapon before Start picks one.
            DisableAll();
        }

        void Start()
        {
            if (levelSystem == null)
            {
                Debug.LogError("[WeaponEquipHandler] CharacterLevelSystem not found.");
                // Without a level system, nothing is equipped and level-ups are never handled.
                return;
            }

            // Each level-up re-runs the equip for the new level.
            levelSystem.OnLevelUp += EquipForLevel;

            if (classes != null && classes.Count > 0)
            {
                // The first entry is the default class; others need EquipClass.
                activeClass = classes[0];
                EquipForLevel(levelSystem.Level);
            }
            else
            {
                Debug.LogError("[WeaponEquipHandler] Classes list is empty.");
            }
        }

        void OnDestroy()
        {
            // Unsubscribe so the level system stops calling a destroyed component.
            if (levelSystem != null)
                levelSystem.OnLevelUp -= EquipForLevel;
        }

        /// <summary>
        /// Activates the weapon for the given level, with tier clamped to the available count.
        /// </summary>
        public void EquipForLevel(int level)
        {
            // Does nothing after Unequip or with an empty list.
            if (activeClass?.Weapons == null || activeClass.Weapons.Count == 0) return;

            // Five levels per tier: levels 0–4 give 0, 12 gives 2; with three weapons, 20 clamps
            // to 2, negatives to 0.
            int index = Mathf.Clamp(level / 5, 0, activeClass.Weapons.Count - 1);

            // Clears every class's weapons, so switching class leaves nothing visible from the old
            // one.
            DisableAll();

            GameObject weapon = activeClass.Weapons[index];
            if (weapon != null) weapon.SetActive(true);

            // Activate matching secondary weapon if present
            if (activeClass.SecondaryWeapons != null && index < activeClass.SecondaryWeapons.Count)
            {
                GameObject secondary = activeClass.SecondaryWeapons[index];
                if (secondary != null) secondary.SetActive(true);
            }

            // Compared as IWeaponClass references; SetCurrentClass runs only when the class
            // actually changes, not on each level-up.
            if (classProvider != null && classProvider.Current != (IWeaponClass)activeClass.WeaponClass)
                classProvider.SetCurrentClass(activeClass.WeaponClass);
        }

        /// <summary>
        /// Switches to the given weapon class at the current level.
        /// The class must be registered in the Classes list.
        /// </summary>
        public void EquipClass(WeaponClassData data, int level)
        {
            // An unregistered class is ignored and the active class stays as it is.
            WeaponClassEntry entry = classes?.Find(c => c.WeaponClass == data);
            if (entry == null) return;

            activeClass = entry;
            EquipForLevel(level);
        }

        public void Unequip()
        {
            DisableAll();
            // Later level-ups do nothing until EquipClass sets a class again.
            activeClass = null;
            classProvider?.SetCurrentClass(null);
        }

        private void DisableAll()
        {
            // Null entries and null lists are skipped.
            if (classes == null) return;
            foreach (WeaponClassEntry entry in classes)
            {
                if (entry?.Weapons != null)
                    foreach (GameObject go in entry.Weapons)
                        if (go != null) go.SetActive(false);

                if (entry?.SecondaryWeapons != null)
                    foreach (GameObject go in entry.SecondaryWeapons)
                        if (go != null) go.SetActive(false);
            }
        }
    }
}
