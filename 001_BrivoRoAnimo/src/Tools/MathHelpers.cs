using System;
using System.Numerics;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Tools
{
    public static class MathHelpers
    {
        /// <summary>
        /// Tolerance of the approximate float comparisons when no other is given.
        /// </summary>
        private const float Epsilon = 0.00001f;

        public static float Clamp(this float value, float min, float max) => value < min ? min : value > max ? max : value;

        public static int Clamp(this int value, int min, int max) => value < min ? min : value > max ? max : value;

        public static float Clamp01(this float value) => Clamp(value, 0f, 1f);

        public static float DistanceSqr(Vector3 a, Vector3 b) => Vector3.DistanceSquared(a, b);

        public static bool IsApprox(this float a, float b, float epsilon = Epsilon) => Math.Abs(a - b) <= epsilon;

        public static bool IsGreaterThanOrApproxEqualTo(this float a, float b) => a > b || IsApprox(a, b);

        public static bool IsLessThanOrApproxEqualTo(this float a, float b) => a < b || IsApprox(a, b);

        /// <summary>
        /// Whether the two positions are at most maxDelta apart in height; X and Z are ignored. For
        /// example, heights 2 and 3 pass with the default of 1, and 2 and 4 do not.
        /// </summary>
        public static bool IsValidYDelta(this Vec3Int a, Vec3Int b, float maxDelta = 1f) => Math.Abs(a.Y - b.Y) <= maxDelta;

        /// <summary>
        /// Number of base-radix digits needed to write every value from 0 to count - 1. For
        /// example, 255 values need 8 binary or 6 ternary digits.
        /// </summary>
        public static int NarySize(int count, int radix)
        {
            int size = 0;
            for (long capacity = 1; capacity < count; capacity *= radix)
                size++;
            return size;
        }

        /// <summary>
        /// The signed unit axis of the largest component, such as the face of a block that a local
        /// hit point lies on. Ties go to Y, then Z; zero gives zero.
        /// </summary>
        public static Vec3Int ToUnitDirection(this Vector3 v)
        {
            float absX = Math.Abs(v.X);
            float absY = Math.Abs(v.Y);
            float absZ = Math.Abs(v.Z);
            if (absY >= absX && absY >= absZ) return new Vec3Int(0, Math.Sign(v.Y), 0);
            if (absZ >= absX) return new Vec3Int(0, 0, Math.Sign(v.Z));
            return new Vec3Int(Math.Sign(v.X), 0, 0);
        }
    }
}
