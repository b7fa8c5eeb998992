// Stand-in for the Unity engine: Renderer, MeshRenderer, SkinnedMeshRenderer and LineRenderer.
// They keep their materials and settings; bounds are real (the mesh bounds in world space).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LineAlignment { View = 0 }
    public enum LineTextureMode { Stretch = 0 }

    public class Renderer : Component
    {
        private Material[] m_Materials = Array.Empty<Material>();
        private PropertySheet m_PropertyBlock;

        public bool enabled { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        /// <summary>The world-space box around what this renderer draws.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = (Material[])value?.Clone() ?? Array.Empty<Material>();
        }

        /// <summary>This renderer's own copy of its first material, made on first read as in Unity (named "&lt;name&gt; (Instance)"). Setting it sets the first material as given.</summary>
        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (!shared) return null;
                if (shared.Owner == this) return shared;
                var instance = new Material(shared) { name = shared.name + " (Instance)", Owner = this };
                m_Materials[0] = instance;
                return instance;
            }
            set => sharedMaterial = value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => m_PropertyBlock = properties?.Properties.Copy();
        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.Properties = m_PropertyBlock?.Copy() ?? new PropertySheet();

        /// <summary>A local-space box turned into the world-space box around it.</summary>
        internal static Bounds ToWorld(Transform transform, Bounds local)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 e = local.extents;
            var extents = new Vector3(
                Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
            return new Bounds(m.MultiplyPoint3x4(local.center), extents * 2f);
        }
    }

    public class MeshRenderer : Renderer
    {
        /// <summary>The bounds of the mesh in the MeshFilter on the same object, in world space.</summary>
        public override Bounds bounds => GetComponent<MeshFilter>() is { } filter && filter.sharedMesh ? ToWorld(transform, filter.sharedMesh.bounds) : base.bounds;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        private Bounds? m_LocalBounds;
        private readonly List<float> m_Weights = new();

        public Mesh sharedMesh { get; set; }

        /// <summary>The box the renderer is culled by, in its own space: the mesh's bounds unless one was set.</summary>
        public Bounds localBounds
        {
            get => m_LocalBounds ?? (sharedMesh ? sharedMesh.bounds : default);
            set => m_LocalBounds = value;
        }

        public override Bounds bounds => ToWorld(transform, localBounds);

        public void SetBlendShapeWeight(int index, float value)
        {
            if (!sharedMesh || index < 0 || index >= sharedMesh.blendShapeCount) return;
            while (m_Weights.Count <= index) m_Weights.Add(0f);
            m_Weights[index] = value;
        }

        public float GetBlendShapeWeight(int index) => index >= 0 && index < m_Weights.Count ? m_Weights[index] : 0f;

        /// <summary>Copies the shared mesh into the given mesh with the blend shapes applied at their weights (there are no bones to skin).</summary>
        public void BakeMesh(Mesh mesh)
        {
            if (!sharedMesh || mesh is null) return;
            sharedMesh.CopyGeometryTo(mesh, sharedMesh.BlendedVertices(m_Weights));
        }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };

        public bool useWorldSpace { get; set; } = true;
        public LineAlignment alignment { get; set; } = LineAlignment.View;
        public LineTextureMode textureMode { get; set; } = LineTextureMode.Stretch;
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get => m_Positions.Length;
            set => Array.Resize(ref m_Positions, Math.Max(0, value));
        }

        /// <summary>Sets the first positionCount positions from the array (positionCount does not change).</summary>
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, m_Positions, Math.Min(positions.Length, m_Positions.Length));
    }
}
