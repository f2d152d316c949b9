/*
 * Holds the current weapon class and raises OnClassChanged on every SetCurrentClass, even for the
 * same class or null. Late subscribers must read Current, since events are not replayed.
 */
using System;
using UnityEngine;

namespace CuteRPGPack
{
    public class WeaponClassProvider : MonoBehaviour, IWeaponClassProvider
    {
        public IWeaponClass Current { get; private set; }

        public event Action<IWeaponClass> OnClassChanged;
        public event Action OnWeaponVisualChanged;

        public void SetCurrentClass(IWeaponClass weaponClass)
        {
            Current = weaponClass;
            OnClassChanged?.Invoke(Current);
        }

        public void NotifyWeaponVisualChanged()
        {
            OnWeaponVisualChanged?.Invoke();
        }
    }
}
