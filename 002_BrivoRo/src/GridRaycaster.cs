/*
 * Turns the pointer into a per-frame raycast summary for the grid. GetMouseRaycast first checks
 * whether the pointer is over UI. PerformRaycast then updates hover state on quest bubbles and
 * casts separate rays against the floor, block and selectable layers. The Result constructor turns
 * those hits into grid cells and objects. The result is cached per frame, so repeated callers
 * share one raycast, and the event data and UI hit list are static and shared across instances.
 */
using System;
using System.Collections.Generic;
using static GridView;
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

/// <summary>
/// Used for raycasting against UI, blocks and objects in the grid
/// </summary>
[Serializable]
public class GridRaycaster
{
    /// <summary>
    /// Frame counts are never negative, so -1 makes the first call always miss the cache.
    /// </summary>
    [ReadOnly, SerializeField] private int LastRaycastFrame = -1;
    private static PointerEventData _EventData;
    private static readonly List<RaycastResult> ResultCache = new();

    [SerializeField] private LayerMask FloorLayers;
    [SerializeField] private LayerMask BlockLayers;
    [SerializeField] private LayerMask SelectableLayers;
    [SerializeField] private LayerMask QuestBubbleLayers;

    [SerializeField] private Camera SourceCamera;

    public Bubble HoveredBubble;

    private Result _lastRaycast;

    /// <summary>
    /// Returns a reference to the cached field rather than a copy. The next frame's first call
    /// overwrites it.
    /// </summary>
    public ref Result GetMouseRaycast()
    {
        // Only the first call in a frame raycasts. Later calls in the same frame get the cached
        // result, including its click flag.
        if (LastRaycastFrame == Time.frameCount) return ref _lastRaycast;

        var pointerPosition = Pointer.current.position.ReadValue();
        // A click counts when the press is released, not when it begins.
        var isClick = Pointer.current.press.wasReleasedThisFrame;

        var eventSystem = EventSystem.current;
        var hitUI = false;

        // With no EventSystem, UI is never reported as hit.
        if (eventSystem)
        {
            if (_EventData == null)
            {
                _EventData = new PointerEventData(EventSystem.current);
            }

            _EventData.position = Mouse.current.position.ReadValue();

            eventSystem.RaycastAll(_EventData, ResultCache);

            // Any UI raycast result at all counts as a UI hit, whatever element it is.
            hitUI = ResultCache.Count > 0;
        }

        var ray = SourceCamera.ScreenPointToRay(pointerPosition);

        _lastRaycast = PerformRaycast(ray, hitUI, isClick);
        LastRaycastFrame = Time.frameCount;

        return ref _lastRaycast;
    }

    public Result PerformRaycast(Ray ray, bool didHitUi, bool didClick)
    {
        // Bubbles under UI are ignored, so moving onto UI ends any bubble hover.
        var bubble = didHitUi ? null : CheckForBubbles(ray);

        // Exit fires on the previous bubble whenever the hovered bubble changes, including to
        // none.
        if (bubble != HoveredBubble && HoveredBubble)
        {
            HoveredBubble.OnHoverExit();
        }

        // Enter is skipped while the level editor's Select tool is active, but the bubble is still
        // stored as hovered. With no editor instance the comparison sees null, so Enter fires.
        if (bubble != HoveredBubble && bubble)
        {
            HoveredBubble = bubble;
            if (LevelEditor.Instance?.CurrentToolType != LevelEditorTools.Select) { bubble.OnHoverEnter(); }
        }
        else
        {
            HoveredBubble = bubble;
        }

        // Three independent rays with unlimited range. Each gives the nearest hit in its own layer
        // mask, so a block can be reported even when the floor is nearer.
        var floorIsHit = Physics.Raycast(ray, out var floorHit, float.PositiveInfinity, FloorLayers);
        var blockIsHit = Physics.Raycast(ray, out var blockHit, float.PositiveInfinity, BlockLayers);
        var objectIsHit = Physics.Raycast(ray, out var objectHit, float.PositiveInfinity, SelectableLayers);

        var optionalBlock = blockIsHit ? blockHit : (RaycastHit?)null;
        var optionalObject = objectIsHit ? objectHit : (RaycastHit?)null;
        var optionalFloor = floorIsHit ? floorHit : (RaycastHit?)null;

        Debug.DrawRay(ray.origin, ray.direction, Color.white);
        if (floorIsHit) Debug.DrawLine(ray.origin, floorHit.point, Color.red);
        if (blockIsHit) Debug.DrawLine(ray.origin, blockHit.point, Color.green);
        if (objectIsHit) Debug.DrawLine(ray.origin, objectHit.point, Color.blue);

        return new Result(didHitUi, didClick, optionalBlock, optionalObject, optionalFloor);
    }

    private Bubble CheckForBubbles(Ray ray)
    {
        if (!Physics.Raycast(ray, out var hit, float.PositiveInfinity, QuestBubbleLayers)) return null;
        return hit.transform.GetComponentInParent<Bubble>();
    }

    /// <summary>
    /// Gets the column and direction from a raycast hit
    /// </summary>
    private static (Vec3Int? column, Vec3Int? direction) GetBlock(RaycastHit hit)
    {
        // Gives a pair of nulls when the collider is not under a BlockCellBehaviour, or when that
        // behaviour cannot map the transform to a block.
        var layout = hit.transform.GetComponentInParent<BlockCellBehaviour>();
        if (layout == null) return (null, null);

        var find = layout.FindBlock(hit.transform);
        if (find is null) return (null, null);

        // The hit point in the block's local space is reduced to a unit direction, which Result
        // stores as the face direction.
        var blockLocalHitPosition = hit.transform.InverseTransformPoint(hit.point).ToAnimo();
        var blockLocalHitDirection = MathHelpers.ToUnitDirection(blockLocalHitPosition);

        return (find, blockLocalHitDirection);
    }

    /// <summary>
    /// Immutable snapshot of one raycast. Each hit group has a Did flag, and its nullable fields
    /// are all null when that flag is false.
    /// </summary>
    public readonly struct Result
    {
        public readonly bool DidHitUI;
        public readonly bool DidClick;
        public readonly Level HitLevel;

        public readonly bool DidHitObject;
        public readonly GridObjectBehaviour HitObjectBehaviour;
        public readonly Vector3? HitObjectPoint;
        public readonly float? HitObjectDistance;
        public readonly Vec3Int? HitObjectPosition;
        public readonly GridObject HitGridObject;

        public readonly bool DidHitBlock;
        public readonly Vec3Int? HitBlock;
        public readonly float? HitBlockDistance;
        public readonly Vector3? HitBlockPoint;
        public readonly Vec3Int? HitBlockFaceDirection;

        public readonly bool DidHitFloor;
        public readonly float? HitFloorDistance;
        public readonly Vec2Int? HitFloorCell;
        public readonly Vector3? HitFloorPoint;


        public Result(bool didHitUI, bool didClick, RaycastHit? blockHit, RaycastHit? objectHit, RaycastHit? floorHit)
        {
            DidHitUI = didHitUI;
            DidClick = didClick;

            // The floor sets HitLevel first. A floor hit outside any Level counts as no floor hit.
            var hitFloorLevel = floorHit?.transform.GetComponentInParent<Level>();
            HitLevel = hitFloorLevel;
            if (hitFloorLevel != null)
            {
                DidHitFloor = true;
                // Only the XZ part of the grid position is kept for the floor cell.
                HitFloorCell = hitFloorLevel.View.WorldToGridPosition(floorHit.Value.point).XZ;
                HitFloorPoint = floorHit.Value.point;
                HitFloorDistance = floorHit.Value.distance;
            }
            else
            {
                DidHitFloor = false;
                HitFloorCell = null;
                HitFloorPoint = null;
                HitFloorDistance = null;
            }


            var hitBlockLevel = blockHit?.transform.GetComponentInParent<BlockCellBehaviour>();
            var hitBlockLevelRoot = hitBlockLevel ? hitBlockLevel.View.Level : null;
            // A block fills HitLevel only when the floor did not.
            HitLevel = HitLevel ? HitLevel : hitBlockLevelRoot;

            // Blocks from another level are dropped. Example: a floor hit in level A and a block
            // hit in level B give HitLevel A and DidHitBlock false.
            if (hitBlockLevelRoot != null && hitBlockLevelRoot == HitLevel)
            {
                DidHitBlock = true;

                // DidHitBlock can be true while HitBlock and its face direction are null, if
                // GetBlock cannot resolve the hit.
                var (hitBlock, blockDirection) = GetBlock(blockHit.Value);
                HitBlock = hitBlock;
                HitBlockFaceDirection = blockDirection;
                HitBlockPoint = blockHit?.point;
                HitBlockDistance = blockHit?.distance;
            }
            else
            {
                DidHitBlock = false;
                HitBlock = null;
                HitBlockFaceDirection = null;
                HitBlockPoint = null;
                HitBlockDistance = null;
            }


            var hitObjectBehaviour = objectHit?.transform.GetComponentInParent<GridObjectBehaviour>();
            var hitObjectLevel = hitObjectBehaviour ? hitObjectBehaviour.Level : null;
            // Objects go through the same rule: they fill HitLevel only if floor and block did
            // not, and count only when they are in that level.
            HitLevel = HitLevel ? HitLevel : hitObjectLevel;

            if (hitObjectLevel != null && hitObjectLevel == HitLevel)
            {
                DidHitObject = true;
                HitObjectBehaviour = hitObjectBehaviour;
                HitGridObject = hitObjectBehaviour.GridObject;
                HitObjectPoint = objectHit.Value.point;
                HitObjectDistance = objectHit.Value.distance;
                // An object that is not on the grid still counts as hit but has no position.
                HitObjectPosition = hitObjectBehaviour.GridObject.IsOnGrid ? hitObjectBehaviour.GridObject.Position : null;
            }
            else
            {
                DidHitObject = false;
                HitObjectBehaviour = null;
                HitGridObject = null;
                HitObjectPoint = null;
                HitObjectDistance = null;
                HitObjectPosition = null;
            }
        }
    }
}
