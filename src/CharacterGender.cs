/*
 * Two-valued character gender, where Male is the default value 0.
 */
namespace CuteRPGPack
{
    public enum CharacterGender
    {
        Male,
        Female
    }
}
