/*
 * Unity asset that stores the inputs an Animator Builder window reads: four base-layer clips, one
 * upper-body avatar mask shared by every holding layer, and an editable list of named expression
 * clips.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CuteRPGPack
{
    [CreateAssetMenu(fileName = "AnimatorBuilderSettings", menuName = "CuteRPGPack/Animator Builder Settings")]
    public class AnimatorBuilderSettings : ScriptableObject
    {
        [Header("Base Layer Animations")]
        public AnimationClip IdleClip;
        public AnimationClip WalkClip;
        public AnimationClip RunClip;
        public AnimationClip JumpClip;

        [Header("Holding Layers")]
        [Tooltip("Avatar mask for all holding layers (upper body)")]
        public AvatarMask HoldingMask;

        [Header("Expressions")]
        [Tooltip("Add/remove entries here. Press Build in Animator Builder window to apply.")]
        public List<ExpressionEntry> Expressions = new List<ExpressionEntry>();

        /// <summary>
        /// Hidden from the Inspector and starting at -1, so code sets it rather than a person
        /// editing it by hand.
        /// </summary>
        [HideInInspector]
        public int ExpressionLayerIndex = -1;

        /// <summary>
        /// Serializable so that each entry is saved inside the Expressions list.
        /// </summary>
        [System.Serializable]
        public class ExpressionEntry
        {
            [Tooltip("State name in the Animator Controller")]
            public string StateName;
            public AnimationClip Clip;
        }
    }
}
