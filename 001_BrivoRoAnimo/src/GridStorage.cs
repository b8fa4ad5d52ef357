/*
 * Holds the state of a voxel grid: per-cell water heights, optional floor heights and the objects
 * placed on it. Objects can be looked up by instance Guid, by character id or by cell. Only the
 * size, max floor height, Guid map and height arrays are serialized, and OnGridDeserialized
 * rebuilds the cell lists, character map and on-grid set. Callers report placement, removal and
 * movement through OnObjectAddedOnGrid, OnObjectRemovedOffGrid and OnObjectMoved, which keep these
 * structures in step and throw on duplicate or missing entries.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class GridStorage
    {
        [JsonProperty] public Vec2Int Size { get; private set; } = new Vec2Int(0, 0);
        [JsonProperty] public int MaxFloorHeight { get; set; } = 5;

        /// <summary>
        /// Holds every registered object, sub-objects included, not only those placed on a cell.
        /// </summary>
        [JsonProperty] private Dictionary<Guid, GridObject> ObjectsById { get; set; } = new Dictionary<Guid, GridObject>();

        public Dictionary<Guid, GridObject>.ValueCollection AllObjects => ObjectsById.Values;

        [JsonProperty] private int[,] WaterHeights { get; set; } = new int[0, 0];
        [JsonProperty] private int?[,] FloorHeights { get; set; } = new int?[0, 0];
        private List<GridObject>[,] ObjectsByCell { get; set; } = new List<GridObject>[0, 0];
        private Dictionary<int, CharacterObject> CharactersById { get; } = new Dictionary<int, CharacterObject>();
        public Dictionary<int, CharacterObject>.ValueCollection Characters => CharactersById.Values;

        /// <summary>
        /// Contains only objects added through OnObjectAddedOnGrid or restored on load with
        /// IsOnGrid set. Sub-objects registered by OnObjectAdded stay out of this set and out of
        /// the cell lists.
        /// </summary>
        public HashSet<GridObject> ObjectsOnGrid { get; } = new HashSet<GridObject>();

        public void SetSize(Vec2Int newSize, int waterLine = 0, int? floorHeight = null)
        {
            Vec2Int oldSize = Size;
            if (oldSize == newSize)
                return;
            Size = newSize;

            // The cells that SubtractGridSets yields for the old size against the new must be
            // empty, because the resized arrays keep only indices inside the new size.
            IEnumerable<Vec2Int> removedCells = GridUtils.SubtractGridSets(oldSize, newSize);

            foreach (Vec2Int cell in removedCells)
            {
                var objects = ObjectsByCell[cell.X, cell.Z];
                if (objects.Count != 0)
                    throw new Exception("Cannot resize storage while there are objects on cells use Resize instead");
            }

            WaterHeights = CreateGridArray(WaterHeights, newSize);
            FloorHeights = CreateGridArray(FloorHeights, newSize);
            ObjectsByCell = CreateGridArray(ObjectsByCell, newSize);

            // Only the cells yielded for the new size against the old receive waterLine and
            // floorHeight. Cells carried over from the old size keep their values.
            IEnumerable<Vec2Int> newCells = GridUtils.SubtractGridSets(newSize, oldSize);
            foreach (Vec2Int newCell in newCells)
            {
                WaterHeights[newCell.X, newCell.Z] = waterLine;
                FloorHeights[newCell.X, newCell.Z] = floorHeight;
            }
        }

        /// <summary>
        /// Copies each cell that lies inside both the old and new bounds and fills every other cell
        /// with new T(): 0 for int, null for int?, and a separate empty list for
        /// List&lt;GridObject&gt;. A null old grid counts as size zero, so every cell is then
        /// fresh.
        /// </summary>
        private static T[,] CreateGridArray<T>(T[,] oldGrid, Vec2Int newSize) where T : new()
        {
            T[,] newGrid = new T[newSize.X, newSize.Z];
            var oldSize = oldGrid == null ? Vec2Int.Zero : new Vec2Int(oldGrid.GetLength(0), oldGrid.GetLength(1));
            for (int x = 0; x < newSize.X; x++)
            {
                for (int z = 0; z < newSize.Z; z++)
                {
                    if (oldGrid == null || x >= oldSize.X || z >= oldSize.Z)
                        newGrid[x, z] = new T();
                    else
                        newGrid[x, z] = oldGrid[x, z];
                }
            }

            return newGrid;
        }

        public void OnObjectAddedOnGrid(GridObject gridObject, GridTransform newTransform)
        {
            // The id maps and sub-objects are registered first. The on-grid duplicate check comes
            // only after the cell list has been appended.
            OnObjectAdded(gridObject);

            Vec2Int gridCell = newTransform.Cell;
            ObjectsByCell[gridCell.X, gridCell.Z].Add(gridObject);
            if (!ObjectsOnGrid.Add(gridObject))
                throw new Exception("Object added twice to grid");
        }

        public void OnObjectRemovedOffGrid(GridObject gridObject, GridTransform oldTransform)
        {
            Vec2Int gridCell = oldTransform.Cell;
            // Both the cell cache and the on-grid cache must hold the object or the method throws.
            // The id maps are cleared only after both removals succeed.
            if (!ObjectsByCell[gridCell.X, gridCell.Z].Remove(gridObject))
                throw new Exception("Object not present in cell cache");
            if (!ObjectsOnGrid.Remove(gridObject))
                throw new Exception("Object not present in grid cache");
            OnObjectRemoved(gridObject);
        }

        private void OnObjectAdded(GridObject gridObject)
        {
            Guid id = gridObject.InstanceId;
            // Instance ids and character ids must be unique. A repeat of either throws before
            // ObjectsById is touched.
            if (this.ObjectsById.ContainsKey(id))
                throw new Exception("Duplicate Instance IDs");
            if (gridObject is CharacterObject characterObject)
            {
                if (this.CharactersById.ContainsKey(characterObject.CharacterId))
                    throw new Exception("Duplicate Character Id");
                this.CharactersById.Add(characterObject.CharacterId, characterObject);
            }

            this.ObjectsById.Add(id, gridObject);

            using var pooled = PooledList<SubObjectField>.Acquire(out var subObjects);
            gridObject.GetSubObjects(subObjects);
            for (var index = 0; index < subObjects.Count; index++)
            {
                SubObjectField compositeComponent = subObjects[index];
                // Null and empty fields are skipped. OnSubObjectAdded calls back into
                // OnObjectAdded, so nested sub-objects are registered recursively in the id and
                // character maps.
                if (compositeComponent?.Value == null) continue;
                OnSubObjectAdded(gridObject, compositeComponent.Value);
            }
        }

        private void OnObjectRemoved(GridObject gridObject)
        {
            bool success = this.ObjectsById.Remove(gridObject.InstanceId);
            // The &= keeps both removals running and leads to a throw if either map lacked the
            // object.
            if (gridObject is CharacterObject characterObject)
                success &= this.CharactersById.Remove(characterObject.CharacterId);
            if (!success)
                throw new System.Exception("Character should have been in cache;");
            using var pooled = PooledList<SubObjectField>.Acquire(out var subObjects);
            gridObject.GetSubObjects(subObjects);
            for (var index = 0; index < subObjects.Count; index++)
            {
                SubObjectField compositeComponent = subObjects[index];
                if (compositeComponent?.Value == null) continue;
                OnSubObjectRemoved(gridObject, compositeComponent.Value);
            }
        }

        internal void OnObjectMoved(GridObject gridObject, GridTransform oldTransform, GridTransform newTransform)
        {
            Vec2Int gridCell = oldTransform.Cell;
            // Unlike OnObjectRemovedOffGrid, this does not check that the object was in its old
            // cell.
            ObjectsByCell[gridCell.X, gridCell.Z].Remove(gridObject);
            gridCell = newTransform.Cell;
            ObjectsByCell[gridCell.X, gridCell.Z].Add(gridObject);
        }


        public GroundMaterials GetGroundMaterialAt(Vec2Int cellPosition)
        {
            int waterHeight = this.GetWaterHeightAt(cellPosition);
            int? floorHeight = this.GetFloorHeightAt(cellPosition);
            // A null floor makes waterDepth null, which matches neither pattern and falls through
            // to DeepWater. Examples: water 3 and floor 5 give -2 and None; water 5 and floor 5
            // give 0 and ShallowWater; water 7 and floor 5 give DeepWater.
            int? waterDepth = waterHeight - floorHeight;
            return waterDepth switch
            {
                < 0 => GroundMaterials.None,
                0 => GroundMaterials.ShallowWater,
                _ => GroundMaterials.DeepWater
            };
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool HasWaterAt(Vec3Int position)
        {
            var waterHeight = this.GetWaterHeightAt(position.XZ);
            var floorHeight = this.GetFloorHeightAt(position.XZ);
            // Water fills the levels strictly above the floor and strictly below the water height,
            // so floor 2 and water 5 give true for Y 3 and 4 only. With a null floor the lifted
            // comparison is false, so the result is false.
            return position.Y < waterHeight && position.Y > floorHeight;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ReadOnlyList<GridObject> GetObjectsAt(Vec2Int cell) => this.ObjectsByCell[cell.X, cell.Z];

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetSurfaceHeightAt(Vec2Int cell)
        {
            var floorHeight = this.FloorHeights[cell.X, cell.Z];
            // A missing floor counts as int.MinValue, so the water height wins. Otherwise the
            // higher of floor and water is returned.
            return Math.Max(floorHeight ?? int.MinValue, this.WaterHeights[cell.X, cell.Z]);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int? GetFloorHeightAt(Vec2Int cell) => this.FloorHeights[cell.X, cell.Z];
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetFloorHeightAt(Vec2Int cell, int? newFloorHeight) => this.FloorHeights[cell.X, cell.Z] = newFloorHeight;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetWaterHeightAt(Vec2Int cell) => this.WaterHeights[cell.X, cell.Z];

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(GridObject obj) => this.ObjectsById.TryGetValue(obj.InstanceId, out GridObject result)
                                                && obj == result;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CharacterObject GetCharacter(int? characterId)
        {
            if (characterId == null)
                return null;
            return !this.CharactersById.TryGetValue(characterId.Value, out CharacterObject result) ? null : result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public GridObject GetObjectById(Guid instanceId) => this.ObjectsById.TryGetValue(instanceId, out GridObject result)
            ? result
            : null;

        #region Setup

        public void SetPlatform(float platformRadius, int platformHeight)
        {
            // Cells whose squared distance from Size / 2 is below radius squared get
            // platformHeight, and the rest keep their floor height. Every cell must be empty
            // before anything is changed.
            Vec2Int middleCell = this.Size / 2;
            float radiusSquared = platformRadius * platformRadius;
            for (int x = 0; x < this.Size.X; x++)
            {
                for (int z = 0; z < this.Size.Z; z++)
                {
                    if (ObjectsByCell[x, z].Count > 0)
                        throw new System.Exception("Cannot create platform on occupied grid");
                }
            }

            for (int x = 0; x < this.Size.X; x++)
            {
                for (int z = 0; z < this.Size.Z; z++)
                {
                    var flatPosition = new Vec2Int(x, z);
                    if ((middleCell - flatPosition).SqrMagnitude >= radiusSquared)
                        continue;

                    this.FloorHeights[x, z] = platformHeight;
                }
            }
        }

        internal void OnGridDeserialized()
        {
            // ObjectsByCell is not serialized, so it is always rebuilt. The height arrays are
            // resized only when their dimensions differ from Size.
            this.ObjectsByCell = CreateGridArray(this.ObjectsByCell, this.Size);
            if (this.WaterHeights.VectorSize() != this.Size)
                this.WaterHeights = CreateGridArray(this.WaterHeights, this.Size);
            if (this.FloorHeights.VectorSize() != this.Size)
                this.FloorHeights = CreateGridArray(this.FloorHeights, this.Size);
            foreach ((Guid id, GridObject gridObject) in this.ObjectsById)
            {
                // Objects that are not on the grid stay only in ObjectsById. On-grid objects are
                // re-entered into the cell lists, character map and on-grid set, and
                // Dictionary.Add throws on a repeated character id.
                if (!gridObject.IsOnGrid)
                    continue;

                Vec2Int gridCell = gridObject.Transform.Cell;
                this.ObjectsByCell[gridCell.X, gridCell.Z].Add(gridObject);
                if (gridObject is CharacterObject characterObject)
                    this.CharactersById.Add(characterObject.CharacterId, characterObject);

                this.ObjectsOnGrid.Add(gridObject);
            }
        }


        /// <summary>
        /// The container and owner arguments are unused, and both methods go straight to full
        /// registration or removal of the sub-object.
        /// </summary>
        public void OnSubObjectRemoved(GridObject container, GridObject subObject) { this.OnObjectRemoved(subObject); }
        
        public void OnSubObjectAdded(GridObject owner, GridObject subObject) { this.OnObjectAdded(subObject); }

        #endregion

        #region SetSnapshot Functions

        
        
        /// <summary>
        /// Overwrites every cell's water height with one level and leaves floor heights untouched.
        /// </summary>
        public void SetWaterLine(int waterline)
        {
            for (int x = 0; x < this.Size.X; x++)
            {
                for (int z = 0; z < this.Size.Z; z++)
                {
                    this.WaterHeights[x, z] = waterline;
                }
            }
        }

        #endregion
    }
}
