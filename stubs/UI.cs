// Plain stand-in for Unity's uGUI (no rendering): Canvas, CanvasGroup, RectTransform, Sprite and the UnityEngine.UI graphics as plain data.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode _renderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private Camera _worldCamera;

        public RenderMode renderMode { get => _renderMode; set => _renderMode = value; }
        public Camera worldCamera { get => _worldCamera; set => _worldCamera = value; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float _alpha = 1f;
        [SerializeField] private bool _interactable = true;
        [SerializeField] private bool _blocksRaycasts = true;

        public float alpha { get => _alpha; set => _alpha = value; }
        public bool interactable { get => _interactable; set => _interactable = value; }
        public bool blocksRaycasts { get => _blocksRaycasts; set => _blocksRaycasts = value; }
    }

    // A UI rectangle of sizeDelta around pivot. On a screen-space overlay canvas a UI object's
    // position is its screen pixel position, so the rectangle lies on the screen at transform.position.
    public sealed class RectTransform : Transform
    {
        [SerializeField] private Vector2 _sizeDelta = new Vector2(100f, 100f);
        [SerializeField] private Vector2 _pivot = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get => _sizeDelta; set => _sizeDelta = value; }
        public Vector2 pivot { get => _pivot; set => _pivot = value; }

        /// <summary>
        /// The rect here comes from sizeDelta and pivot only, whereas Unity also adds the anchor
        /// span times the parent size, so the two agree only when the anchors coincide; size
        /// 100x100 with pivot 0.5 gives (-50, -50, 100, 100).
        /// </summary>
        public Rect rect => new Rect(-_pivot.x * _sizeDelta.x, -_pivot.y * _sizeDelta.y, _sizeDelta.x, _sizeDelta.y);
    }

    public static class RectTransformUtility
    {
        // Overlay (no camera): the screen point is taken straight into the rect's local space.
        // With a camera: the camera ray through the point is cut with the rect's plane.
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null)
                return false;

            Vector3 world;
            if (cam == null)
            {
                world = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            }
            else
            {
                Ray ray = cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f));
                Vector3 normal = rect.forward;
                float denom = Vector3.Dot(ray.direction, normal);
                if (Mathf.Abs(denom) < 1e-6f)
                    return false;
                float distance = Vector3.Dot(rect.position - ray.origin, normal) / denom;
                if (distance < 0f)
                    return false;
                world = ray.origin + ray.direction * distance;
            }

            Vector3 local = rect.InverseTransformPoint(world);
            return rect.rect.Contains(new Vector2(local.x, local.y));
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
            => RectangleContainsScreenPoint(rect, screenPoint, null);
    }

    /// <summary>
    /// This stub's Sprite has no members, unlike Unity's, which exposes texture, rect and pivot.
    /// </summary>
    public sealed class Sprite : Object
    {
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : Behaviour
    {
        [SerializeField] private Color _color = Color.white;

        public virtual Color color { get => _color; set => _color = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite _sprite;

        public Sprite sprite { get => _sprite; set => _sprite = value; }
    }

    public class RawImage : Graphic
    {
        [SerializeField] private Texture _texture;

        public Texture texture { get => _texture; set => _texture = value; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : Behaviour
    {
        [SerializeField] private bool _showMaskGraphic = true;

        public bool showMaskGraphic { get => _showMaskGraphic; set => _showMaskGraphic = value; }
    }
}
