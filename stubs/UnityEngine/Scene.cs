// Stand-in for the Unity engine: camera, colliders and raycasts, renderers, meshes, text, particles and audio.
// Nothing is drawn; the state is kept so that the scripts and the player can read it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// This stub projects orthographically through orthographicSize in every case, whereas a new
    /// Unity Camera uses perspective.
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public float depth;
        public float aspect => (float)Screen.width / Screen.height;

        Vector3 ToWorld(float sx, float sy, float z) =>
            transform.position + transform.rotation * new Vector3((sx / Screen.width * 2 - 1) * orthographicSize * aspect, (sy / Screen.height * 2 - 1) * orthographicSize, z);

        public Ray ScreenPointToRay(Vector3 p) => new Ray(ToWorld(p.x, p.y, 0.3f), transform.forward);
        public Vector3 ScreenToWorldPoint(Vector3 p) => ToWorld(p.x, p.y, p.z);

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            return new Vector3((v.x / (orthographicSize * aspect) + 1) / 2 * Screen.width, (v.y / orthographicSize + 1) / 2 * Screen.height, v.z);
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
    }

    public abstract class Collider : Behaviour
    {
        // Distance along the ray in world units, or -1 when the ray misses.
        internal abstract float Hit(Ray ray);
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        public Vector3 center;

        internal override float Hit(Ray ray)
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            Vector3 oc = ray.origin - transform.TransformPoint(center);
            float b = Vector3.Dot(oc, ray.direction), c = Vector3.Dot(oc, oc) - r * r, d = b * b - c;
            if (r <= 0 || d < 0) return -1;
            float t = -b - Mathf.Sqrt(d);
            return t >= 0 ? t : (-b + Mathf.Sqrt(d) >= 0 ? 0 : -1);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override float Hit(Ray ray)
        {
            // Slab test in the box's own space, measured back in world units.
            Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 e = transform.InverseTransformPoint(ray.origin + ray.direction) - center - o;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            float[] po = { o.x, o.y, o.z }, pe = { e.x, e.y, e.z }, half = { size.x / 2, size.y / 2, size.z / 2 };
            for (int i = 0; i < 3; i++)
            {
                if (float.IsNaN(po[i])) return -1;
                if (Math.Abs(pe[i]) < 1e-9) { if (Math.Abs(po[i]) > half[i]) return -1; continue; }
                float t1 = (-half[i] - po[i]) / pe[i], t2 = (half[i] - po[i]) / pe[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near <= far && far >= 0 ? Math.Max(near, 0) : -1;
        }
    }

    public static class Physics
    {
        /// <summary>
        /// Unlike Unity, the default mask here includes the Ignore Raycast layer. A ray starting
        /// inside a collider also hits it at distance 0 here, where Unity does not report that
        /// collider.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask = ~0)
        {
            hit = new RaycastHit();
            float best = float.PositiveInfinity;
            foreach (var c in Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                float t = c.Hit(ray);
                if (t >= 0 && t <= maxDistance && t < best)
                {
                    best = t;
                    hit = new RaycastHit { collider = c };
                }
            }
            return hit.collider != null;
        }
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height) { }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Material(string name) { this.name = name; }
        public Material(Material source) { name = source.name + " (Instance)"; foreach (var p in source.properties) properties[p.Key] = p.Value; }

        T Get<T>(string key, T fallback) => properties.TryGetValue(key, out var v) ? (T)v : fallback;
        public Color color { set => SetColor("_Color", value); }
        public void SetColor(string key, Color c) => properties[key] = c;
        public void SetFloat(string key, float f) => properties[key] = f;
        public float GetFloat(string key) => Get(key, 0f);
        public void SetTexture(string key, Texture2D t) => properties[key] = t;
        public void SetTextureOffset(string key, Vector2 v) => properties[key + "_ST_offset"] = v;
        public Vector2 GetTextureScale(string key) => Get(key + "_ST_scale", new Vector2(1, 1));
    }

    public class Renderer : Behaviour
    {
        Material materialValue;
        [NonSerialized] bool instanced;

        public Material sharedMaterial { get => materialValue; set { materialValue = value; instanced = false; } }

        // As in Unity: reading gives this renderer its own copy the first time.
        public Material material
        {
            get
            {
                if (!instanced && materialValue != null) { materialValue = new Material(materialValue); instanced = true; }
                return materialValue;
            }
            set => sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals;
        public int[] triangles = new int[0];
        public Color[] colors;
        public Vector2[] uv;
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; normals = null; colors = null; uv = null; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// The getter returns the shared mesh itself, whereas Unity's MeshFilter.mesh first gives
        /// the filter its own copy.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class TextMesh : Component
    {
        public string text;
    }

    public class Canvas : Behaviour { }

    public class ParticleSystem : Component
    {
        [NonSerialized] readonly List<float> deaths = new List<float>();
        public int particleCount { get { deaths.RemoveAll(d => d <= Time.time); return deaths.Count; } }
        /// <summary>
        /// Emit only records each particle's death time and ignores its other arguments. Play and
        /// Stop do nothing here, whereas in Unity Play starts the system's own emission.
        /// </summary>
        public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color color) => deaths.Add(Time.time + lifetime);
        public void Play() { }
        public void Stop() { }
        public void Clear() => deaths.Clear();
    }

    public class AudioClip : Object
    {
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name };
    }

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        [NonSerialized] bool playing;
        public bool isPlaying => playing;

        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null) Console.WriteLine("sound: " + clip.name);
        }

        /// <summary>
        /// Here isPlaying stays true until Stop, whereas Unity clears it when a non-looping clip
        /// ends.
        /// </summary>
        public void Play()
        {
            playing = clip != null;
            if (playing) Console.WriteLine("sound: " + clip.name);
        }

        public void Stop() => playing = false;
    }
}
