using System.Diagnostics.CodeAnalysis;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo
{
    public partial class GridObject
    {
        /// <summary>
        /// Position in the grid.
        /// </summary>
        public Vec3Int Position => Transform.Position;

        /// <summary>
        /// Position in the grid but forgot about the vertical component.
        /// </summary>
        public Vec2Int Cell => Transform.Cell;

        /// <summary>
        /// Which direction is the object facing
        /// </summary>
        public Directions Direction => Transform.Direction;

        /// <summary>
        /// What was the intent that was used on this object
        /// </summary>
        public UseIntent UsedIntent =>
            FindIssuedIntent<UseIntent>(true);

        public bool IsStoodUpon
        {
            get
            {
                if (!IsOnGrid) return false;

                // Finds only one actor in the cell; an actor checking itself is not counted as
                // standing on itself.
                var actor = Grid.GetObjectAt<Actor>(Cell);
                return actor != null && actor != this;
            }
        }
    }


}
