using System;
using System.Diagnostics;
using System.Globalization;
using System.Numerics;
using System.Runtime.CompilerServices;
using BrivoRo.Animo.Numerics;
using static System.Math;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Numerics {

    /// <summary>
    ///   <para>Representation of 2 dimensional vectors, using integers.</para>
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct Vec2Int : IEquatable<Vec2Int>, IFormattable {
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
        ///   <para>Z component of the vector.</para>
        /// </summary>
        [JsonProperty]
        public int Z;

        /// <summary>
        ///   <para>X component of the vector.</para>
        /// </summary>
        [Obsolete]
        [JsonProperty]
        public int m_X {
            // The property is write-only, so it only takes part when JSON is read. It routes an
            // "m_X" key into X.
            set => X = value;
        }

        /// <summary>
        ///   <para>Z component of the vector.</para>
        /// </summary>
        [Obsolete]
        [JsonProperty]
        public int m_Z {
            // This routes an "m_Z" key into Z the same way.
            set => Z = value;
        }

        /// <summary>
        ///   <para>Constructs a new vector with given x, z components.</para>
        /// </summary>
        [MethodImpl(AggOpt)]
        public Vec2Int(int x, int z) {
            this.X = x;
            this.Z = z;
        }

        /// <summary>
        ///   <para>Access the x or z component using [0] or [1] respectively.</para>
        /// </summary>
        public int this[int index] {
            [MethodImpl(AggOpt)]
            get {
                // Index 0 is X and index 1 is Z. Any other index throws.
                return index switch {
                    0 => this.X,
                    1 => this.Z,
                    _ => throw new IndexOutOfRangeException($"Invalid Vector2Int index addressed: {index}!"),
                };
            }
            [MethodImpl(AggOpt)]
            set {
                switch (index) {
                    case 0:
                        this.X = value;
                        break;
                    case 1:
                        this.Z = value;
                        break;
                    default:
                        throw new IndexOutOfRangeException($"Invalid Vector2Int index addressed: {index}!");
                }
            }
        }

        /// <summary>
        ///   <para>Returns the length of this vector (RO).</para>
        /// </summary>
        public float Magnitude { [MethodImpl(AggOpt)] get => (float) Math.Sqrt((double)(X * X + Z * Z)); }

        /// <summary>
        ///   <para>Returns the squared length of this vector (RO).</para>
        /// </summary>
        public int SqrMagnitude { [MethodImpl(AggOpt)] get => X * X + Z * Z; }

        /// <summary>
        ///   <para>Returns a vector that is made from the smallest components of two vectors.</para>
        /// </summary>
        [MethodImpl(AggOpt)]
        public static Vec2Int Min(Vec2Int lhs, Vec2Int rhs) => new Vec2Int(Math.Min(lhs.X, rhs.X), Math.Min(lhs.Z, rhs.Z));

        /// <summary>
        ///   <para>Returns a vector that is made from the largest components of two vectors.</para>
        /// </summary>
        [MethodImpl(AggOpt)]
        public static Vec2Int Max(Vec2Int lhs, Vec2Int rhs) => new Vec2Int(Math.Max(lhs.X, rhs.X), Math.Max(lhs.Z, rhs.Z));

        /// <summary>
        ///   <para>Multiplies two vectors component-wise.</para>
        /// </summary>
        [MethodImpl(AggOpt)]
        public static Vec2Int Scale(Vec2Int a, Vec2Int b) => new Vec2Int(a.X * b.X, a.Z * b.Z);

        /// <summary>
        ///   <para>Multiplies every component of this vector by the same component of scale.</para>
        /// </summary>
        [MethodImpl(AggOpt)]
        public void Scale(Vec2Int scale) {
            // This mutates in place. Called on a readonly field or a returned copy, only the copy
            // changes.
            this.X *= scale.X;
            this.Z *= scale.Z;
        }

        /// <summary>
        ///   <para>Calculate the distance between the two vectors.</para>
        /// </summary>
        [MethodImpl(AggOpt)]
        public static float Distance(Vec2Int a, Vec2Int b) {
            int xDelta = a.X - b.X;
            int zDelta = a.Z - b.Z;
            // For a = (3,4) and b = (0,0), num is 25 and the result is 5.
            double num = xDelta * xDelta + zDelta * zDelta;
            return (float) Math.Sqrt(num);
        }

        /// <summary>
        ///   <para>Calculate the squared distance between the two vectors.</para>
        /// </summary>
        [MethodImpl(AggOpt)]
        public static int DistanceSqr(Vec2Int a, Vec2Int b) {
            // For a = (1,2) and b = (4,6), the result is 9 + 16 = 25.
            int xDelta = a.X - b.X;
            int zDelta = a.Z - b.Z;
            return xDelta * xDelta + zDelta * zDelta;
        }

        /// <summary>
        ///   <para>Calculate the distance between the two vectors.</para>
        /// </summary>
        [MethodImpl(AggOpt)]
        public float DistanceTo(Vec2Int b) {
            int xDelta = X - b.X;
            int zDelta = Z - b.Z;
            double num = xDelta * xDelta + zDelta * zDelta;
            return (float) Math.Sqrt(num);
        }

        /// <summary>
        ///   <para>Calculate the squared distance between the two vectors.</para>
        /// </summary>
        [MethodImpl(AggOpt)]
        public int DistanceSqrTo(Vec2Int b) {
            int xDelta = X - b.X;
            int zDelta = Z - b.Z;
            return xDelta * xDelta + zDelta * zDelta;
        }

        /// <summary>
        ///   <para>Clamps the vector to the bounds given by min and max.</para>
        /// </summary>
        [MethodImpl(AggOpt)]
        public void Clamp(Vec2Int min, Vec2Int max) {
            // Max is applied after min, so if min exceeds max the result is max. For example,
            // min.X = 5, max.X = 3 and X = 0 end as X = 3.
            X = Math.Max(min.X, X);
            X = Math.Min(max.X, X);
            Z = Math.Max(min.Z, Z);
            Z = Math.Min(max.Z, Z);
        }

        /// <summary>
        ///   <para>Rotates the vector Vec2Int by an angle (in radians).</para>
        /// </summary>
        [MethodImpl(AggOpt)]
        public Vec2Int Rotate(double angle) {
            // A positive angle turns Forward toward Right: (0,1) by π/2 gives (1,0). Each
            // component is rounded, so other angles snap to the grid.
            var sin = Math.Sin(angle);
            var cos = Math.Cos(angle);
            Vec2Int vector2Int = new Vec2Int();
            vector2Int.X = (int)Math.Round(cos * X + sin * Z);
            vector2Int.Z = (int)Math.Round(-sin * X + cos * Z);
            return vector2Int;
        }

        /// <summary>
        ///   <para>Converts this Vector2Int to a Vector2 with implicit conversion.</para>
        /// </summary>
        [MethodImpl(AggOpt)]
        public static implicit operator Vector2(Vec2Int v) => new Vector2(v.X, v.Z);

        /// <summary>
        ///   <para>Converts this Vec2Int to a Vec3Int with implicit conversion, keeping Y at 0.</para>
        /// </summary>
        [MethodImpl(AggOpt)]
        public static implicit operator Vec3Int(Vec2Int v) => new Vec3Int(v.X, 0, v.Z);

        /// <summary>
        ///   <para>Converts a Vector2 to a Vector2Int by doing a Floor to each value.</para>
        /// </summary>
        [MethodImpl(AggOpt)]
        public static Vec2Int FloorToInt(Vector2 v) => new Vec2Int((int) Math.Floor((double)v.X), (int) Math.Floor((double)v.Y));

        /// <summary>
        ///   <para>Converts a Vector2 to a Vector2Int by doing a Ceiling to each value.</para>
        /// </summary>
        [MethodImpl(AggOpt)]
        public static Vec2Int CeilToInt(Vector2 v) => new Vec2Int((int) Math.Ceiling((double)v.X), (int) Math.Ceiling((double)v.Y));

        /// <summary>
        ///   <para>Converts a Vector2 to a Vector2Int by doing a Round to each value.</para>
        /// </summary>
        [MethodImpl(AggOpt)]
        public static Vec2Int RoundToInt(Vector2 v) => new Vec2Int((int) Math.Round((double)v.X), (int) Math.Round((double)v.Y));

        [MethodImpl(AggOpt)]
        public static Vec2Int operator -(Vec2Int v) => new Vec2Int(-v.X, -v.Z);

        [MethodImpl(AggOpt)]
        public static Vec2Int operator +(Vec2Int a, Vec2Int b) => new Vec2Int(a.X + b.X, a.Z + b.Z);

        [MethodImpl(AggOpt)]
        public static Vec2Int operator -(Vec2Int a, Vec2Int b) => new Vec2Int(a.X - b.X, a.Z - b.Z);

        /// <summary>
        /// This is component-wise, the same as Scale(a, b), not a dot product.
        /// </summary>
        [MethodImpl(AggOpt)]
        public static Vec2Int operator *(Vec2Int a, Vec2Int b) => new Vec2Int(a.X * b.X, a.Z * b.Z);

        [MethodImpl(AggOpt)]
        public static Vec2Int operator *(int a, Vec2Int b) => new Vec2Int(a * b.X, a * b.Z);

        [MethodImpl(AggOpt)]
        public static Vec2Int operator *(Vec2Int a, int b) => new Vec2Int(a.X * b, a.Z * b);

        /// <summary>
        /// Integer division truncates toward zero: (-3,3)/2 gives (-1,1). A divisor of 0 throws
        /// DivideByZeroException.
        /// </summary>
        [MethodImpl(AggOpt)]
        public static Vec2Int operator /(Vec2Int a, int b) => new Vec2Int(a.X / b, a.Z / b);
        [MethodImpl(AggOpt)]
        public static bool operator ==(Vec2Int lhs, Vec2Int rhs) => (lhs.X == rhs.X) && (lhs.Z == rhs.Z);
        [MethodImpl(AggOpt)]
        public static bool operator !=(Vec2Int lhs, Vec2Int rhs) => !(lhs == rhs);

        [MethodImpl(AggOpt)]
        public override bool Equals(object other) {
            return other is Vec2Int vector2Int && this.Equals(vector2Int);
        }

        [MethodImpl(AggOpt)]
        public bool Equals(Vec2Int other) => this.X == other.X && this.Z == other.Z;

        /// <summary>
        /// &lt;&lt; binds tighter than ^, so this is X ^ (Z &lt;&lt; 2). For example, (1,1) hashes
        /// to 1 ^ 4 = 5.
        /// </summary>
        [MethodImpl(AggOpt)]
        public override int GetHashCode() => this.X.GetHashCode() ^ this.Z.GetHashCode() << 2;

        /// <summary>
        /// The invariant culture gives the same text on every machine, for example "(3, -2)".
        /// </summary>
        public override string ToString() => ToString((string) null, (IFormatProvider) CultureInfo.InvariantCulture.NumberFormat);

        public string ToString(string format) => ToString(format, (IFormatProvider) CultureInfo.InvariantCulture.NumberFormat);

        public string ToString(string format, IFormatProvider formatProvider) => "(" + X.ToString(format, formatProvider) + ", " + Z.ToString(format, formatProvider) + ")";

        /// <summary>
        /// Z goes in the third slot with Y = 0, the same as the implicit conversion to Vec3Int.
        /// </summary>
        public Vec3Int X0Z { [MethodImpl(AggOpt)] get => new Vec3Int(this.X, 0, this.Z); }
        /// <summary>
        /// For (1,2) and (4,-2), the result is 3 + 4 = 7.
        /// </summary>
        [MethodImpl(AggOpt)]
        public static int ManhattanDistance(Vec2Int a, Vec2Int b) => Math.Abs(a.X - b.X) + Math.Abs(a.Z - b.Z);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static readonly Vec2Int zero = new Vec2Int(0, 0);

        public static Vec2Int Zero { [MethodImpl(AggOpt)] get => zero; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static readonly Vec2Int one = new Vec2Int(1, 1);

        public static Vec2Int One { [MethodImpl(AggOpt)] get => one; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static readonly Vec2Int forwardDir = new Vec2Int(0, 1);

        /// <summary>
        /// Forward is +Z and Right is +X. These match the Directions conversions below.
        /// </summary>
        public static Vec2Int Forward { [MethodImpl(AggOpt)] get => forwardDir; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static readonly Vec2Int backDir = new Vec2Int(0, -1);

        public static Vec2Int Back { [MethodImpl(AggOpt)] get => backDir; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static readonly Vec2Int leftDir = new Vec2Int(-1, 0);

        public static Vec2Int Left { [MethodImpl(AggOpt)] get => leftDir; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        static readonly Vec2Int rightDir = new Vec2Int(1, 0);

        public static Vec2Int Right { [MethodImpl(AggOpt)] get => rightDir; }

        /// <summary>
        /// These are the eight neighbours in turning order, from (0,1) toward (1,0) and round.
        /// </summary>
        public static readonly Vec2Int[] AdjacentDirections = {new Vec2Int(0, 1), new Vec2Int(1, 1), new Vec2Int(1, 0), new Vec2Int(1, -1), new Vec2Int(0, -1), new Vec2Int(-1, -1), new Vec2Int(-1, 0), new Vec2Int(-1, 1)};
        /// <summary>
        /// These are the four axis directions, in the same turning order as AdjacentDirections.
        /// </summary>
        public static readonly Vec2Int[] UnitDirections = {new Vec2Int(0, 1), new Vec2Int(1, 0), new Vec2Int(0, -1), new Vec2Int(-1, 0)};

        /// <summary>
        /// This is true when exactly one component is non-zero. Zero and (1,1) give false, and
        /// (0,5) gives true.
        /// </summary>
        public bool IsAxisAligned { [MethodImpl(AggOpt)] get => (X != 0) ^ (Z != 0); }
        /// <summary>
        /// This is true when one component is zero and the other is 1 or -1. (0,1) gives true and (1,-1)
        /// gives false.
        /// </summary>
        public bool IsUnitDirection { [MethodImpl(AggOpt)] get => ((X == 0) ^ (Z == 0)) && (X + Z == 1 || X + Z == -1); }

        [MethodImpl(AggOpt)]
        public Vec2Int ToUnitDirection() {
            int absX = Math.Abs(X);
            int absZ = Math.Abs(Z);

            // Ties go to Z, so (2,-2) gives (0,-1). Zero gives Zero, since Math.Sign(0) is 0.
            if (absZ >= absX) {
                return new Vec2Int(0, Math.Sign(Z));
            }

            return new Vec2Int(Math.Sign(X), 0);
        }

        [MethodImpl(AggOpt)]
        public Vec3Int WithY(int y) => new Vec3Int(X, y, Z);

        [MethodImpl(AggOpt)]
        public void Deconstruct(out int x, out int z) {
            x = X;
            z = Z;
        }

        /// <summary>
        /// Item1 becomes X and Item2 becomes Z.
        /// </summary>
        [MethodImpl(AggOpt)]
        public static implicit operator Vec2Int((int, int) tuple) => new Vec2Int(tuple.Item1, tuple.Item2);

        [MethodImpl(AggOpt)]
        public static implicit operator Directions(Vec2Int v) {
            v.Deconstruct(out var x, out var z);

            // Only the four unit vectors convert. Zero, diagonals and longer vectors throw.
            return (x, z) switch {
                (0, 1)   => Directions.Forward,
                (0, -1)  => Directions.Back,
                (-1, 0)  => Directions.Left,
                (1, 0)   => Directions.Right,
                _ => throw new Exception("Bad Direction")
            };
        }

        /// <summary>
        /// Any Directions value besides these four throws.
        /// </summary>
        [MethodImpl(AggOpt)]
        public static implicit operator Vec2Int(Directions d) => d switch {
            Directions.Forward  => new Vec2Int(0, 1),
            Directions.Back     => new Vec2Int(0, -1),
            Directions.Left     => new Vec2Int(-1, 0),
            Directions.Right    => new Vec2Int(1, 0),
            _                   => throw new InvalidOperationException()
        };
    }
}
