/*
 * Plays a facial expression by index: the index picks an entry from the settings' Expressions
 * list, and that entry's state is started on the configured expression layer.
 */
using UnityEngine;

namespace CuteRPGPack
{
    public class EmoteHandler : MonoBehaviour, IEmoteHandler
    {
        [SerializeField] private Animator animator;
        [SerializeField] private AnimatorBuilderSettings settings;

        public void PlayEmote(int index)
        {
            if (settings == null) return;
            if (settings.ExpressionLayerIndex < 0) return;
            if (settings.Expressions == null) return;
            if (index < 0 || index >= settings.Expressions.Count) return;

            AnimatorBuilderSettings.ExpressionEntry entry = settings.Expressions[index];
            if (string.IsNullOrEmpty(entry.StateName)) return;

            // Normalized time 0 restarts the state from its beginning even if it is already
            // playing.
            animator.Play(entry.StateName, settings.ExpressionLayerIndex, 0f);
        }
    }
}
