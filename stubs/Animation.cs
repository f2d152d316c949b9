// Plain stand-in for Unity's animation types (no skinning, no cross-fades): the Animator keeps its parameters, layer
// weights and the played state per layer, advances it each frame and sends the clip's animation events. Its controller
// holds the clips, a default state, layer weights, exit-time and trigger transitions, and 1D blend trees that pick the nearest motion.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public string functionName;
        public float time;
        public float floatParameter;
        public int intParameter;
        public string stringParameter;
        public Object objectReferenceParameter;
    }

    /// <summary>A clip with a name, a length and events. length and isLooping are settable here (Unity reads them from the clip's curves and settings).</summary>
    public class AnimationClip : Object
    {
        private readonly List<AnimationEvent> _events = new List<AnimationEvent>();

        public float length { get; set; }
        public bool isLooping { get; set; }

        public AnimationEvent[] events => _events.ToArray();

        public void AddEvent(AnimationEvent evt)
        {
            _events.Add(evt);
            _events.Sort((a, b) => a.time.CompareTo(b.time));
        }
    }

    /// <summary>A controller asset: its clips (states play the clip of the same name) and its layer count, both settable here.</summary>
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
        public int layerCount { get; set; } = 1;

        /// <summary>Default weights of layers above the base (which starts at 1); a layer not named here starts at 0.</summary>
        public Dictionary<int, float> layerWeights { get; } = new Dictionary<int, float>();

        /// <summary>The state layer 0 starts in.</summary>
        public string defaultState { get; set; }

        /// <summary>Exit-time transitions: when a state's clip has played to its end, the layer goes on to the named state.</summary>
        public Dictionary<string, string> exitTransitions { get; } = new Dictionary<string, string>();

        /// <summary>Any-state transitions on the base layer: setting the named trigger plays the state and consumes the trigger.</summary>
        public Dictionary<string, string> triggerTransitions { get; } = new Dictionary<string, string>();

        /// <summary>1D blend trees by state name: the state plays the motion whose threshold is nearest the parameter.</summary>
        public Dictionary<string, BlendTree> blendTrees { get; } = new Dictionary<string, BlendTree>();
    }

    public sealed class BlendTree
    {
        public string blendParameter;
        public float[] thresholds;
        public AnimationClip[] motions;
    }

    public sealed class AvatarMask : Object { }

    public struct AnimatorStateInfo
    {
        internal int _shortNameHash;
        internal float _normalizedTime;

        public float normalizedTime => _normalizedTime;

        public bool IsName(string name) => Animator.StringToHash(name) == _shortNameHash;
    }

    public class Animator : Behaviour
    {
        private sealed class LayerState
        {
            public float Weight;
            public int Hash;
            public AnimationClip Clip;
            public AnimationEvent[] Events = new AnimationEvent[0];
            public bool[] Fired = new bool[0];
            public float Time;
            public float LoopStart;
            public int Version;
        }

        [SerializeField] private RuntimeAnimatorController _controller;

        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        private LayerState[] _layers;
        private RuntimeAnimatorController _layersFor;

        public float speed { get; set; } = 1f;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return _controller; }
            set { _controller = value; }
        }

        public int layerCount => Layers.Length;

        // Rebuilt when the controller changes (Unity resets the Animator then).
        private LayerState[] Layers
        {
            get
            {
                if (_layers == null || !ReferenceEquals(_layersFor, _controller))
                {
                    _layersFor = _controller;
                    int count = _controller != null ? _controller.layerCount : 0;
                    _layers = new LayerState[count];
                    for (int i = 0; i < count; i++)
                    {
                        _layers[i] = new LayerState { Weight = i == 0 ? 1f : _controller.layerWeights.TryGetValue(i, out float w) ? w : 0f };
                    }
                }
                return _layers;
            }
        }

        /// <summary>Unity's hash of a state or parameter name: the CRC-32 of the string.</summary>
        public static int StringToHash(string name) => unchecked((int)Crc32.Compute(System.Text.Encoding.UTF8.GetBytes(name)));

        // ---- Parameters --------------------------------------------------------

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => _floats[id] = value;

        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(StringToHash(name), value, dampTime, deltaTime);

        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            float current = GetFloat(id);
            float t = dampTime > 0f ? 1f - (float)Math.Exp(-deltaTime / dampTime) : 1f;
            _floats[id] = current + (value - current) * t;
        }

        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => _floats.TryGetValue(id, out float v) ? v : 0f;

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => _bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => _bools.TryGetValue(id, out bool v) && v;

        // A trigger is a bool that stays set until a transition consumes it or ResetTrigger.
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));

        public void SetTrigger(int id)
        {
            if (_controller != null && Layers.Length > 0)
            {
                foreach (var transition in _controller.triggerTransitions)
                {
                    if (StringToHash(transition.Key) != id) continue;
                    Enter(Layers[0], StringToHash(transition.Value), 0f);
                    _bools[id] = false;
                    return;
                }
            }
            _bools[id] = true;
        }

        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => _bools[id] = false;

        // ---- Layers --------------------------------------------------------------

        public float GetLayerWeight(int layerIndex) => layerIndex >= 0 && layerIndex < Layers.Length ? Layers[layerIndex].Weight : 0f;

        public void SetLayerWeight(int layerIndex, float weight)
        {
            if (layerIndex >= 0 && layerIndex < Layers.Length) Layers[layerIndex].Weight = weight;
        }

        // ---- States --------------------------------------------------------------

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            LayerState state = LayerOf(layer);
            if (state == null) return;
            int hash = StringToHash(stateName);
            // The default time restarts a different state and leaves the current one running.
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (state.Hash == hash && state.Version > 0) return;
                normalizedTime = 0f;
            }
            Enter(state, hash, normalizedTime);
        }

        // No blending: the cross-fade switches to the target state at once.
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            LayerState state = LayerOf(layer);
            if (state == null) return;
            int hash = StringToHash(stateName);
            AnimationClip clip = FindClip(hash);
            float length = clip != null && clip.length > 0f ? clip.length : 1f;
            Enter(state, hash, fixedTimeOffset / length);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            LayerState state = LayerOf(layerIndex);
            if (state == null) return default;
            return new AnimatorStateInfo { _shortNameHash = state.Hash, _normalizedTime = state.Time / StateLength(state) };
        }

        private LayerState LayerOf(int layer)
        {
            LayerState[] layers = Layers;
            if (layer < 0) layer = 0;
            return layer < layers.Length ? layers[layer] : null;
        }

        private AnimationClip FindClip(int hash)
        {
            if (_controller == null || _controller.animationClips == null) return null;
            foreach (var tree in _controller.blendTrees)
            {
                if (StringToHash(tree.Key) != hash) continue;
                float value = GetFloat(tree.Value.blendParameter);
                int nearest = 0;
                for (int i = 1; i < tree.Value.thresholds.Length; i++)
                {
                    if (Math.Abs(tree.Value.thresholds[i] - value) < Math.Abs(tree.Value.thresholds[nearest] - value)) nearest = i;
                }
                return tree.Value.motions[nearest];
            }
            foreach (AnimationClip clip in _controller.animationClips)
            {
                if (clip != null && StringToHash(clip.name) == hash) return clip;
            }
            return null;
        }

        // A state without a clip lasts one second, as an empty state does in Unity.
        private static float StateLength(LayerState state) => state.Clip != null && state.Clip.length > 0f ? state.Clip.length : 1f;

        private void Enter(LayerState state, int hash, float normalizedTime)
        {
            state.Hash = hash;
            state.Clip = FindClip(hash);
            state.Events = state.Clip != null ? state.Clip.events : new AnimationEvent[0];
            state.Fired = new bool[state.Events.Length];
            state.Time = normalizedTime * StateLength(state);
            state.LoopStart = 0f;
            state.Version++;
            // Events before the start time do not fire for this play.
            for (int i = 0; i < state.Events.Length; i++)
            {
                state.Fired[i] = state.Events[i].time < state.Time;
            }
        }

        // ---- Frame -----------------------------------------------------------------

        protected internal override void EngineAwake()
        {
            if (_controller?.defaultState != null && Layers.Length > 0) Enter(Layers[0], StringToHash(_controller.defaultState), 0f);
        }

        protected internal override void EngineUpdate()
        {
            float dt = Time.deltaTime * speed;
            LayerState[] layers = Layers;
            for (int i = 0; i < layers.Length; i++)
            {
                LayerState state = layers[i];
                if (state.Version == 0) continue;
                int version = state.Version;
                float t = state.Time + dt;
                float length = StateLength(state);
                AnimationClip blended = FindClip(state.Hash);
                if (blended != null && state.Clip != null && blended != state.Clip)
                {
                    // A blend tree moved to another motion: keep the phase.
                    float phase = (state.Time - state.LoopStart) / length;
                    state.Clip = blended;
                    state.Events = blended.events;
                    state.LoopStart = state.Time - phase * StateLength(state);
                    state.Fired = Array.ConvertAll(state.Events, e => e.time < phase * StateLength(state));
                }
                if (state.Clip != null && state.Clip.isLooping)
                {
                    while (state.LoopStart + length <= t)
                    {
                        if (!FireDue(state, i, length, version)) break;
                        state.LoopStart += length;
                        Array.Clear(state.Fired, 0, state.Fired.Length);
                    }
                    if (state.Version != version) continue;
                    state.Time = t;
                    FireDue(state, i, t - state.LoopStart, version);
                }
                else
                {
                    state.Time = t;
                    FireDue(state, i, t, version);
                    if (state.Version == version && t >= length && _controller != null)
                    {
                        foreach (var exit in _controller.exitTransitions)
                        {
                            if (StringToHash(exit.Key) == state.Hash) { Enter(state, StringToHash(exit.Value), 0f); break; }
                        }
                    }
                }
            }
        }

        // Sends the unfired events up to clipTime; false when an event's receiver played another state.
        private bool FireDue(LayerState state, int layer, float clipTime, int version)
        {
            for (int e = 0; e < state.Events.Length; e++)
            {
                if (state.Fired[e] || state.Events[e].time > clipTime) continue;
                state.Fired[e] = true;
                // Events of layers with no weight are not sent.
                if (layer > 0 && state.Weight <= 0f) continue;
                Send(state.Events[e]);
                if (state.Version != version) return false;
            }
            return true;
        }

        private void Send(AnimationEvent evt)
        {
            if (string.IsNullOrEmpty(evt.functionName)) return;
            Type parameter = null;
            foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
            {
                MethodInfo m = EngineHost.FindMessage(mb.GetType(), evt.functionName);
                if (m == null) continue;
                ParameterInfo[] ps = m.GetParameters();
                parameter = ps.Length == 1 ? ps[0].ParameterType : null;
                break;
            }
            object arg = null;
            if (parameter == typeof(float)) arg = evt.floatParameter;
            else if (parameter == typeof(int)) arg = evt.intParameter;
            else if (parameter == typeof(string)) arg = evt.stringParameter;
            else if (parameter == typeof(AnimationEvent)) arg = evt;
            else if (parameter != null && typeof(Object).IsAssignableFrom(parameter)) arg = evt.objectReferenceParameter;
            gameObject.SendMessage(evt.functionName, arg, SendMessageOptions.DontRequireReceiver);
        }
    }

    // CRC-32 (IEEE), used by Animator.StringToHash and the PNG chunks of ScreenCapture.
    internal static class Crc32
    {
        private static readonly uint[] Table = BuildTable();

        private static uint[] BuildTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }

        public static uint Compute(byte[] data) => Compute(data, 0, data.Length);

        public static uint Compute(byte[] data, int offset, int count)
        {
            uint crc = 0xFFFFFFFFu;
            for (int i = offset; i < offset + count; i++)
            {
                crc = Table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFFu;
        }
    }
}
