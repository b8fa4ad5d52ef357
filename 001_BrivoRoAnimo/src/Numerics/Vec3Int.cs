using System;
using System.Diagnostics;
using System.Globalization;
using System.Numerics;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Numerics {

    /// <summary>
    ///   <para>Representation of 3 dimensional vectors, using integers. Y is up.</para>
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct Vec3Int : IEquatable<Vec3Int>, IFormattable {
        /// <summary>
        /// This is shorthand for the inlining hint used on nearly every member.
        /// </summary>
        private const MethodImplOptions AggOpt = MethodImplOptions.AggressiveInlining;
        /// <summary>
        ///   <para>X component of the vector.</para>
        /// </summary>
        [JsonProperty]
        public int X;
        /// <summary>
        ///   <para>Y component of the vector.</para>
        /// </summary>
        [JsonProperty]
        public int Y;
        /// <summary>
        ///   <para>Z component of the vector.</para>
        /// </summary>
        [JsonProperty]
        public int Z;

        /// <summary>
        ///   <para>Constructs a new vector with given x, y, z components.</para>
        /// </summary>
        [MethodImpl(AggOpt)]
        public Vec3Int(int x, int y, int z) {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        /// <summary>
        /// The ground-plane part, dropping Y. For (1,2,3) this is (1,3).
        /// </summary>
        public Vec2Int XZ { [MethodImpl(AggOpt)] get => new Vec2Int(this.X, this.Z); }

        /// <summary>
        ///   <para>Returns the length of this vector (RO).</para>
        /// </summary>
        public float Magnitude { [MethodImpl(AggOpt)] get => (float) Math.Sqrt((double)(X * X + Y * Y + Z * Z)); }

        /// <summary>
        ///   <para>Returns the squared length of this vector (RO).</para>
        /// </summary>
        public int SqrMagnitude { [MethodImpl(AggOpt)] get => X * X + Y * Y + Z * Z; }

        /// <summary>
        /// This vector scaled to length 1. Zero gives Vector3.Zero instead of dividing by 0.
        /// </summary>
        [MethodImpl(AggOpt)]
        public Vector3 NormalizedSafe() {
            float magnitude = Magnitude;
            if (magnitude == 0) {
                return Vector3.Zero;
            }

            return new Vector3(X / magnitude, Y / magnitude, Z / magnitude);
        }

        /// <summary>
        ///   <para>Calculate the distance between the two vectors.</para>
        /// </summary>
        [MethodImpl(AggOpt)]
        public static float Distance(Vec3Int a, Vec3Int b) => (float) Math.Sqrt((double) DistanceSqr(a, b));

        /// <summary>
        ///   <para>Calculate the squared distance between the two vectors.</para>
        /// </summary>
        [MethodImpl(AggOpt)]
        public static int DistanceSqr(Vec3Int a, Vec3Int b) {
            // For a = (1,2,3) and b = (4,6,3), the result is 9 + 16 + 0 = 25.
            int xDelta = a.X - b.X;
            int yDelta = a.Y - b.Y;
            int zDelta = a.Z - b.Z;
            return xDelta * xDelta + yDelta * yDelta + zDelta * zDelta;
        }

        [MethodImpl(AggOpt)]
        public Vec3Int WithY(int y) => new Vec3Int(X, y, Z);

        /// <summary>
        ///   <para>Converts this Vec3Int to a Vector3 with implicit conversion.</para>
        /// </summary>
        [MethodImpl(AggOpt)]
        public static implicit operator Vector3(Vec3Int v) => new Vector3(v.X, v.Y, v.Z);

        [MethodImpl(AggOpt)]
        public static Vec3Int operator -(Vec3Int v) => new Vec3Int(-v.X, -v.Y, -v.Z);

        [MethodImpl(AggOpt)]
        public static Vec3Int operator +(Vec3Int a, Vec3Int b) => new Vec3Int(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        [MethodImpl(AggOpt)]
        public static Vec3Int operator -(Vec3Int a, Vec3Int b) => new Vec3Int(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        [MethodImpl(AggOpt)]
        public static Vec3Int operator *(int a, Vec3Int b) => new Vec3Int(a * b.X, a * b.Y, a * b.Z);

        [MethodImpl(AggOpt)]
        public static Vec3Int operator *(Vec3Int a, int b) => new Vec3Int(a.X * b, a.Y * b, a.Z * b);

        [MethodImpl(AggOpt)]
        public static bool operator ==(Vec3Int lhs, Vec3Int rhs) => (lhs.X == rhs.X) && (lhs.Y == rhs.Y) && (lhs.Z == rhs.Z);
        [MethodImpl(AggOpt)]
        public static bool operator !=(Vec3Int lhs, Vec3Int rhs) => !(lhs == rhs);

        [MethodImpl(AggOpt)]
        public override bool Equals(object other) {
            return other is Vec3Int vector3Int && this.Equals(vector3Int);
        }

        [MethodImpl(AggOpt)]
        public bool Equals(Vec3Int other) => this.X == other.X && this.Y == other.Y && this.Z == other.Z;

        /// <summary>
        /// &lt;&lt; binds tighter than ^, so this is X ^ (Y &lt;&lt; 4) ^ (Z &lt;&lt; 2).
        /// </summary>
        [MethodImpl(AggOpt)]
        public override int GetHashCode() => this.X.GetHashCode() ^ this.Y.GetHashCode() << 4 ^ this.Z.GetHashCode() << 2;

        /// <summary>
        /// The invariant culture gives the same text on every machine, for example "(3, 0, -2)".
        /// </summary>
        public override string ToString() => ToString((string) null, (IFormatProvider) CultureInfo.InvariantCulture.NumberFormat);

        public string ToString(string format, IFormatProvider formatProvider) => "(" + X.ToString(format, formatProvider) + ", " + Y.ToString(format, formatProvider) + ", " + Z.ToString(format, formatProvider) + ")";

        [MethodImpl(AggOpt)]
        public void Deconstruct(out int x, out int y, out int z) {
            x = X;
            y = Y;
            z = Z;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static readonly Vec3Int zero = new Vec3Int(0, 0, 0);

        public static Vec3Int Zero { [MethodImpl(AggOpt)] get => zero; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static readonly Vec3Int upDir = new Vec3Int(0, 1, 0);

        public static Vec3Int Up { [MethodImpl(AggOpt)] get => upDir; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static readonly Vec3Int forwardDir = new Vec3Int(0, 0, 1);

        /// <summary>
        /// Forward is +Z, the same as Vec2Int.Forward.
        /// </summary>
        public static Vec3Int Forward { [MethodImpl(AggOpt)] get => forwardDir; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static readonly Vec3Int backDir = new Vec3Int(0, 0, -1);

        public static Vec3Int Back { [MethodImpl(AggOpt)] get => backDir; }
    }
}
