// Stand-in for the Unity engine: Mesh and MeshFilter. A mesh keeps its vertex data, sub-meshes
// and blend shapes; bounds and normals are recalculated for real.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private sealed class BlendShape
        {
            internal string Name;
            internal List<(float weight, Vector3[] deltas)> Frames = new();
            internal BlendShape Copy() => new() { Name = Name, Frames = new(Frames) };
        }

        private Vector3[] m_Vertices = Array.Empty<Vector3>();
        private Vector3[] m_Normals = Array.Empty<Vector3>();
        private Vector2[] m_UV = Array.Empty<Vector2>();
        private Vector2[] m_UV2 = Array.Empty<Vector2>();
        private List<int[]> m_SubMeshes = new() { Array.Empty<int>() };
        private List<BlendShape> m_BlendShapes = new();
        /// <summary>The MeshFilter whose own copy this is (see MeshFilter.mesh).</summary>
        internal MeshFilter Owner;

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public bool isReadable => true;
        public Bounds bounds { get; set; }

        // The arrays are copied in and out, as Unity's are.
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])value?.Clone() ?? Array.Empty<Vector3>(); }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])value?.Clone() ?? Array.Empty<Vector3>(); }
        public Vector2[] uv { get => (Vector2[])m_UV.Clone(); set => m_UV = (Vector2[])value?.Clone() ?? Array.Empty<Vector2>(); }
        public Vector2[] uv2 { get => (Vector2[])m_UV2.Clone(); set => m_UV2 = (Vector2[])value?.Clone() ?? Array.Empty<Vector2>(); }

        /// <summary>Every sub-mesh's triangles, one after the other; setting it leaves one sub-mesh and recalculates the bounds.</summary>
        public int[] triangles
        {
            get => m_SubMeshes.SelectMany(t => t).ToArray();
            set
            {
                m_SubMeshes = new List<int[]> { (int[])value?.Clone() ?? Array.Empty<int>() };
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set
            {
                while (m_SubMeshes.Count > Math.Max(0, value)) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(Array.Empty<int>());
            }
        }

        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.", this);
                return;
            }
            m_SubMeshes[submesh] = triangles.ToArray();
            if (calculateBounds) RecalculateBounds();
        }

        public void MarkDynamic() { }

        public void GetVertices(List<Vector3> vertices)
        {
            vertices.Clear();
            vertices.AddRange(m_Vertices);
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Each vertex's normal is the normalized sum of the (area-weighted) normals of the triangles that use it.</summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[m_Vertices.Length];
            foreach (int[] tris in m_SubMeshes)
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    if (a >= sums.Length || b >= sums.Length || c >= sums.Length) continue;
                    Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    sums[a] += face; sums[b] += face; sums[c] += face;
                }
            for (int i = 0; i < sums.Length; i++) sums[i] = sums[i].normalized;
            m_Normals = sums;
        }

        public int blendShapeCount => m_BlendShapes.Count;

        public int GetBlendShapeIndex(string blendShapeName) => m_BlendShapes.FindIndex(s => s.Name == blendShapeName);

        /// <summary>Adds a frame to the named blend shape (a new shape if the name is new), as a scene set-up does in place of an imported model. Only the vertex deltas are kept.</summary>
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            if (deltaVertices is null || deltaVertices.Length != m_Vertices.Length) throw new ArgumentException("Blend shape deltas must have one entry per vertex.", nameof(deltaVertices));
            BlendShape shape = m_BlendShapes.Find(s => s.Name == shapeName);
            if (shape is null) m_BlendShapes.Add(shape = new BlendShape { Name = shapeName });
            else if (shape.Frames.Count > 0 && frameWeight <= shape.Frames[^1].weight) throw new ArgumentException("Blend shape frame weights must be greater than the previous frame's.", nameof(frameWeight));
            shape.Frames.Add((frameWeight, (Vector3[])deltaVertices.Clone()));
        }

        /// <summary>The vertices with the blend shapes applied at the given weights: each shape adds its deltas scaled linearly between its frames (from zero up to the first frame).</summary>
        internal Vector3[] BlendedVertices(IReadOnlyList<float> weights)
        {
            var result = (Vector3[])m_Vertices.Clone();
            for (int s = 0; s < m_BlendShapes.Count && s < weights.Count; s++)
            {
                float w = weights[s];
                var frames = m_BlendShapes[s].Frames;
                if (w == 0f || frames.Count == 0) continue;
                int upper = frames.FindIndex(f => f.weight >= w);
                if (upper < 0) upper = frames.Count - 1;
                float lowWeight = upper == 0 ? 0f : frames[upper - 1].weight;
                float t = (w - lowWeight) / (frames[upper].weight - lowWeight);
                for (int i = 0; i < result.Length; i++)
                {
                    Vector3 low = upper == 0 ? Vector3.zero : frames[upper - 1].deltas[i];
                    result[i] += low + (frames[upper].deltas[i] - low) * t;
                }
            }
            return result;
        }

        /// <summary>Copies this mesh's data, without blend shapes, into another mesh (for BakeMesh).</summary>
        internal void CopyGeometryTo(Mesh target, Vector3[] vertices)
        {
            target.m_Vertices = vertices;
            target.m_Normals = m_Normals;
            target.m_UV = m_UV;
            target.m_UV2 = m_UV2;
            target.m_SubMeshes = new List<int[]>(m_SubMeshes);
            target.m_BlendShapes = new List<BlendShape>();
            target.indexFormat = indexFormat;
            target.RecalculateBounds();
        }

        internal override Object MemberwiseCopy()
        {
            var copy = (Mesh)base.MemberwiseCopy();
            copy.m_SubMeshes = new List<int[]>(m_SubMeshes);
            copy.m_BlendShapes = m_BlendShapes.ConvertAll(s => s.Copy());
            copy.Owner = null;
            return copy;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>This filter's own copy of the shared mesh, made on first read as in Unity (named "&lt;name&gt; Instance"); an empty mesh when there is none.</summary>
        public Mesh mesh
        {
            get
            {
                if (sharedMesh && sharedMesh.Owner == this) return sharedMesh;
                Mesh copy = sharedMesh ? (Mesh)sharedMesh.MemberwiseCopy() : new Mesh();
                if (sharedMesh) copy.name = sharedMesh.name + " Instance";
                copy.Owner = this;
                return sharedMesh = copy;
            }
            set
            {
                sharedMesh = value;
                if (value) value.Owner = this;
            }
        }
    }
}
