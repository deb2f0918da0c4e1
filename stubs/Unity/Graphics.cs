// Stand-in for UnityEngine's rendering, animation and media components (Camera, Animator, Light, ParticleSystem, AudioSource, LineRenderer, textures, sprites, post-processing Volume): they keep their values and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] RenderTexture m_TargetTexture;
        [SerializeField] bool m_ForceIntoRenderTexture;

        // The first enabled camera tagged "MainCamera" on an active object.
        public static Camera main
        {
            get
            {
                foreach (Component c in Engine.LiveComponents(typeof(Camera)))
                    if (((Camera)c).enabled && c.CompareTag("MainCamera")) return (Camera)c;
                return null;
            }
        }

        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
        public bool forceIntoRenderTexture { get { return m_ForceIntoRenderTexture; } set { m_ForceIntoRenderTexture = value; } }

        public void Render() { }
    }

    // The layout of a grid: the size of one cell.
    public sealed class Grid : Behaviour
    {
        [SerializeField] Vector3 m_CellSize = Vector3.one;

        public Vector3 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
    }

    public struct AnimatorStateInfo
    {
    }

    // Keeps its parameters; no state machine runs, so a set trigger stays set.
    public sealed class Animator : Behaviour
    {
        [SerializeField] float m_Speed = 1f;

        readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Dictionary<string, int> m_Ints = new Dictionary<string, int>();
        readonly HashSet<string> m_Triggers = new HashSet<string>();

        // Raised by SetTrigger so the start program can do what the animation asset would do after it.
        public event Action<string> TriggerSet;

        public float speed { get { return m_Speed; } set { m_Speed = value; } }

        public void SetTrigger(string name)
        {
            m_Triggers.Add(name);
            TriggerSet?.Invoke(name);
        }

        public void SetBool(string name, bool value) { m_Bools[name] = value; }
        public bool GetBool(string name) { return m_Bools.TryGetValue(name, out bool v) && v; }
        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        public void SetInteger(string name, int value) { m_Ints[name] = value; }
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    public sealed class Light : Behaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] float m_Intensity = 1f;
        [SerializeField] LightShadows m_Shadows;

        public Color color { get { return m_Color; } set { m_Color = value; } }
        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
        public LightShadows shadows { get { return m_Shadows; } set { m_Shadows = value; } }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
    }

    // Plays on awake: it counts as playing while its object is active, until Stop().
    public sealed class ParticleSystem : Component
    {
        bool m_Stopped;

        public bool isPlaying { get { return !m_Stopped && gameObject.activeInHierarchy; } }
        public void Play() { m_Stopped = false; }
        public void Stop() { m_Stopped = true; }
    }

    public sealed class AudioSource : Behaviour
    {
        bool m_Playing;

        public bool isPlaying { get { return m_Playing && isActiveAndEnabled; } }
        public void Play() { m_Playing = true; }
    }

    public class Renderer : Component
    {
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[0];

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) throw new UnityException("Index out of bounds");
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index) { return m_Positions[index]; }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    // Colours blended linearly between keys; the default runs white to white.
    [Serializable]
    public class Gradient
    {
        [SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                c = m_ColorKeys[0].color;
                if (time >= m_ColorKeys[n - 1].time) c = m_ColorKeys[n - 1].color;
                else
                {
                    for (int i = 0; i + 1 < n; i++)
                    {
                        GradientColorKey a = m_ColorKeys[i], b = m_ColorKeys[i + 1];
                        if (time >= a.time && time <= b.time)
                        {
                            c = Color.Lerp(a.color, b.color, b.time > a.time ? (time - a.time) / (b.time - a.time) : 0f);
                            break;
                        }
                    }
                }
            }
            float alpha = 1f;
            int m = m_AlphaKeys.Length;
            if (m > 0)
            {
                alpha = m_AlphaKeys[0].alpha;
                if (time >= m_AlphaKeys[m - 1].time) alpha = m_AlphaKeys[m - 1].alpha;
                else
                {
                    for (int i = 0; i + 1 < m; i++)
                    {
                        GradientAlphaKey a = m_AlphaKeys[i], b = m_AlphaKeys[i + 1];
                        if (time >= a.time && time <= b.time)
                        {
                            alpha = Mathf.Lerp(a.alpha, b.alpha, b.time > a.time ? (time - a.time) / (b.time - a.time) : 0f);
                            break;
                        }
                    }
                }
            }
            c.a = alpha;
            return c;
        }
    }

    public class Texture : Object
    {
        [SerializeField] internal int m_Width;
        [SerializeField] internal int m_Height;
    }

    public sealed class Texture2D : Texture
    {
    }

    public enum RenderTextureFormat
    {
        Default = 7
    }

    public sealed class RenderTexture : Texture
    {
        [SerializeField] int m_Depth;
        [SerializeField] RenderTextureFormat m_Format;
        bool m_Created;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            m_Depth = depth;
            m_Format = format;
        }

        public bool Create()
        {
            m_Created = true;
            return true;
        }
    }

    // A blank placeholder image: a texture region and a pivot.
    public sealed class Sprite : Object
    {
        [SerializeField] Texture2D m_Texture;
        [SerializeField] Rect m_Rect;
        [SerializeField] Vector2 m_Pivot;

        Sprite()
        {
        }

        public Rect rect { get { return m_Rect; } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { m_Texture = texture, m_Rect = rect, m_Pivot = pivot, m_Name = "" };
        }
    }

    public sealed class TextAsset : Object
    {
        [SerializeField] string m_Text;

        public TextAsset(string text)
        {
            m_Text = text ?? "";
            m_Name = "";
        }

        public string text { get { return m_Text; } }
    }
}

namespace UnityEngine.Rendering
{
    // A post-processing volume: only its blend weight is kept.
    public sealed class Volume : MonoBehaviour
    {
        [SerializeField] float m_Weight = 1f;

        public float weight { get { return m_Weight; } set { m_Weight = value; } }
    }
}
