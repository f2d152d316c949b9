/*
 * Names three armor categories: heavy armor, light armor and robe.
 */
namespace CuteRPGPack
{
    public enum ArmorType
    {
        HeavyArmor,
        LightArmor,
        Robe
    }
}
