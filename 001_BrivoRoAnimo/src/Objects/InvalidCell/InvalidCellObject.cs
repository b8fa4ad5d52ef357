using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Objects.InvalidCell
{
    public class InvalidCellObject : GridObject
    {
        /// <summary>
        /// Don't allow this object to change its floor height to empty space
        /// </summary>
        public override bool CanChangeFloorHeight(Vec2Int cellPosition, int? newFloorHeight, out Vec3Int newPosition)
        {
            // A null floor height means no floor. The object keeps its position and the change is
            // refused.
            if (!newFloorHeight.HasValue)
            {
                newPosition = Position;
                return false;
            }
            return base.CanChangeFloorHeight(cellPosition, newFloorHeight, out newPosition);
        }
    }
}
