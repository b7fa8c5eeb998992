// Stand-in for the Unity engine: the shape tests behind physics queries. Casts of a ray (radius 0)
// or a sphere against spheres, capsules, boxes and triangles, and an overlap test of convex pieces.
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    /// <summary>A convex piece of a collider in world space: the hull of its points, grown by a radius.</summary>
    internal readonly struct Convex
    {
        public readonly Vector3[] Points;
        public readonly float Radius;

        public Convex(float radius, params Vector3[] points) { Points = points; Radius = radius; }

        public Vector3 Support(Vector3 direction)
        {
            Vector3 best = Points[0];
            float max = Vector3.Dot(best, direction);
            for (int i = 1; i < Points.Length; i++)
            {
                float value = Vector3.Dot(Points[i], direction);
                if (value > max) { max = value; best = Points[i]; }
            }
            // Divided by its own length: normalized would give zero for a very short direction.
            return Radius > 0f ? best + direction * (Radius / direction.magnitude) : best;
        }
    }

    /// <summary>
    /// Each cast takes a unit direction and the best distance so far; it lowers that distance and sets
    /// the surface normal when it hits nearer (Hit), or says the origin starts inside the shape (Inside).
    /// </summary>
    internal static class Geometry
    {
        public const int Inside = -1, Miss = 0, Hit = 1;

        private static float Axis(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;

        private static Vector3 Unit(int axis, float value) =>
            axis == 0 ? new Vector3(value, 0f, 0f) : axis == 1 ? new Vector3(0f, value, 0f) : new Vector3(0f, 0f, value);

        public static int Sphere(Vector3 o, Vector3 d, Vector3 center, float radius, ref float t, ref Vector3 normal)
        {
            Vector3 m = o - center;
            float b = Vector3.Dot(m, d), c = Vector3.Dot(m, m) - radius * radius;
            if (c < 0f) return Inside;
            if (b > 0f || b * b - c < 0f) return Miss;
            float hit = -b - Mathf.Sqrt(b * b - c);
            if (hit >= t) return Miss;
            t = Mathf.Max(0f, hit);
            normal = (o + d * t - center).normalized;
            return Hit;
        }

        public static int Capsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float radius, ref float t, ref Vector3 normal)
        {
            Vector3 ab = b - a;
            float length = ab.magnitude;
            if (length < 1e-6f) return Sphere(o, d, a, radius, ref t, ref normal);
            Vector3 axis = ab / length, m = o - a;
            float along = Vector3.Dot(m, axis);
            if ((o - (a + axis * Mathf.Clamp(along, 0f, length))).sqrMagnitude < radius * radius) return Inside;
            int result = Miss;
            // The side of the cylinder, kept to the length of the segment; the end spheres do the rest.
            Vector3 dp = d - axis * Vector3.Dot(d, axis), mp = m - axis * along;
            float qa = Vector3.Dot(dp, dp), qb = Vector3.Dot(mp, dp), qc = Vector3.Dot(mp, mp) - radius * radius;
            if (qa > 1e-12f && qb * qb - qa * qc >= 0f)
            {
                float hit = (-qb - Mathf.Sqrt(qb * qb - qa * qc)) / qa;
                float at = along + Vector3.Dot(d, axis) * hit;
                if (hit >= 0f && hit < t && at >= 0f && at <= length)
                {
                    t = hit;
                    normal = (mp + dp * hit).normalized;
                    result = Hit;
                }
            }
            if (Sphere(o, d, a, radius, ref t, ref normal) == Hit) result = Hit;
            if (Sphere(o, d, b, radius, ref t, ref normal) == Hit) result = Hit;
            return result;
        }

        /// <summary>A box centred at the origin with the given half size, in its own frame.</summary>
        public static int Box(Vector3 o, Vector3 d, Vector3 half, ref float t, ref Vector3 normal)
        {
            if (Math.Abs(o.x) < half.x && Math.Abs(o.y) < half.y && Math.Abs(o.z) < half.z) return Inside;
            double enter = double.NegativeInfinity, exit = double.PositiveInfinity;
            int enterAxis = -1;
            for (int i = 0; i < 3; i++)
            {
                double oi = Axis(o, i), di = Axis(d, i), hi = Axis(half, i);
                if (Math.Abs(di) < 1e-12)
                {
                    if (Math.Abs(oi) > hi) return Miss;
                    continue;
                }
                double t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > enter) { enter = t1; enterAxis = i; }
                exit = Math.Min(exit, t2);
                if (enter > exit) return Miss;
            }
            if (enterAxis < 0 || enter < 0 || enter >= t) return Miss;
            t = (float)enter;
            normal = Unit(enterAxis, Axis(d, enterAxis) > 0f ? -1f : 1f);
            return Hit;
        }

        /// <summary>A box grown by a radius: three boxes each grown along one axis, and a capsule on each edge.</summary>
        public static int RoundedBox(Vector3 o, Vector3 d, Vector3 half, float radius, ref float t, ref Vector3 normal)
        {
            if (radius <= 0f) return Box(o, d, half, ref t, ref normal);
            bool inside = false;
            int result = Miss;
            void Take(int part)
            {
                if (part == Inside) inside = true;
                else if (part == Hit) result = Hit;
            }
            for (int i = 0; i < 3; i++) Take(Box(o, d, half + Unit(i, radius), ref t, ref normal));
            for (int i = 0; i < 3; i++)
            {
                int j = (i + 1) % 3, k = (i + 2) % 3;
                for (int sj = -1; sj <= 1; sj += 2)
                for (int sk = -1; sk <= 1; sk += 2)
                {
                    Vector3 edge = Unit(j, sj * Axis(half, j)) + Unit(k, sk * Axis(half, k));
                    Take(Capsule(o, d, edge - Unit(i, Axis(half, i)), edge + Unit(i, Axis(half, i)), radius, ref t, ref normal));
                }
            }
            return inside ? Inside : result;
        }

        /// <summary>A ray against a triangle; one-sided rays only hit its front, the side Unity's clockwise winding faces.</summary>
        public static int Triangle(Vector3 o, Vector3 d, Vector3 v0, Vector3 v1, Vector3 v2, bool twoSided, ref float t, ref Vector3 normal)
        {
            Vector3 e1 = v1 - v0, e2 = v2 - v0, p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            if (twoSided ? Math.Abs(det) < 1e-12f : det < 1e-12f) return Miss;
            float inverse = 1f / det;
            Vector3 s = o - v0, q = Vector3.Cross(s, e1);
            float u = Vector3.Dot(s, p) * inverse, v = Vector3.Dot(d, q) * inverse;
            if (u < 0f || u > 1f || v < 0f || u + v > 1f) return Miss;
            float hit = Vector3.Dot(e2, q) * inverse;
            if (hit < 0f || hit >= t) return Miss;
            t = hit;
            Vector3 face = Vector3.Cross(e1, e2).normalized;
            normal = Vector3.Dot(face, d) > 0f ? -face : face;
            return Hit;
        }

        /// <summary>A triangle grown by a radius: the face moved towards the origin, and a capsule on each edge.</summary>
        public static int RoundedTriangle(Vector3 o, Vector3 d, Vector3 v0, Vector3 v1, Vector3 v2, float radius, ref float t, ref Vector3 normal)
        {
            Vector3 face = Vector3.Cross(v1 - v0, v2 - v0);
            float area = face.magnitude;
            if (area < 1e-12f) return Miss;
            face /= area;
            float side = Vector3.Dot(o - v0, face);
            bool over = OverTriangle(o, v0, v1, v2, face);
            if (Math.Abs(side) < radius - 1e-4f && over) return Inside;
            Vector3 shift = face * (side >= 0f ? radius : -radius);
            bool inside = false;
            // A sphere resting on the face (touching it within float noise) is held at once when it
            // moves towards it; one moving away from the face's side never meets it.
            float towards = Vector3.Dot(d, face) * side;
            int result = towards > 0f ? Miss : Triangle(o, d, v0 + shift, v1 + shift, v2 + shift, true, ref t, ref normal);
            if (result == Miss && towards < 0f && over && Math.Abs(side) < radius + 1e-4f && t > 0f)
            {
                t = 0f;
                normal = side >= 0f ? face : -face;
                result = Hit;
            }
            // A sphere resting on the face's plane that does not move into it only grazes the edges,
            // each shared with a coplanar neighbour or dropping away from the face: it slides over them.
            if (towards > -1e-6f && Math.Abs(Math.Abs(side) - radius) < 1e-4f) return result;
            void Take(int part)
            {
                if (part == Inside) inside = true;
                else if (part == Hit) result = Hit;
            }
            Take(Capsule(o, d, v0, v1, radius, ref t, ref normal));
            Take(Capsule(o, d, v1, v2, radius, ref t, ref normal));
            Take(Capsule(o, d, v2, v0, radius, ref t, ref normal));
            return inside ? Inside : result;
        }

        private static bool OverTriangle(Vector3 p, Vector3 v0, Vector3 v1, Vector3 v2, Vector3 face) =>
            Vector3.Dot(Vector3.Cross(v1 - v0, p - v0), face) >= 0f &&
            Vector3.Dot(Vector3.Cross(v2 - v1, p - v1), face) >= 0f &&
            Vector3.Dot(Vector3.Cross(v0 - v2, p - v2), face) >= 0f;

        // ---- overlap of two convex pieces (GJK on their Minkowski difference) ----

        public static bool Overlap(Convex a, Convex b)
        {
            Vector3 Support(Vector3 direction) => a.Support(direction) - b.Support(-direction);
            var simplex = new Vector3[4];
            Vector3 d = a.Points[0] - b.Points[0];
            if (d.sqrMagnitude < 1e-12f) d = Vector3.right;
            simplex[0] = Support(d);
            int count = 1;
            d = -simplex[0];
            for (int iteration = 0; iteration < 64; iteration++)
            {
                if (d.sqrMagnitude < 1e-14f) return true;
                Vector3 point = Support(d);
                if (Vector3.Dot(point, d) < 0f) return false;
                simplex[count++] = point;
                if (Enclose(simplex, ref count, ref d)) return true;
            }
            return true;
        }

        // The simplex keeps its newest point last; returns true once it holds the origin.
        private static bool Enclose(Vector3[] s, ref int count, ref Vector3 d)
        {
            Vector3 a = s[count - 1], ao = -a;
            switch (count)
            {
                case 2:
                    return Line(s, ref count, ref d, s[0], a);
                case 3:
                    return Face(s, ref count, ref d);
                default:
                    Vector3 b = s[2], c = s[1], e = s[0], ab = b - a, ac = c - a, ae = e - a;
                    if (Vector3.Dot(Vector3.Cross(ab, ac), ao) > 0f) { s[0] = c; s[1] = b; }
                    else if (Vector3.Dot(Vector3.Cross(ac, ae), ao) > 0f) { s[0] = e; s[1] = c; }
                    else if (Vector3.Dot(Vector3.Cross(ae, ab), ao) > 0f) { s[0] = b; s[1] = e; }
                    else return true;
                    s[2] = a;
                    count = 3;
                    return Face(s, ref count, ref d);
            }
        }

        private static bool Line(Vector3[] s, ref int count, ref Vector3 d, Vector3 b, Vector3 a)
        {
            Vector3 ab = b - a, ao = -a;
            if (Vector3.Dot(ab, ao) > 0f)
            {
                s[0] = b; s[1] = a; count = 2;
                d = Vector3.Cross(Vector3.Cross(ab, ao), ab);
                return d.sqrMagnitude < 1e-14f;
            }
            s[0] = a; count = 1;
            d = ao;
            return false;
        }

        private static bool Face(Vector3[] s, ref int count, ref Vector3 d)
        {
            Vector3 a = s[2], b = s[1], c = s[0], ab = b - a, ac = c - a, ao = -a, abc = Vector3.Cross(ab, ac);
            if (Vector3.Dot(Vector3.Cross(abc, ac), ao) > 0f)
            {
                if (Vector3.Dot(ac, ao) > 0f)
                {
                    s[0] = c; s[1] = a; count = 2;
                    d = Vector3.Cross(Vector3.Cross(ac, ao), ac);
                    return d.sqrMagnitude < 1e-14f;
                }
                return Line(s, ref count, ref d, b, a);
            }
            if (Vector3.Dot(Vector3.Cross(ab, abc), ao) > 0f) return Line(s, ref count, ref d, b, a);
            float side = Vector3.Dot(abc, ao);
            if (Math.Abs(side) < 1e-14f) return true;
            if (side > 0f) d = abc;
            else { s[0] = b; s[1] = c; d = -abc; }
            return false;
        }

        // ---- bounds ----

        public static bool Touch(Bounds a, Bounds b, float margin)
        {
            Vector3 gap = a.center - b.center, reach = a.extents + b.extents;
            return Math.Abs(gap.x) <= reach.x + margin && Math.Abs(gap.y) <= reach.y + margin && Math.Abs(gap.z) <= reach.z + margin;
        }

        public static Bounds Grow(Bounds bounds, float amount)
        {
            bounds.extents += new Vector3(amount, amount, amount);
            return bounds;
        }

        public static Bounds Around(IReadOnlyList<Vector3> points, float radius)
        {
            Vector3 min = points[0], max = points[0];
            for (int i = 1; i < points.Count; i++)
            {
                Vector3 p = points[i];
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
            var bounds = new Bounds((min + max) * 0.5f, max - min);
            return radius > 0f ? Grow(bounds, radius) : bounds;
        }

        public static Bounds Union(Bounds a, Bounds b) => Around(new[] { a.min, a.max, b.min, b.max }, 0f);
    }
}
