/*
 * Checks whether the straight sight line from a camera point to a photo subject passes through the
 * director's boat or any traffic ship. Blocked builds the ray and asks Hit about each vessel
 * except the one being photographed. Hit narrows the work with renderer bounds, then runs a
 * ray-triangle test on each readable mesh. Renderer lists per vessel and vertex and index arrays
 * per mesh are cached in static dictionaries, which are cleared at the start of each play session.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LighthouseGame
{
    /// <summary>Tests whether the director's boat or the traffic ships block the line of sight to a photo subject.</summary>
    public static class MarinePhotoOcclusion
    {
        /// <summary>
        /// Running at subsystem registration drops Transform and Mesh keys cached in a previous
        /// play session.
        /// </summary>
        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Clear() { geometry.Clear(); surfaces.Clear(); }

        public static bool Blocked(Vector3 from, Vector3 point, Transform subjectVessel = null)
        {
            var cinematic = CinematicEnvironment.Active;
            if (!cinematic || !cinematic.Session) return false;
            var director = cinematic.Session.Director;
            Vector3 target = point - from;
            // Stops 0.3 short of the subject point, so the subject's own surface there does not
            // count as cover.
            float maxDistance = target.magnitude - .3f;
            if (maxDistance <= 0) return false;
            var ray = new Ray(from, target.normalized);
            // The subject vessel is skipped so it cannot hide its own point.
            if (director.BoatVisible && director.Boat != subjectVessel && Hit(director.Boat, ray, maxDistance)) return true;
            if (director.Traffic)
                foreach (var ship in director.Traffic.Ships)
                    if (ship && ship.transform != subjectVessel && Hit(ship.transform, ray, maxDistance)) return true;
            return false;
        }

        private static bool Hit(Transform vessel, Ray worldRay, float maxDistance)
        {
            if (!vessel || !vessel.gameObject.activeInHierarchy) return false;
            if (!surfaces.TryGetValue(vessel, out var renderers))
                surfaces[vessel] = renderers = vessel.GetComponentsInChildren<MeshRenderer>(true);
            foreach (var renderer in renderers)
            {
                if (!renderer || !renderer.enabled || !renderer.gameObject.activeInHierarchy || !renderer.bounds.IntersectRay(worldRay, out float boundsDistance) || boundsDistance > maxDistance)
                    continue;
                var filter = renderer.GetComponent<MeshFilter>();
                if (!filter || !filter.sharedMesh || !filter.sharedMesh.isReadable) continue;
                Mesh mesh = filter.sharedMesh;
                if (!geometry.TryGetValue(mesh, out var data))
                    geometry[mesh] = data = new Geometry { Vertices = mesh.vertices, Indices = mesh.triangles };

                // The exact mesh-triangle test only runs after its bounding box
                // is struck, so camera submission does not trace the whole scene.
                var worldToLocal = renderer.transform.worldToLocalMatrix;
                // The ray enters mesh space with an unnormalized direction, so the hit parameter
                // stays a world distance and compares directly with maxDistance.
                Vector3 origin = worldToLocal.MultiplyPoint3x4(worldRay.origin);
                Vector3 direction = worldToLocal.MultiplyVector(worldRay.direction);
                for (int i = 0; i < data.Indices.Length; i += 3)
                {
                    Vector3 a = data.Vertices[data.Indices[i]];
                    Vector3 edgeOne = data.Vertices[data.Indices[i + 1]] - a;
                    Vector3 edgeTwo = data.Vertices[data.Indices[i + 2]] - a;
                    Vector3 p = Vector3.Cross(direction, edgeTwo);
                    float determinant = Vector3.Dot(edgeOne, p);
                    // A near-zero determinant means the ray runs parallel to the triangle's plane.
                    if (Mathf.Abs(determinant) < 1e-12f) continue;
                    float inverse = 1 / determinant;
                    Vector3 t = origin - a;
                    float u = inverse * Vector3.Dot(t, p);
                    if (u < 0 || u > 1) continue;
                    Vector3 q = Vector3.Cross(t, edgeOne);
                    float v = inverse * Vector3.Dot(direction, q);
                    if (v < 0 || u + v > 1) continue;
                    float distance = inverse * Vector3.Dot(edgeTwo, q);
                    // Hits within 0.1 of the origin are ignored.
                    if (distance > .1f && distance < maxDistance) return true;
                }
            }
            return false;
        }

        private static readonly Dictionary<Mesh, Geometry> geometry = new Dictionary<Mesh, Geometry>();
        private static readonly Dictionary<Transform, MeshRenderer[]> surfaces = new Dictionary<Transform, MeshRenderer[]>();

        private sealed class Geometry
        {
            public Vector3[] Vertices;
            public int[] Indices;
        }
    }
}
