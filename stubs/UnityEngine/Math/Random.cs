// Stand-in for the Unity engine: the global random number generator (seeded once per run).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random generator = new System.Random();

        // 0..1, both ends included.
        public static float value => (float)(generator.Next() / (double)(int.MaxValue - 1));

        // min..max, both ends included.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // min..max-1; min when max <= min.
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive > minInclusive ? generator.Next(minInclusive, maxExclusive) : minInclusive;

        // A uniformly distributed direction.
        public static Vector3 onUnitSphere
        {
            get
            {
                double z = 2.0 * generator.NextDouble() - 1.0, angle = 2.0 * Math.PI * generator.NextDouble();
                double r = Math.Sqrt(Math.Max(0.0, 1.0 - z * z));
                return new Vector3((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)), (float)z);
            }
        }

        // A uniformly distributed point in the unit ball.
        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Cbrt(generator.NextDouble());

        // A uniformly distributed point in the unit disc.
        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = 2.0 * Math.PI * generator.NextDouble(), r = Math.Sqrt(generator.NextDouble());
                return new Vector2((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)));
            }
        }
    }
}
