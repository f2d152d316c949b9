/*
 * Contract for anything that exposes a display name string.
 */
namespace CuteRPGPack
{
    public interface INameable
    {
        string DisplayName { get; }
    }
}
