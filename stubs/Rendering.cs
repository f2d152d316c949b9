// Plain stand-in for Unity's rendering types (no rendering): cameras project points, materials and property blocks
// store values, renderers and particle systems keep their state, ScreenCapture writes a blank placeholder PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum TextureDimension { Unknown = -1, None = 0, Any = 1, Tex2D = 2, Tex3D = 3, Cube = 4, Tex2DArray = 5, CubeArray = 6 }
}

namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public class Texture : Object { }

    public struct RenderTextureDescriptor
    {
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
            msaaSamples = 1;
            useMipMap = false;
            dimension = TextureDimension.Tex2D;
        }

        public int width { get; set; }
        public int height { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public int depthBufferBits { get; set; }
        public int msaaSamples { get; set; }
        public bool useMipMap { get; set; }
        public TextureDimension dimension { get; set; }
    }

    public class RenderTexture : Texture
    {

        private readonly RenderTextureDescriptor _descriptor;

        public RenderTexture(RenderTextureDescriptor desc)
        {
            _descriptor = desc;
        }

        public int width => _descriptor.width;
        public int height => _descriptor.height;

        /// <summary>
        /// Create only returns true and Release does nothing, whereas Unity allocates and frees the
        /// texture on the GPU.
        /// </summary>
        public bool Create() => true;
        public void Release() { }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

        /// <summary>
        /// IDs here count up from 1 in the order names are first requested, so their values differ
        /// from Unity's. As in Unity, each name keeps one ID.
        /// </summary>
        public static int PropertyToID(string name)
        {
            if (!_ids.TryGetValue(name, out int id))
            {
                id = _ids.Count + 1;
                _ids[name] = id;
            }
            return id;
        }

        /// <summary>
        /// Any name gives a shader here, made and cached on first request. Unity's Shader.Find
        /// returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!_shaders.TryGetValue(name, out Shader shader))
            {
                shader = new Shader { name = name };
                _shaders[name] = shader;
            }
            return shader;
        }
    }

    /// <summary>A property store. HasProperty is true for properties that were set (the stand-in's shaders declare none).</summary>
    public class Material : Object
    {
        private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var pair in source._values) _values[pair.Key] = pair.Value;
        }

        public Shader shader { get; set; }

        public bool HasProperty(int nameID) => _values.ContainsKey(nameID);

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => _values[nameID] = value;
        public Color GetColor(int nameID) => _values.TryGetValue(nameID, out object v) && v is Color c ? c : default;

        public void SetFloat(string name, float value) => _values[Shader.PropertyToID(name)] = value;
        public float GetFloat(string name) => _values.TryGetValue(Shader.PropertyToID(name), out object v) && v is float f ? f : 0f;
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> Values = new Dictionary<int, object>();

        public void SetColor(int nameID, Color value) => Values[nameID] = value;
        public Color GetColor(int nameID) => Values.TryGetValue(nameID, out object v) && v is Color c ? c : default;
        public void Clear() => Values.Clear();
    }

    public class Renderer : Component
    {
        [SerializeField] private bool _enabled = true;
        private readonly MaterialPropertyBlock _block = new MaterialPropertyBlock();

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        // No culling: a renderer is visible when it is enabled and its object is active.
        public bool isVisible => _enabled && gameObject.activeInHierarchy;

        [field: SerializeField] public Material sharedMaterial { get; set; }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.Clear();
            foreach (var pair in _block.Values) properties.Values[pair.Key] = pair.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _block.Clear();
            if (properties == null) return;
            foreach (var pair in properties.Values) _block.Values[pair.Key] = pair.Value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        // Nothing is drawn, so there are no trail points to remove.
        public void Clear() { }
    }

    public class ParticleSystemRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        private bool _playing;

        public bool isPlaying => _playing;

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps._playing) continue;
                ps._playing = true;
                Console.WriteLine("[Particles] " + ps.name);
            }
        }

        // No particles are simulated, so both stop behaviours end the play at once.
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps._playing = false;
        }

        private ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }

    public class Camera : Behaviour
    {
        [field: SerializeField] public float fieldOfView { get; set; } = 60f;
        [field: SerializeField] public float nearClipPlane { get; set; } = 0.3f;
        [field: SerializeField] public RenderTexture targetTexture { get; set; }

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera cam in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                {
                    if (cam.enabled && cam.CompareTag("MainCamera")) return cam;
                }
                return null;
            }
        }

        private float PixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        private float PixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        private float TanHalfFov => (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        // Pinhole projection from the camera's position and rotation (scale ignored, as in Unity).
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float aspect = PixelWidth / PixelHeight;
            float x = (local.x / (local.z * TanHalfFov * aspect) + 1f) * 0.5f * PixelWidth;
            float y = (local.y / (local.z * TanHalfFov) + 1f) * 0.5f * PixelHeight;
            return new Vector3(x, y, local.z);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float aspect = PixelWidth / PixelHeight;
            float dx = (pos.x / PixelWidth * 2f - 1f) * TanHalfFov * aspect;
            float dy = (pos.y / PixelHeight * 2f - 1f) * TanHalfFov;
            Vector3 direction = transform.rotation * new Vector3(dx, dy, 1f);
            return new Ray(transform.position + direction * nearClipPlane, direction);
        }
    }

    public static class RenderSettings
    {
        static RenderSettings()
        {
            EngineHost.Unloaded += Reset;
            Reset();
        }

        public static bool fog { get; set; }
        public static Color fogColor { get; set; }

        private static void Reset()
        {
            fog = false;
            fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
        }
    }

    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 1);

        /// <summary>Writes a 1x1 black PNG as a placeholder (nothing is rendered) and prints the path.</summary>
        public static void CaptureScreenshot(string filename, int superSize)
        {
            // superSize is not read: every capture is the same 1x1 image, whereas Unity multiplies
            // the capture resolution by it.
            string folder = Path.GetDirectoryName(Path.GetFullPath(filename));
            Directory.CreateDirectory(folder);
            using (var file = File.Create(filename))
            {
                file.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
                // 1x1, 8-bit RGB, no interlace.
                WriteChunk(file, "IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 2, 0, 0, 0 });
                var pixels = new MemoryStream();
                using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
                {
                    zlib.Write(new byte[] { 0, 0, 0, 0 }); // filter byte, then R G B
                }
                WriteChunk(file, "IDAT", pixels.ToArray());
                WriteChunk(file, "IEND", new byte[0]);
            }
            Console.WriteLine("[Screenshot] " + filename);
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var chunk = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) chunk[i] = (byte)type[i];
            Array.Copy(data, 0, chunk, 4, data.Length);
            WriteBigEndian(stream, (uint)data.Length);
            stream.Write(chunk);
            WriteBigEndian(stream, Crc32.Compute(chunk));
        }

        private static void WriteBigEndian(Stream stream, uint value)
        {
            stream.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        }
    }

    // Gizmos are editor drawing: nothing to do here.
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
