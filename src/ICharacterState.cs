namespace CuteRPGPack
{
    /// <summary>
    /// Represents a single behavioral state of a character (Idle, Moving, Jumping, etc.).
    /// </summary>
    public interface ICharacterState
    {
        /// <summary>
        /// Enter on entry, Update each tick while active, Exit on leaving.
        /// </summary>
        void Enter();
        void Update();
        void Exit();
    }
}
