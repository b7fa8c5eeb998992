// Stand-in for the Unity engine: Shader, Material and MaterialPropertyBlock. Materials keep the
// properties and keywords set on them; nothing is shaded. A property that was never set reads as
// 0 (floats), null (mainTexture) or black with zero alpha (colours), except the main colour (_Color),
// which reads as white like a fresh Unity material's. HasProperty is true for a property set on
// this material or on the material it was copied from.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        internal static readonly string[] ResourceExtensions = { ".shader" };
        private static readonly Dictionary<string, int> s_Ids = new();

        private Shader() { }

        internal static Shader FromResourceFile(string file) => new();

        /// <summary>A stable id per property name, the same for the whole process.</summary>
        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }
    }

    /// <summary>Property values by id, shared by Material and MaterialPropertyBlock.</summary>
    internal sealed class PropertySheet
    {
        internal Dictionary<int, float> Floats = new();
        internal Dictionary<int, Color> Colors = new();
        internal Dictionary<int, Texture> Textures = new();

        internal PropertySheet Copy() => new() { Floats = new(Floats), Colors = new(Colors), Textures = new(Textures) };
        internal bool Has(int id) => Floats.ContainsKey(id) || Colors.ContainsKey(id) || Textures.ContainsKey(id);
    }

    public class Material : Object
    {
        private static readonly int ColorId = Shader.PropertyToID("_Color"), MainTexId = Shader.PropertyToID("_MainTex");
        private PropertySheet m_Properties = new();
        private HashSet<string> m_Keywords = new();
        /// <summary>The renderer whose own copy this is (see Renderer.material).</summary>
        internal Renderer Owner;

        public Material(Shader shader)
        {
            if (shader is null) throw new ArgumentNullException(nameof(shader));
            this.shader = shader;
        }

        /// <summary>A copy of the source's shader, name, properties and keywords.</summary>
        public Material(Material source)
        {
            if (source is null) throw new ArgumentNullException(nameof(source));
            shader = source.shader;
            name = source.name;
            m_Properties = source.m_Properties.Copy();
            m_Keywords = new HashSet<string>(source.m_Keywords);
        }

        public Shader shader { get; set; }

        public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }
        public Texture mainTexture
        {
            get => m_Properties.Textures.TryGetValue(MainTexId, out Texture value) ? value : null;
            set => m_Properties.Textures[MainTexId] = value;
        }

        public bool HasProperty(string name) => m_Properties.Has(Shader.PropertyToID(name));

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => m_Properties.Floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => m_Properties.Floats.TryGetValue(nameID, out float value) ? value : 0f;

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Properties.Colors[nameID] = value;
        public Color GetColor(int nameID) => m_Properties.Colors.TryGetValue(nameID, out Color value) ? value : nameID == ColorId ? Color.white : Color.clear;

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);

        internal override Object MemberwiseCopy()
        {
            var copy = (Material)base.MemberwiseCopy();
            copy.m_Properties = m_Properties.Copy();
            copy.m_Keywords = new HashSet<string>(m_Keywords);
            copy.Owner = null;
            return copy;
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal PropertySheet Properties = new();

        public void SetFloat(string name, float value) => Properties.Floats[Shader.PropertyToID(name)] = value;
        public void SetColor(string name, Color value) => Properties.Colors[Shader.PropertyToID(name)] = value;
    }
}
