/*
 * Spins a skybox by advancing the material's _Rotation float at rotationSpeed degrees per second,
 * starting from the value the material already holds. The value is reset to 0 when the component
 * is disabled.
 */
using UnityEngine;

namespace My.DemoScene
{
    public class SkyRotator : MonoBehaviour
    {
        public Material skyboxMaterial;
        public float   rotationSpeed = 1f;

        private float _angle;

        private void Start()
        {
            if (skyboxMaterial != null)
                _angle = skyboxMaterial.GetFloat("_Rotation");
        }

        private void Update()
        {
            if (skyboxMaterial == null) return;
            // Wraps at 360, for example 359.5 plus 1 becomes 0.5; a negative speed gives negative
            // angles, because the C# remainder keeps the sign.
            _angle = (_angle + rotationSpeed * Time.deltaTime) % 360f;
            skyboxMaterial.SetFloat("_Rotation", _angle);
        }

        private void OnDisable()
        {
            // Resets the shared material to 0 so it is not left wherever the rotation stopped.
            if (skyboxMaterial != null)
                skyboxMaterial.SetFloat("_Rotation", 0f);
        }
    }
}
