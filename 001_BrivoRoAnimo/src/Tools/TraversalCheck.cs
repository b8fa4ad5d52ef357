using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Tools
{
    /// <summary>
    /// Whether a single step from one cell to an adjacent one is allowed.
    /// </summary>
    public delegate bool TraversalCheck(VoxelGrid grid, Vec2Int from, Vec2Int to);
}
