using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Tools
{
    /// <summary>
    /// Whether a cell is one that a search is looking for.
    /// </summary>
    public delegate bool CellCondition(VoxelGrid grid, Vec2Int cell);
}
