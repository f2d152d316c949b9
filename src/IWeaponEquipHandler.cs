/*
 * Equip contract; WeaponEquipHandler picks weapon index level / 5, clamped, so level 12 gives
 * index 2.
 */
namespace CuteRPGPack
{
    public interface IWeaponEquipHandler
    {
        void EquipForLevel(int level);
        void Unequip();
    }
}
