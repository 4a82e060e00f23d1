// Stand-in for the Unity engine: renderers, materials, text mesh, audio, video and post-processing (values held; assets blank).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Vector2 m_MainTextureOffset = Vector2.zero;
        public Material() { }
        /// <summary>
        /// Copies only the name, color and main texture offset, whereas Unity's copy constructor
        /// copies every property of the source material.
        /// </summary>
        internal Material(Material source)
        {
            name = source.name;
            m_Color = source.m_Color;
            m_MainTextureOffset = source.m_MainTextureOffset;
        }
        public Color color { get => m_Color; set => m_Color = value; }
        public Vector2 mainTextureOffset { get => m_MainTextureOffset; set => m_MainTextureOffset = value; }
    }

    public class Renderer : Component
    {
        [SerializeField] Material m_Material;
        bool m_Instanced;

        // Each renderer gets its own copy of its material on first use, as the engine does.
        public Material material
        {
            get
            {
                if (!m_Instanced)
                {
                    m_Material = m_Material is null ? new Material() : new Material(m_Material) { name = m_Material.name + " (Instance)" };
                    m_Instanced = true;
                }
                return m_Material;
            }
            set
            {
                m_Material = value;
                m_Instanced = true;
            }
        }

        // The bounds of a unit cube under the transform, in world space.
        public Bounds bounds
        {
            get
            {
                Vector3 half = transform.lossyScale * 0.5f;
                Quaternion r = transform.rotation;
                Vector3 a = r * new Vector3(half.x, 0f, 0f), b = r * new Vector3(0f, half.y, 0f), c = r * new Vector3(0f, 0f, half.z);
                var extents = new Vector3(System.Math.Abs(a.x) + System.Math.Abs(b.x) + System.Math.Abs(c.x),
                    System.Math.Abs(a.y) + System.Math.Abs(b.y) + System.Math.Abs(c.y), System.Math.Abs(a.z) + System.Math.Abs(b.z) + System.Math.Abs(c.z));
                return new Bounds(transform.position, extents * 2f);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[0];
        [SerializeField] float m_StartWidth = 1f, m_EndWidth = 1f;

        public int positionCount
        {
            get => m_Positions.Length;
            set => System.Array.Resize(ref m_Positions, System.Math.Max(0, value));
        }
        public float startWidth { get => m_StartWidth; set => m_StartWidth = value; }
        public float endWidth { get => m_EndWidth; set => m_EndWidth = value; }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) Debug.LogError("LineRenderer.SetPosition index out of bounds!");
            else m_Positions[index] = position;
        }
    }

    public class Sprite : Object
    {
        /// <summary>
        /// Every sprite here reports a fixed 100 by 100 rect at the origin; in Unity the rect is
        /// the sprite's region of its texture.
        /// </summary>
        [SerializeField] Rect m_Rect = new Rect(0f, 0f, 100f, 100f);
        public Rect rect => m_Rect;
    }

    public class TextAsset : Object
    {
        readonly string m_Text;
        public TextAsset(string text) { m_Text = text; }
        public string text => m_Text;
    }

    public enum FontStyle { Normal, Bold }

    public class TextMesh : Component
    {
        [SerializeField] string m_Text = "";
        [SerializeField] Color m_Color = Color.white;
        public string text { get => m_Text; set => m_Text = value; }
        public Color color { get => m_Color; set => m_Color = value; }
    }

    public class AudioClip : Object
    {
        readonly float m_Length;
        public AudioClip(string name, float length)
        {
            this.name = name;
            m_Length = length;
        }
        public float length => m_Length;
    }

    public class AudioSource : Behaviour
    {
        internal static readonly List<AudioSource> Playing = new List<AudioSource>();
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        bool m_Playing;
        float m_Time;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public bool isPlaying => m_Playing;
        public float time { get => m_Time; set => m_Time = Mathf.Clamp(value, 0f, m_Clip is null ? 0f : m_Clip.length); }

        public void Play()
        {
            if (!ActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (m_Clip is null) return;
            m_Time = 0f;
            m_Playing = true;
            if (!Playing.Contains(this)) Playing.Add(this);
        }

        internal override void EngineDisable() => Stop();

        void Stop()
        {
            m_Playing = false;
            m_Time = 0f;
            Playing.Remove(this);
        }

        // Clips play in real time; a source stops at its clip's end.
        internal static void Advance(float dt)
        {
            foreach (AudioSource source in Playing.ToArray())
            {
                if (source.Destroyed || source.m_Clip is null) source.Stop();
                else if ((source.m_Time += dt) >= source.m_Clip.length) source.Stop();
            }
        }
    }
}

namespace UnityEngine.Video
{
    public class VideoClip : Object { }

    public class VideoPlayer : Behaviour
    {
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        [SerializeField] VideoClip m_Clip;
        public VideoClip clip { get => m_Clip; set => m_Clip = value; }
        /// <summary>
        /// Nothing here plays a clip or raises errorReceived; Unity's player raises it when
        /// playback fails.
        /// </summary>
        public event ErrorEventHandler errorReceived;
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    /// <summary>
    /// Both post-processing components have no settings or effect in this stub, unlike the
    /// package's, which drive the post-processing stack.
    /// </summary>
    public sealed class PostProcessLayer : MonoBehaviour { }
    public sealed class PostProcessVolume : MonoBehaviour { }
}
