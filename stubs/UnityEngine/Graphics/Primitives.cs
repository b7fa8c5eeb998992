// Stand-in for the Unity engine: GameObject.CreatePrimitive's meshes and colliders.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Builds a cube or cylinder GameObject with a mesh made in code: the cube from six four-vertex
    /// faces, the cylinder from twenty sides and two caps.
    /// </summary>
    public enum PrimitiveType { Cylinder = 2, Cube = 3 }

    internal static class Primitives
    {
        /// <summary>A unit cube with a box collider, or a cylinder of radius 0.5 and height 2 with a capsule collider.</summary>
        internal static GameObject Create(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = type == PrimitiveType.Cube ? Cube() : Cylinder();
            // No material is set, so sharedMaterial stays null; Unity gives primitives its default
            // material.
            go.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            else go.AddComponent<CapsuleCollider>();
            return go;
        }

        private static Mesh Cube()
        {
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            Vector3[] normals = { Vector3.right, -Vector3.right, Vector3.up, -Vector3.up, Vector3.forward, -Vector3.forward };
            foreach (Vector3 n in normals)
            {
                Vector3 u = new(n.y, n.z, n.x), v = Vector3.Cross(n, u);
                int start = vertices.Count;
                vertices.AddRange(new[] { (n - u - v) * 0.5f, (n - u + v) * 0.5f, (n + u + v) * 0.5f, (n + u - v) * 0.5f });
                triangles.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });
            }
            return Build("Cube", vertices, triangles);
        }

        private static Mesh Cylinder()
        {
            const int Sides = 20;
            var vertices = new List<Vector3> { new(0f, -1f, 0f), new(0f, 1f, 0f) };
            var triangles = new List<int>();
            for (int i = 0; i < Sides; i++)
            {
                float angle = i * Mathf.PI * 2f / Sides;
                vertices.Add(new Vector3(Mathf.Cos(angle) * 0.5f, -1f, Mathf.Sin(angle) * 0.5f));
                vertices.Add(new Vector3(Mathf.Cos(angle) * 0.5f, 1f, Mathf.Sin(angle) * 0.5f));
            }
            for (int i = 0; i < Sides; i++)
            {
                int bottom = 2 + i * 2, top = bottom + 1, nextBottom = 2 + (i + 1) % Sides * 2, nextTop = nextBottom + 1;
                triangles.AddRange(new[] { bottom, top, nextTop, bottom, nextTop, nextBottom, 0, bottom, nextBottom, 1, nextTop, top });
            }
            return Build("Cylinder", vertices, triangles);
        }

        private static Mesh Build(string name, List<Vector3> vertices, List<int> triangles)
        {
            var mesh = new Mesh { name = name, vertices = vertices.ToArray(), triangles = triangles.ToArray() };
            mesh.RecalculateNormals();
            return mesh;
        }
    }
}
