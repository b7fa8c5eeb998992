// What the lighthouse scene set-ups build from: named objects, blockout boxes, the scene's own
// meshes, lights, audio sources and the assets a scene file would reference under Assets/Lighthouse.
using UnityEngine;
using UnityEngine.StandIn;
using static Player.SceneKit;

namespace Player.Lighthouse
{
    internal static class Kit
    {
        /// <summary>A box that is drawn: a box mesh of its size, and no collider.</summary>
        internal static MeshRenderer Shape(string name, Transform parent, Vector3 position, Vector3 size, Material material, Vector3 euler = default)
        {
            GameObject go = Node(name, parent, position, euler);
            go.AddComponent<MeshFilter>().sharedMesh = Box(name, size);
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            return renderer;
        }

        /// <summary>A box that is drawn and solid.</summary>
        internal static BoxCollider Solid(string name, Transform parent, Vector3 position, Vector3 size, Material material, Vector3 euler = default)
        {
            MeshRenderer renderer = Shape(name, parent, position, size, material, euler);
            var collider = renderer.gameObject.AddComponent<BoxCollider>();
            collider.size = size;
            return collider;
        }

        /// <summary>A box mesh of the given size around a centre, 8 corners and 12 triangles facing out.</summary>
        internal static Mesh Box(string name, Vector3 size, Vector3 centre = default)
        {
            var half = size * 0.5f;
            var corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
                corners[i] = centre + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
            var mesh = new Mesh
            {
                name = name,
                vertices = corners,
                triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 },
            };
            mesh.RecalculateNormals();
            return mesh;
        }

        /// <summary>A skinned body: the box mesh with one blend shape per name, each moving the top corners by its offset.</summary>
        internal static SkinnedMeshRenderer Body(string name, Transform parent, Vector3 position, Vector3 size, Material material, params (string Shape, Vector3 Top)[] shapes)
        {
            Mesh mesh = Box(name, size, Vector3.up * size.y * 0.5f);
            foreach (var (shape, top) in shapes)
            {
                var deltas = new Vector3[8];
                for (int i = 0; i < 8; i++) deltas[i] = (i & 2) == 0 ? Vector3.zero : top;
                mesh.AddBlendShapeFrame(shape, 100f, deltas, null, null);
            }
            var body = Node<SkinnedMeshRenderer>(name, parent, position);
            body.sharedMesh = mesh;
            body.sharedMaterial = material;
            return body;
        }

        internal static AudioSource Source(string name, Transform parent, Vector3 position, string clip, bool loop = false, bool muffled = false)
        {
            var source = Node<AudioSource>(name, parent, position);
            source.clip = clip is null ? null : Clip(clip);
            source.loop = loop;
            source.playOnAwake = false;
            source.spatialBlend = 1f;
            if (muffled) source.gameObject.AddComponent<AudioLowPassFilter>();
            return source;
        }

        internal static AudioClip Clip(string name) => AssetFiles.Load<AudioClip>("Lighthouse/Audio/" + name);

        internal static Material Material(string shader, string name, Color? colour = null)
        {
            var material = new Material(AssetFiles.Load<Shader>("Lighthouse/Shaders/" + shader)) { name = name };
            if (colour is { } c) material.SetColor("_BaseColor", c);
            return material;
        }
    }
}
