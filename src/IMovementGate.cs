/*
 * Single-flag contract that reports whether movement is currently allowed.
 */
namespace CuteRPGPack
{
    public interface IMovementGate
    {
        bool CanMove { get; }
    }
}
