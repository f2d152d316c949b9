/*
 * Blends the weights of the animator's holding layers and tracks whether an attack clip is
 * playing. SetHoldingLayer and ClearHoldingLayers only write target weights. Update then eases
 * each holding layer's actual weight toward its target every frame, so weapon swaps fade in and
 * out. PlayAttack plays a clip on the base layer and sets IsAttackPlaying; a coroutine timed to
 * the clip's length clears it again.
 */
using System.Collections;
using UnityEngine;

namespace CuteRPGPack
{
    /// <summary>
    /// Implements IAnimatorLayerController.
    /// Manages smooth layer weight transitions for holding and attack layers.
    /// </summary>
    public class AnimatorLayerController : MonoBehaviour, IAnimatorLayerController
    {
        [SerializeField] private Animator animator;

        /// <summary>
        /// Layers 1 through this count are treated as holding layers, and layer 0 is never touched
        /// by the blending; the count must stay below animator.layerCount because targetWeights is
        /// indexed by layer number.
        /// </summary>
        [Tooltip("Number of holding layers (layers 1..holdingLayerCount)")]
        [SerializeField] private int   holdingLayerCount = 3;

        [SerializeField] private float layerBlendSpeed   = 8f;

        public bool IsAttackPlaying { get; private set; }

        /// <summary>
        /// Indexed by animator layer number, so slot 0 exists but the holding logic never reads or
        /// writes it.
        /// </summary>
        private float[] targetWeights;

        private void Awake()
        {
            // Sized from the animator's layer count, so the animator reference must be assigned
            // before Awake runs.
            targetWeights = new float[animator.layerCount];
        }

        private void Update()
        {
            SmoothLayerWeights();
        }

        private void SmoothLayerWeights()
        {
            for (int i = 1; i <= holdingLayerCount; i++)
            {
                float current = animator.GetLayerWeight(i);
                float target  = targetWeights[i];
                // Lerp by layerBlendSpeed * deltaTime: at 8 and 60 fps the factor is about 0.133,
                // so a gap of 1 shrinks to about 0.867 in one frame; once within 0.001 the weight
                // snaps to the target so it settles exactly.
                if (Mathf.Abs(current - target) > 0.001f)
                    animator.SetLayerWeight(i, Mathf.Lerp(current, target, layerBlendSpeed * Time.deltaTime));
                else
                    animator.SetLayerWeight(i, target);
            }
        }

        public void SetHoldingLayer(IWeaponClass weaponClass)
        {
            for (int i = 1; i <= holdingLayerCount; i++)
            {
                targetWeights[i] = 0f;
            }

            // A null weapon leaves every holding layer fading toward zero.
            if (weaponClass == null) return;

            int layer = weaponClass.HoldingLayerIndex;
            // An index outside 1..holdingLayerCount is ignored, so all holding layers fade out as
            // if no weapon were held.
            if (layer >= 1 && layer <= holdingLayerCount)
                targetWeights[layer] = weaponClass.HoldingWeight;
        }

        public void ClearHoldingLayers()
        {
            for (int i = 1; i <= holdingLayerCount; i++)
            {
                targetWeights[i] = 0f;
            }
        }

        public void PlayAttack(int index, IWeaponClass weaponClass)
        {
            if (weaponClass?.AttackClips == null) return;
            if (index < 0 || index >= weaponClass.AttackClips.Length) return;

            AnimationClip clip = weaponClass.AttackClips[index];
            if (clip == null) return;

            // Cancels the previous attack's timer so its end cannot clear IsAttackPlaying while
            // the new clip is still running.
            StopAllCoroutines();
            // Plays by clip name on layer 0 from the start, so the animator needs a state whose
            // name matches the clip's name.
            animator.Play(clip.name, 0, 0f);
            IsAttackPlaying = true;
            StartCoroutine(WaitForAttackEnd(clip.length));
        }

        private IEnumerator WaitForAttackEnd(float duration)
        {
            // Waits in scaled time for the clip's length, so the flag follows clip duration rather
            // than the animator's actual state.
            yield return new WaitForSeconds(duration);
            IsAttackPlaying = false;
        }
    }
}
