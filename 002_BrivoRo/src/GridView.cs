/*
 * Draws the level's voxel floor as one column of stacked block transforms per cell, and converts
 * positions between grid, local and world space. Each frame Update centres the view on the grid,
 * scales the floor object, copies the lerp timing and curves from the prefab library, and calls
 * RefreshBlocks. RefreshBlocks rebuilds the per-cell BlockCellBehaviour array only when the grid
 * size changes, and otherwise just refreshes each cell. Each cell animates a floor height and an
 * object height toward the grid's floor height and scales its blocks to match. The Floor and
 * Object coordinate types read those animated heights, so positions follow the animation.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;
using UnityEngine;
using Vec2Int = BrivoRo.Animo.Numerics.Vec2Int;
using Vec3Int = BrivoRo.Animo.Numerics.Vec3Int;

public class GridView : MonoBehaviour
{
    public Level Level;

    [SerializeField]
    private Transform BlockPrefab;

    [SerializeField]
    private Transform FloorObject;

    /// <summary>
    /// Height scale of the single block under each column; the same value is used as its downward
    /// offset.
    /// </summary>
    [SerializeField]
    private int BottomBlockScale = 25;

    [EditModeOnly, SerializeField]
    private bool WillShowBlocksInHierarchy;

    /// <summary>
    /// Local size of one grid cell; each grid level is half a unit tall.
    /// </summary>
    public static Vector3 BlockSize = new Vector3(1f, 0.5f, 1f);

    /// <summary>
    /// Number of stacked blocks built for each column.
    /// </summary>
    private static readonly int MaxHeight = 5;

    /// <summary>
    /// Stack height the current cells were built with; RefreshBlocks compares it with MaxHeight to
    /// decide whether to rebuild.
    /// </summary>
    private int _maxHeight;
    /// <summary>
    /// Cells indexed [x, z]. The array starts empty rather than null, so the first RefreshBlocks
    /// sees a size of zero and builds every cell.
    /// </summary>
    private BlockCellBehaviour[,] _blockGrid2d = new BlockCellBehaviour[0, 0];
    private Material _material;
    private float FloorRaiseTime;
    private AnimationCurve FloorRaiseCurve;
    private AnimationCurve FloorLowerCurve;
    private AnimationCurve ObjectRaiseCurve;
    private AnimationCurve ObjectLowerCurve;

    private VoxelGrid Grid => Level.Grid;

    public void Update()
    {
        var grid = Level.Grid;

        // Shifts by half the grid size so the grid is centred on its parent; a 10 by 6 grid gets
        // (-5, 0, -3).
        transform.localPosition = new Vector3(grid.Size.X / -2f, 0f, grid.Size.Z / -2f);

        FloorObject.localScale = new Vector3(grid.Size.X, 1, grid.Size.Z);
        FloorObject.position = transform.position;

        var prefabLibrary = PrefabLibrary.Instance;
        // Copied every frame, so changes to the library's values are picked up on the next frame.
        FloorRaiseTime = prefabLibrary.FloorLerpDuration;
        FloorRaiseCurve = prefabLibrary.RaiseFloorLerpCurve;
        FloorLowerCurve = prefabLibrary.LowerFloorLerpCurve;
        ObjectRaiseCurve = prefabLibrary.RaiseObjectLerpCurve;
        ObjectLowerCurve = prefabLibrary.LowerObjectLerpCurve;

        RefreshBlocks(grid);
    }

    private void RefreshBlocks(VoxelGrid grid)
    {
        // Sizes are compared as (width, stack height, depth), so only a change in grid X or Z, or
        // in MaxHeight, causes a rebuild.
        Vec3Int? oldPositionedCount = _blockGrid2d == null ? null : new Vec3Int(_blockGrid2d.GetLength(0), _maxHeight, _blockGrid2d.GetLength(1));
        var newPositionedCount = grid.Size.WithY(MaxHeight);
        if (oldPositionedCount == newPositionedCount)
        {
            foreach (var blockCell in _blockGrid2d)
            {
                blockCell.Refresh();
            }
            return;
        }

        _maxHeight = MaxHeight;

        // Existing cells are reused. The old array is flattened into a pooled list, missing cells
        // are appended, and surplus ones are destroyed.
        using (var blocksCache = PooledList<BlockCellBehaviour>.Acquire())
        {
            if (_blockGrid2d != null)
            {
                foreach (var blockCell in _blockGrid2d)
                {
                    blocksCache.List.Add(blockCell);
                }
            }

            _blockGrid2d = new BlockCellBehaviour[grid.Size.X, grid.Size.Z];

            var numForTheseCells = grid.Size.X * grid.Size.Z;
            // Creates only the cells the new grid needs beyond the reused ones; growing from 4
            // cells to 6 adds 2.
            for (var index = blocksCache.List.Count; index < numForTheseCells; index++)
            {
                var newObject = new GameObject();
                newObject.transform.SetParent(transform, false);

                var cell = newObject.AddComponent<BlockCellBehaviour>();
                blocksCache.List.Add(cell);
            }

            // Destroys cells past the new count; shrinking from 6 cells to 4 destroys the last 2.
            for (var index = numForTheseCells; index < blocksCache.List.Count; index++)
            {
                Destroy(blocksCache.List[index].gameObject);
            }

            if (numForTheseCells > blocksCache.List.Count)
            {
                blocksCache.List.RemoveRange(numForTheseCells, blocksCache.List.Count - numForTheseCells);
            }

            for (var x = 0; x < grid.Size.X; x++)
            {
                for (var z = 0; z < grid.Size.Z; z++)
                {
                    // Cells are assigned in x-major order, so with Z = 3 the cell at (1, 2) takes
                    // list entry 1 * 3 + 2 = 5. A reused cell can therefore move to a different
                    // coordinate, and Initialize repositions it.
                    var cell = blocksCache.List[x * grid.Size.Z + z];
                    _blockGrid2d[x, z] = cell;
                    cell.Initialize(this, x, z);

                    if (!WillShowBlocksInHierarchy)
                    {
                        cell.gameObject.hideFlags = HideFlags.HideInHierarchy;
                    }
                }
            }

            // Refreshed only after every cell has been initialised.
            foreach (var blockCell in _blockGrid2d)
            {
                blockCell.Refresh();
            }
        }
    }

    /// <summary>
    /// Takes the raw local position of the far corner (width, stack height, depth), halves it and
    /// sets Y to zero. For 10 by 6 cells that is local (5, 0, 3), which is then converted to world
    /// space.
    /// </summary>
    public Vector3 GetCentre()
    {
        var size = _blockGrid2d == null ? new Vec3Int(0, 0, 0) : new Vec3Int(_blockGrid2d.GetLength(0), _maxHeight, _blockGrid2d.GetLength(1));
        var position = GridToLocalPosition(size, GroundCoordinateTypes.Raw);
        position /= 2f;
        position.y = 0;
        return LocalToWorldPosition(position);
    }

    /// <summary>
    /// Only rotates the flat XZ direction; the view's position and scale are not applied.
    /// </summary>
    public Vector3 GridToWorldDirection(Vec2Int lookDirection)
    {
        return transform.rotation * new Vector3(lookDirection.X, 0, lookDirection.Z);
    }

    public Vec3Int WorldToGridPosition(Vector3 worldPosition)
    {
        var localPosition = transform.InverseTransformPoint(worldPosition);
        return LocalToGridPosition(localPosition);
    }

    public Vector3 GridToWorldPosition(Vec3Int gridPosition, GroundCoordinateTypes coordinateType = GroundCoordinateTypes.Raw)
    {
        var localPosition = GridToLocalPosition(gridPosition, coordinateType);
        return transform.TransformPoint(localPosition);
    }

    public Vector3 CellToWorldPosition(Vec2Int cellPosition)
    {
        var localPosition = GridToLocalPosition(cellPosition, GroundCoordinateTypes.Raw);
        return transform.TransformPoint(localPosition);
    }

    /// <summary>
    /// Starts from the grid's surface position for the cell, so the point sits on top of the
    /// column; the Floor and Object types then shift it by the cell's animation lag.
    /// </summary>
    public Vector3 CellToWorldGroundPosition(Vec2Int cellPosition, GroundCoordinateTypes coordinateType = GroundCoordinateTypes.Raw)
    {
        var elevatedPosition = Grid.GetSurfacePosition(cellPosition);
        var elevatedLocalPosition = GridToLocalPosition(elevatedPosition, coordinateType);
        return transform.TransformPoint(elevatedLocalPosition);
    }

    public Vector3 WorldToLocalPosition(Vector3 worldPosition)
    {
        return transform.InverseTransformPoint(worldPosition);
    }

    public Vector3 LocalToWorldPosition(Vector3 localPosition)
    {
        return transform.TransformPoint(localPosition);
    }

    /// <summary>
    /// Rounds to the nearest whole cell after dividing the local position by BlockSize.
    /// </summary>
    public Vec3Int LocalToGridPosition(Vector3 localPosition)
    {
        // For example, local (2.4, 1.3, 0.6) becomes (2.4, 2.6, 0.6) and rounds to (2, 3, 1).
        var gridPosition = new Vector3(localPosition.x / BlockSize.x, localPosition.y / BlockSize.y, localPosition.z / BlockSize.z);
        return gridPosition.RoundToInt().ToAnimo();
    }

    public Vector3 CellToLocalPosition(Vec2Int gridPosition)
    {
        // Uses grid height 0 with the Raw type, so the cell's animation does not affect it.
        return GridToLocalPosition(gridPosition.X0Z, GroundCoordinateTypes.Raw);
    }

    private Vector3 GridToLocalPosition(Vec3Int gridPosition, GroundCoordinateTypes coordinateType)
    {
        var result = gridPosition.ToUnity();
        // Positions outside the cell array or the grid keep their raw height, with no adjustment.
        var isValidCell = gridPosition.X < _blockGrid2d.GetLength(0) && gridPosition.Z < _blockGrid2d.GetLength(1) && gridPosition.X >= 0 && gridPosition.Z >= 0;
        if (Grid.IsInRange(gridPosition) && isValidCell)
        {
            var cell = _blockGrid2d[gridPosition.X, gridPosition.Z];
            // Floor and Object add how far the cell's animated height still lags its target, in
            // grid levels. A floor at 1.5 moving to 3 gives -1.5, so the point reads 1.5 levels
            // lower until the animation ends.
            var adjustment = coordinateType switch
            {
                GroundCoordinateTypes.Raw => 0f,
                GroundCoordinateTypes.Floor => cell.FloorHeight - cell.TargetHeight,
                GroundCoordinateTypes.Object => cell.ObjectFloorHeight - cell.TargetHeight,
                _ => throw new ArgumentOutOfRangeException(nameof(coordinateType), coordinateType, null)
            };
            result.y += adjustment;
        }

        // Scaled after the adjustment, so the adjustment is counted in grid levels of half a unit
        // each.
        result.Scale(BlockSize);
        return result;
    }

    public Vec3Int WorldToGridDirection(Vector3 worldDirection)
    {
        return transform.InverseTransformDirection(worldDirection).ToAnimo().ToUnitDirection();
    }

    public void UpdateBlockMaterial(Material sharedBlockMaterial)
    {
        // Repeated calls with the same material do nothing, so cells are only touched when the
        // material actually changes.
        if (_material == sharedBlockMaterial)
        {
            return;
        }

        _material = sharedBlockMaterial;
        foreach (var blockCell in _blockGrid2d)
        {
            blockCell.UpdateMaterial();
        }
    }

    /// <summary>
    /// One column of the grid: a tall bottom block below the origin plus stacked blocks, whose
    /// vertical scales show the cell's animated floor height.
    /// </summary>
    internal class BlockCellBehaviour : MonoBehaviour
    {
        [SerializeField, ReadOnly]
        public GridView View;

        [SerializeField, ReadOnly]
        private List<Transform> Blocks = new List<Transform>();

        [SerializeField, ReadOnly]
        private Transform BottomBlock;

        /// <summary>
        /// Stays -1 until the first Initialize, so the first call always renames the object.
        /// </summary>
        [SerializeField, ReadOnly]
        private int X = -1;

        [SerializeField, ReadOnly]
        private int Z = -1;

        /// <summary>
        /// Grid floor height the column is animating toward; -1 means the grid reports no floor
        /// height for the cell.
        /// </summary>
        public int TargetHeight;

        private Vec2Int Cell => new Vec2Int(X, Z);

        private float _lerpStartTime;

        /// <summary>
        /// Heights at which the current animation began; FloorHeight is the animated value, in grid
        /// levels.
        /// </summary>
        private float _startFloor = -1f;
        public float FloorHeight = -1f;

        /// <summary>
        /// Animates on its own curves, so objects on the cell can lag behind or run ahead of the
        /// visible floor.
        /// </summary>
        public float ObjectFloorHeight;
        private float _startObjFloor;

        public void Initialize(GridView gridView, int x, int z)
        {
            View = gridView;
            // Renamed only when the coordinate changes, because a reused cell may keep its old
            // coordinate.
            if (x != X || z != Z)
            {
                name = $"({x}, {z})";
            }

            X = x;
            Z = z;
            transform.localPosition = View.CellToLocalPosition(Cell);

            // The bottom block is created once per cell and kept when the cell is reused.
            if (BottomBlock == null)
            {
                BottomBlock = Instantiate(View.BlockPrefab, transform);
                SetBlockMaterial(BottomBlock);
                BottomBlock.localScale = new Vector3(1f, View.BottomBlockScale, 1f);
                BottomBlock.localRotation = Quaternion.identity;
            }

            // Offset down by BottomBlockScale, the same value used for its height scale.
            BottomBlock.localPosition = Vector3.down * View.BottomBlockScale;

            // Adds blocks up to the stack height, each half a unit above the last; index 3 sits at
            // local y 1.5.
            for (var index = Blocks.Count; index < View._maxHeight; index++)
            {
                var newBlock = Instantiate(View.BlockPrefab, transform, false);
                SetBlockMaterial(newBlock);
                if (!View.WillShowBlocksInHierarchy)
                {
                    newBlock.gameObject.hideFlags = HideFlags.HideInHierarchy;
                }
                newBlock.localPosition = Vector3.up * (index * BlockSize.y);
                Blocks.Add(newBlock);
            }

            for (var index = View._maxHeight; index < Blocks.Count; index++)
            {
                Destroy(Blocks[index].gameObject);
            }

            if (View._maxHeight > Blocks.Count)
            {
                Blocks.RemoveRange(View._maxHeight, Blocks.Count - View._maxHeight);
            }
        }

        /// <summary>
        /// Called every frame. When the grid's floor height changes, it restarts the animation from
        /// the current animated heights toward the new target. It then evaluates the curves at the
        /// elapsed fraction of FloorRaiseTime and scales each block.
        /// </summary>
        public void Refresh()
        {
            // A cell with no floor height targets -1, which hides every block, including the
            // bottom one, once the animation finishes.
            var heightLevel = View.Grid.GetFloorHeight(Cell) ?? -1;
            if (heightLevel != TargetHeight)
            {
                _lerpStartTime = Time.time;
                TargetHeight = heightLevel;
                _startFloor = FloorHeight;
                _startObjFloor = ObjectFloorHeight;
            }

            // Direction is judged against the start height, so each animation uses one curve pair
            // from start to end.
            var isDecreasing = TargetHeight < _startFloor;
            var endTime = _lerpStartTime + View.FloorRaiseTime;
            // Stops updating once the time is over and both heights equal the target exactly.
            // EvaluateCurve rounds curve values at 0 and 1, so the heights can land exactly on the
            // target.
            if (endTime < Time.time && TargetHeight == FloorHeight && TargetHeight == ObjectFloorHeight)
                return;

            // Elapsed fraction of the duration, clamped to 0..1; with a 0.5 s duration, 0.2 s in
            // gives 0.4.
            var percent = MathHelpers.Clamp(Mathf.InverseLerp(_lerpStartTime, endTime, Time.time), 0f, 1f);

            static float EvaluateCurve(AnimationCurve curve, float f)
            {
                var result = curve.Evaluate(f);
                if (f is 0 or 1)
                {
                    result = Mathf.Round(result);
                }

                return result;
            }

            var floorCurveValue = isDecreasing ? 1 - EvaluateCurve(View.FloorLowerCurve, percent) : EvaluateCurve(View.FloorRaiseCurve, percent);
            var objectCurveValue = isDecreasing ? 1 - EvaluateCurve(View.ObjectLowerCurve, percent) : EvaluateCurve(View.ObjectRaiseCurve, percent);

            // LerpUnclamped lets curve values outside 0..1 overshoot. Moving from 1 to 3 with a
            // curve value of 0.5 puts the floor at 2.
            FloorHeight = Mathf.LerpUnclamped(_startFloor, TargetHeight, floorCurveValue);
            ObjectFloorHeight = Mathf.LerpUnclamped(_startObjFloor, TargetHeight, objectCurveValue);

            // Index -1 is the bottom block, and each stacked block i fills the span from level i
            // to i + 1. A floor at 2.5 shows blocks 0 and 1 full and block 2 at half scale, and
            // hides the higher blocks; the bottom block is full whenever the floor is at 0 or
            // above.
            for (var i = -1; i < Blocks.Count; i++)
            {
                var minHeight = i;
                var maxHeight = i + 1;
                var heightPercentage = Mathf.InverseLerp(minHeight, maxHeight, FloorHeight);

                if (i != Blocks.Count - 1)
                {
                    heightPercentage = MathHelpers.Clamp01(heightPercentage);
                }

                var block = i == -1 ? (Component)BottomBlock : Blocks[i];
                var yscale = i == -1 ? View.BottomBlockScale : BlockSize.y;
                // Blocks with zero fill are deactivated instead of being left at zero scale.
                block.gameObject.SetActive(!Mathf.Approximately(heightPercentage, 0));
                var blockTransform = block.transform;
                var scale = blockTransform.localScale;
                scale.y = heightPercentage * yscale;
                blockTransform.localScale = scale;
            }
        }

        /// <summary>
        /// Maps a block transform back to its grid position, using Y = -1 for the bottom block.
        /// Returns null when the block does not belong to this cell.
        /// </summary>
        public Vec3Int? FindBlock(Transform blockTransform)
        {
            if (BottomBlock == blockTransform)
            {
                return new Vec3Int(X, -1, Z);
            }

            var index = Blocks.IndexOf(blockTransform);
            if (index >= 0)
            {
                return new Vec3Int(X, index, Z);
            }

            return null;
        }

        public void UpdateMaterial()
        {
            foreach (var block in Blocks)
            {
                SetBlockMaterial(block);
            }

            SetBlockMaterial(BottomBlock);
        }

        private void SetBlockMaterial(Transform block)
        {
            // With no material assigned yet, blocks keep the prefab's material.
            if (View._material == null)
            {
                return;
            }

            block.GetComponent<MeshRenderer>().sharedMaterial = View._material;
        }
    }
}
