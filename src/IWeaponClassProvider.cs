using System;

namespace CuteRPGPack
{
    public interface IWeaponClassProvider
    {
        IWeaponClass Current { get; }
        /// <summary>
        /// For the point where balance data is fully applied, use OnWeaponVisualChanged.
        /// </summary>
        event Action<IWeaponClass> OnClassChanged;

        /// <summary>
        /// Fires once per equip, after all balance data (speeds, damage, cooldowns) is applied.
        /// Provider is now guaranteed to have the correct state — safe to trigger RefreshSpeed() here.
        /// </summary>
        event Action OnWeaponVisualChanged;
    }
}
