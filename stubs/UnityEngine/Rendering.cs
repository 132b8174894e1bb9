// Stand-in for Unity's rendering types (UnityEngine, UnityEngine.Rendering): materials, renderers, particles and lights hold their settings; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    public enum LineTextureMode { Stretch }

    // A material has its own set of (colour) properties, given at creation or by SetColor; "_Color" is its main colour.
    public class Material : Object
    {
        readonly Dictionary<string, Color> m_properties;

        /// <summary>
        /// Unity builds a material from a shader, which defines its properties. Here the property
        /// names are passed in directly, and each one starts white.
        /// </summary>
        public Material(string name, params string[] properties)
        {
            this.name = name;
            m_properties = new Dictionary<string, Color>();
            foreach (string p in properties) m_properties[p] = Color.white;
        }
        public Material(Material source)
        {
            name = source.name;
            m_properties = new Dictionary<string, Color>(source.m_properties);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public bool HasProperty(string name) => m_properties.ContainsKey(name);
        public Color GetColor(string name) => m_properties.TryGetValue(name, out Color c) ? c : default;
        public void SetColor(string name, Color value) => m_properties[name] = value;
    }

    public sealed class Texture2D : Object
    {
        /// <summary>
        /// Width and height are ignored and no pixels are held, unlike Unity, which allocates a
        /// texture of that size. Apply does nothing here, while in Unity it uploads pixel changes
        /// to the GPU.
        /// </summary>
        public Texture2D(int width, int height) { }
        public void Apply() { }
    }

    public sealed class Sprite : Object { }

    public class Renderer : Component
    {
        [SerializeField] Material[] m_Materials = new Material[0];
        bool m_instanced;
        public bool enabled = true, receiveShadows = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])value.Clone(); }

        // the first access gives this renderer its own copies, as Unity does
        public Material[] materials
        {
            get
            {
                if (!m_instanced)
                {
                    m_instanced = true;
                    for (int i = 0; i < m_Materials.Length; i++)
                        if (m_Materials[i]) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
                }
                return sharedMaterials;
            }
            set => sharedMaterials = value;
        }
    }

    public class MeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }
    public class MeshFilter : Component { }

    public class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[0];
        public bool useWorldSpace = true;
        public LineTextureMode textureMode;
        public float startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;

        public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, value); }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
    }

    public class ParticleSystem : Component
    {
        [SerializeField] MinMaxGradient m_StartColor = Color.white;

        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            readonly ParticleSystem m_system;
            internal MainModule(ParticleSystem system) { m_system = system; }
            public MinMaxGradient startColor { get => m_system.m_StartColor; set => m_system.m_StartColor = value; }
        }

        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float range = 10f, intensity = 1f;
    }
}
