using UnityEngine;

namespace CuteRPGPack
{
    /// <summary>
    /// Scene anchor marking the character's respawn location.
    /// </summary>
    public class RespawnPoint : MonoBehaviour
    {
        /// <summary>
        /// Read live from the transform, so moving the anchor moves the respawn spot.
        /// </summary>
        public Vector3 Position => transform.position;
    }
}
