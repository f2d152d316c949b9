using System.Collections.Generic;
using UnityEngine;

namespace CuteRPGPack
{
    /// <summary>
    /// Maps one WeaponClassData asset to its progression weapon list.
    /// SecondaryWeapons holds the optional off-hand weapon (e.g. shield) that activates at the same index as Weapons.
    /// </summary>
    [System.Serializable]
    public class WeaponClassEntry
    {
        public WeaponClassData WeaponClass;
        public List<GameObject> Weapons;
        [Tooltip("Secondary weapon (e.g. Shield). Activated at the same index as Weapons.")]
        public List<GameObject> SecondaryWeapons;
    }
}
