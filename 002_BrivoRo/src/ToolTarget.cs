/*
 * Describes what a level-editor tool points at: a grid cell, a world position and, for object
 * raycasts, the object behaviour. GetTarget builds it from the mouse raycast and returns null when
 * the ray missed the level or nothing usable was hit.
 */
using UnityEngine;

using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;
using BrivoRo.Animo;

public struct ToolTarget
{
    public Vec2Int Cell;
    public Vector3 WorldPosition;
    public GridObjectBehaviour? ObjectBehaviour;

    public static ToolTarget? GetTarget(RaycastTypes type, Level level, ref GridRaycaster.Result raycast, GridObjectBehaviour? interactionTarget = null)
    {
        if (!raycast.HitLevel)
            return null;

        switch (type)
        {
            case RaycastTypes.Object:
            {
                // Object targets use the chosen behaviour's own cell and transform position, not
                // the raycast point.
                if (interactionTarget == null)
                    return null;
                return new ToolTarget
                {
                    Cell = interactionTarget.GridObject.Cell,
                    ObjectBehaviour = interactionTarget,
                    WorldPosition = interactionTarget.transform.position,
                };

            }
            case RaycastTypes.Tile:
            {
                var cell = GetRaycastCell(ref raycast);
                if (cell == null)
                    return null;
                return new ToolTarget
                {
                    Cell = cell.Value,
                    ObjectBehaviour = null, // Handled in GetObjectBehaviours for performance
                    WorldPosition = level.View.CellToWorldGroundPosition(cell.Value),
                };

            }
        }
        return null;
    }

    public static Vec2Int? GetRaycastCell(ref GridRaycaster.Result raycast)
    {
        // When both a floor and a block are hit, the nearer one gives the cell, with ties going to
        // the block; a floor at distance 2 beats a block at 3.5. An object hit is the last
        // fallback, and its cell may be null.
        return raycast switch
        {
            { DidHitBlock: true, DidHitFloor: true } =>
                raycast.HitFloorDistance < raycast.HitBlockDistance
                    ? raycast.HitFloorCell.Value
                    : raycast.HitBlock.Value.XZ,
            { DidHitBlock: true } => raycast.HitBlock.Value.XZ,
            { DidHitFloor: true } => raycast.HitFloorCell.Value,
            { DidHitObject: true } => raycast.HitGridObject?.Cell,
            _ => null
        };
    }
}
