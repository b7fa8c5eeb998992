// Stand-in for the Unity engine: GeometryUtility's frustum planes and box test, for real.
using System;

namespace UnityEngine
{
    public static class GeometryUtility
    {
        /// <summary>The planes of the camera's view frustum: left, right, bottom, top, near, far.</summary>
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes) =>
            CalculateFrustumPlanes(camera.ProjectionMatrix * camera.worldToCameraMatrix, planes);

        /// <summary>The six planes of a world-to-clip matrix (left, right, bottom, top, near, far), normals pointing
        /// inward, normal and distance scaled together to a unit normal.</summary>
        public static void CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix, Plane[] planes)
        {
            if (planes is null) throw new ArgumentNullException(nameof(planes));
            if (planes.Length != 6) throw new ArgumentException("Planes array must be of length 6.", nameof(planes));
            Matrix4x4 m = worldToProjectionMatrix;
            for (int i = 0; i < 6; i++)
            {
                int row = i / 2;
                float sign = i % 2 == 0 ? 1f : -1f;
                var normal = new Vector3(m[3, 0] + sign * m[row, 0], m[3, 1] + sign * m[row, 1], m[3, 2] + sign * m[row, 2]);
                float distance = m[3, 3] + sign * m[row, 3], length = normal.magnitude;
                planes[i] = new Plane(normal / length, distance / length);
            }
        }

        /// <summary>False when the box lies wholly on the outer side of any plane.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center, e = bounds.extents;
            foreach (Plane plane in planes)
            {
                Vector3 n = plane.normal;
                float reach = Math.Abs(n.x) * e.x + Math.Abs(n.y) * e.y + Math.Abs(n.z) * e.z;
                if (Vector3.Dot(n, c) + plane.distance + reach < 0f) return false;
            }
            return true;
        }
    }
}
