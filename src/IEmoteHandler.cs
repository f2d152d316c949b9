namespace CuteRPGPack
{
    /// <summary>
    /// Plays gesture animations. Fires when PlayerInputProvider requests an emote,
    /// or when other systems request one directly.
    /// Emote index is 1-based, matching the StateMachine:Emote trigger values.
    /// </summary>
    public interface IEmoteHandler
    {
        /// <summary>
        /// Index is 1-based, like IInputProvider.OnEmoteTriggered, so zero is never an emote.
        /// </summary>
        void PlayEmote(int index);
    }
}
