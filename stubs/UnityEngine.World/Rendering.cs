// Stand-in for UnityEngine's rendering types (Renderer, SpriteRenderer, LineRenderer, Material, Shader,
// MaterialPropertyBlock, ParticleSystem, Camera, Screen, RenderSettings, Gizmos): a plain engine
// replacement written from src/'s callers. Nothing is drawn; values are stored.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Ids for names (shader properties, animator parameters): one per distinct name.</summary>
    internal static class NameIds
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        internal static int Of(string name)
        {
            lock (ids) return ids.TryGetValue(name ?? "", out int id) ? id : ids[name ?? ""] = 1000 + ids.Count;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (found) return found.TryGetValue(name, out Shader s) ? s : found[name] = new Shader { name = name };
        }
        public static int PropertyToID(string name) => NameIds.Of(name);
    }

    public class Material : Object
    {
        /// <summary>
        /// The shader is ignored here; Unity's material keeps it as its shader.
        /// </summary>
        public Material(Shader shader) { }
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public bool isEmpty => values.Count == 0;
        public void SetFloat(int id, float value) => values[id] = value;
        public void SetInt(int id, int value) => values[id] = (float)value;
        public void SetColor(int id, Color value) => values[id] = value;
        public void SetTexture(int id, Texture value) => values[id] = value;
        public float GetFloat(string name) => values.TryGetValue(NameIds.Of(name), out object v) && v is float f ? f : 0f;
        public int GetInt(string name) => (int)GetFloat(name);
        public Color GetColor(string name) => values.TryGetValue(NameIds.Of(name), out object v) && v is Color c ? c : default;
        public Texture GetTexture(string name) => values.TryGetValue(NameIds.Of(name), out object v) ? v as Texture : null;

        internal List<KeyValuePair<int, object>> Copy() => values.ToList();
        internal void Load(IEnumerable<KeyValuePair<int, object>> from) { values.Clear(); foreach (var kv in from) values[kv.Key] = kv.Value; }
    }

    public class Renderer : Component
    {
        // Kept as a list so an instantiated copy gets its own values.
        private List<KeyValuePair<int, object>> block = new List<KeyValuePair<int, object>>();

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties.Copy();
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.Load(block);
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];

        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    /// <summary>Plays from Play until Stop or Clear (or, when not looping, until its duration has passed).</summary>
    public sealed class ParticleSystem : Component
    {
        private bool playing, looping = true;
        private float elapsed, durationValue = 5f;

        public bool isPlaying => playing;
        /// <summary>
        /// Alive means playing here; Unity also counts a stopped system whose particles are still
        /// alive.
        /// </summary>
        public bool IsAlive(bool withChildren = true) => Systems(withChildren).Any(p => p.playing);
        public MainModule main => new MainModule(this);

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem p in Systems(withChildren))
            {
                if (!p.playing) p.elapsed = 0;
                p.playing = true;
            }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem p in Systems(withChildren)) p.playing = false;
        }

        /// <summary>
        /// Clear stops the system here, unlike Unity, where Clear only removes the particles and a
        /// playing system keeps emitting.
        /// </summary>
        public void Clear(bool withChildren = true) => Stop(withChildren);

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
            => withChildren ? GetComponentsInChildren<ParticleSystem>() : gameObject.activeInHierarchy ? new[] { this } : new ParticleSystem[0];

        private void OnDisable() => playing = false;

        private void Update()
        {
            if (playing && !looping && (elapsed += Time.deltaTime) >= durationValue) playing = false;
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public bool loop { get => system.looping; set => system.looping = value; }
            public float duration { get => system.durationValue; set => system.durationValue = value; }
        }
    }

    public enum TransparencySortMode { Orthographic = 2 }

    public class Camera : Behaviour
    {
        private float? aspectValue;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        public float orthographicSize { get; set; } = 5f;
        public float aspect { get => aspectValue ?? (float)Screen.width / Screen.height; set => aspectValue = value; }
        public TransparencySortMode transparencySortMode { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed values here; Unity reports the size of the current screen or window.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class RenderSettings
    {
        private static readonly Color defaultAmbient = new Color(0.212f, 0.227f, 0.259f, 1f);
        static RenderSettings() => StandIn.OnReset += () => ambientLight = defaultAmbient;
        public static Color ambientLight { get; set; } = defaultAmbient;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
