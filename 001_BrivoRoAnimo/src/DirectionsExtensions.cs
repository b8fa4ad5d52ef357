/*
 * Converts directions and grid vectors between an absolute frame and the frame of something facing
 * a given direction. The vector methods do the rotation, and the Directions overloads cast to
 * Vec2Int, rotate, and cast back. For the same facing, GetAbsoluteVector undoes GetRelativeVector.
 */
using System;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo
{
    public static class DirectionsExtensions
    {
        /// <summary>
        /// This works only if the rotated vector converts back to a Directions value.
        /// </summary>
        public static Directions GetRelativeDirection(this Directions direction, Directions absoluteDirection)
            => (Directions)GetRelativeVector(direction, (Vec2Int)absoluteDirection);

        public static Vec2Int GetRelativeVector(this Directions direction, Vec2Int absoluteDirection)
        {
            // Forward keeps the vector and Back negates both parts. Right and Left each swap X and
            // Z and negate one, giving quarter turns in opposite senses. Any other facing throws.
            return direction switch
            {
                Directions.Forward => absoluteDirection,
                Directions.Back => -absoluteDirection,
                Directions.Right => new Vec2Int(-absoluteDirection.Z, absoluteDirection.X),
                Directions.Left => new Vec2Int(absoluteDirection.Z, -absoluteDirection.X),
                _ => throw new InvalidOperationException()
            };
        }

        public static Directions GetAbsoluteDirection(this Directions direction, Directions relativeDirection)
            => (Directions)GetAbsoluteVector(direction, (Vec2Int)relativeDirection);

        public static Vec2Int GetAbsoluteVector(this Directions direction, Vec2Int relativeDirection)
        {
            // Each case turns the vector the opposite way to the matching case in
            // GetRelativeVector, so applying both with one facing gives back the input.
            return direction switch
            {
                Directions.Forward => relativeDirection,
                Directions.Back => -relativeDirection,
                Directions.Right => new Vec2Int(relativeDirection.Z, -relativeDirection.X),
                Directions.Left => new Vec2Int(-relativeDirection.Z, relativeDirection.X),
                _ => throw new InvalidOperationException()
            };
        }
    }
}
