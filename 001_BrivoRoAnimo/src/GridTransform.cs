/*
 * Immutable cell position plus one Directions facing, with value equality and converters between
 * world coordinates and coordinates local to that facing. Local X runs along Right, local Y along
 * world up and local Z along Forward. GetRelativePosition converts world to local and
 * GetAbsolutePosition converts local to world. The cell helpers add facing vectors to the XZ cell.
 */
using Newtonsoft.Json;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo
{
    [JsonObject(MemberSerialization.OptIn)]
    //Right Hand Rule, Y UP
    
    public readonly struct GridTransform : System.IEquatable<GridTransform>
    {
        [JsonProperty] public Vec3Int Position { get; }
        [JsonProperty] public Directions Direction { get; }


        public GridTransform(Vec3Int position, Vec2Int direction)
        {
            this.Position = position;
            // There is no check here; the cast alone maps the vector to a facing.
            this.Direction = (Directions) direction;
        }

        [JsonConstructor]
        public GridTransform(Vec3Int position, Directions direction)
        {
            this.Position = position;
            this.Direction = direction;
        }

        public GridTransform(Vec3Int position)
        {
            this.Position = position;
            this.Direction = Directions.Forward;
        }
        public Vec2Int Cell => this.Position.XZ;
        public Vec2Int Forward => (Vec2Int) this.Direction;
        public Vec2Int Back => -this.Forward;
        /// <summary>
        /// Rotates Forward a quarter turn: forward (0, 1) gives right (1, 0), and forward (1, 0)
        /// gives right (0, -1).
        /// </summary>
        public Vec2Int Right => new Vec2Int(this.Forward.Z, -this.Forward.X);
        public Vec2Int Left => -this.Right;

        public Vec2Int FrontCell => this.Cell + this.Forward;
        public Vec2Int BackCell => this.Cell + this.Back;
        public Vec2Int RightCell => this.Cell + this.Right;
        public Vec2Int LeftCell => this.Cell + this.Left;

        public GridTransform WithPosition(Vec3Int position) => new GridTransform(position, this.Direction);
        public GridTransform WithDirection(Vec2Int direction) => new GridTransform(this.Position, direction);


        public Vec3Int GetRelativePosition(Vec3Int absolutePosition)
        {
            Vec3Int positionDelta = absolutePosition - this.Position;
            // Rotates the world offset into the facing's frame and leaves Y unchanged. Facing Back
            // negates X and Z, so an offset of (2, 1, 3) becomes (-2, 1, -3). An undefined
            // Directions value throws.
            return this.Direction switch
            {
                Directions.Forward => positionDelta,
                Directions.Back => new Vec3Int(-positionDelta.X, positionDelta.Y, -positionDelta.Z),
                Directions.Right => new Vec3Int(-positionDelta.Z, positionDelta.Y, positionDelta.X),
                Directions.Left => new Vec3Int(positionDelta.Z, positionDelta.Y, -positionDelta.X),
                _ => throw new System.InvalidOperationException()
            };
        }

        /// <summary>
        /// Builds the world position from the local offset: Z steps along Forward, X along Right
        /// and Y straight up.
        /// </summary>
        public Vec3Int GetAbsolutePosition(Vec3Int relativePosition) => this.Position
                                                                        + this.Forward.X0Z * relativePosition.Z
                                                                        + this.Right.X0Z * relativePosition.X
                                                                        + Vec3Int.Up * relativePosition.Y;

        public Vec2Int GetRelativeDirection(Vec2Int absoluteDirection) =>
            this.Direction.GetRelativeVector(absoluteDirection);

        public Vec2Int GetAbsoluteDirection(Vec2Int relativeDirection) =>
            (Vec2Int) this.Direction.GetAbsoluteDirection((Directions) relativeDirection);

        public static bool operator ==(GridTransform left, GridTransform right) => left.Equals(right);
        public static bool operator !=(GridTransform left, GridTransform right) => !left.Equals(right);

        /// <summary>
        /// Two transforms are equal only when both position and facing match.
        /// </summary>
        public bool Equals(GridTransform other) => this.Position.Equals(other.Position)
                                                   && this.Direction.Equals(other.Direction);

        public override bool Equals(object obj) => obj is GridTransform other
                                                   && this.Equals(other);

        public override int GetHashCode()
        {
            // unchecked lets the multiply by 397 wrap on overflow instead of throwing.
            unchecked
            {
                return (this.Position.GetHashCode() * 397)
                       ^ this.Direction.GetHashCode();
            }
        }

        /// <summary>
        /// The argument is a facing relative to this transform, so Forward yields the cell in front
        /// whichever way the transform faces. An undefined value throws.
        /// </summary>
        public Vec2Int GetCellAt(Directions direction)
        {
            return direction switch
            {
                Directions.Forward => this.FrontCell,
                Directions.Back => this.BackCell,
                Directions.Left => this.LeftCell,
                Directions.Right => this.RightCell,
                _ => throw new System.InvalidOperationException()
            };
        }

        /// <summary>
        /// Reads the facing the same relative way as GetCellAt, but returns the vector instead of
        /// the neighbouring cell.
        /// </summary>
        public Vec2Int GetDirectionVector(Directions direction)
        {
            return direction switch
            {
                Directions.Forward => this.Forward,
                Directions.Back => this.Back,
                Directions.Left => this.Left,
                Directions.Right => this.Right,
                _ => throw new System.InvalidOperationException()
            };
        }
        
        public override string ToString() => $"Pos: ({this.Position}), Dir: ({this.Direction})";
    }
}
