/*
 * Wraps a GridStorage and offers cell queries and mutations over a 2D grid of cells, where each
 * cell has a floor height, water and objects. Every cell query checks IsInRange first and falls
 * back to a neutral value outside the grid: null, an empty list, false, 0 or DeepWater. Height
 * changes first check every object on the cell, then write to storage, then notify objects by
 * appending Intents to a caller-supplied list. Resize and deep copying rely on SimulationRunner's
 * stray intents and on the JSON round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Serialization;
using BrivoRo.Animo.Tools;
using static BrivoRo.Animo.Tools.GridUtils;

namespace BrivoRo.Animo
{
    /// <summary>
    /// Representation of an Animo grid.
    /// This class handles the distilled 3D logic of the grid.
    /// A height map, such as the ground and the water are mapped directly into the voxel grid here.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [JsonConverter(typeof(VoxelGridConverter))]
    public class VoxelGrid
    {
        /// <summary>
        /// Storage is the only member that JSON serialization opts in. All grid state read below
        /// comes from it.
        /// </summary>
        [JsonProperty]
        internal GridStorage Storage { get; set; }

        [JsonIgnore] public AnimoConfig Config => AnimoConfig.Instance;
        /// <summary>
        /// Created in the constructor for this grid. Its StrayIntents list and FlushStrayIntents
        /// are used by Resize.
        /// </summary>
        [JsonIgnore] public SimulationRunner SimulationRunner { get; }
        [JsonIgnore] public Random Random => RandomUtils.Instance;
        
        public Vec2Int Size => Storage.Size;
        
        public Dictionary<Guid, GridObject>.ValueCollection Objects => Storage.AllObjects;
        public HashSet<GridObject> ObjectsOnGrid => Storage.ObjectsOnGrid;
        public Dictionary<int, CharacterObject>.ValueCollection Characters => Storage.Characters;
        
        [JsonIgnore] public Vec2Int CentreCell => Size / 2;

        /// <summary>
        /// Used by deserialization and by the factory methods. It leaves Storage unsized until
        /// SetSize is called.
        /// </summary>
        [JsonConstructor]
        internal VoxelGrid()
        {
            SimulationRunner = new SimulationRunner(this);
            Storage = new GridStorage();
        }
        
        /// <summary>
        /// Note that SetSize takes waterLine before floorLine, the reverse of this method's
        /// parameter order.
        /// </summary>
        public static VoxelGrid CreateFlat(Vec2Int size, int? floorLine = 1, int waterLine = 0)
        {
            VoxelGrid grid = new();
            grid.Storage.SetSize(size, waterLine, floorLine);
            return grid;
        }
        
        /// <summary>
        /// The grid is sized with a water line of 0, and the platform is applied afterwards.
        /// </summary>
        public static VoxelGrid CreateCircle(Vec2Int size, int platformRadius, int platformHeight)
        {
            VoxelGrid grid = new();
            grid.Storage.SetSize(size, 0);
            grid.Storage.SetPlatform(platformRadius, platformHeight);
            return grid;
        }

        public GridObject FindObject(Predicate<GridObject> filter = null) => FindObject<GridObject>(filter);
        /// <summary>
        /// Returns the first match in the enumeration order of the object dictionary, which has
        /// nothing to do with position. Returns null if nothing matches.
        /// </summary>
        public T FindObject<T>(Predicate<T> filter = null) where T : GridObject
        {
            foreach (var obj in Objects)
            {
                if (obj is not T t) continue;
                if (filter != null && !filter(t)) continue;
                return t;
            }

            return null;
        }

        public ReadOnlyList<GridObject> GetObjectsAt(Vec2Int cellPosition) =>
            IsInRange(cellPosition) ? Storage.GetObjectsAt(cellPosition) : ReadOnlyList<GridObject>.Empty;

        /// <summary>
        /// The lease is returned even for an out-of-range cell, in which case it is empty. The
        /// caller owns it, and this class disposes such lists with using.
        /// </summary>
        public PooledList<T> LeaseObjectsOfTypeAt<T>(Vec2Int cellPosition, Predicate<T> filter = null) where T : GridObject
        {
            PooledList<T> objects = PooledList<T>.Acquire(out List<T> result);
            if (!IsInRange(cellPosition))
                return objects;
            foreach (GridObject obj in Storage.GetObjectsAt(cellPosition))
            {
                if (obj is not T t) continue;
                if (filter != null && !filter(t)) continue;
                result?.Add(t);
            }

            return objects;
        }
        public GridObject GetObjectAt(Vec2Int cellPosition, Predicate<GridObject> filter = null, int? yPosition = null)
            => GetObjectAt<GridObject>(cellPosition, filter, yPosition);
        /// <summary>
        /// The filters are checked in order: type, then exact Y if yPosition is given, then the
        /// predicate. The first object passing all of them is returned.
        /// </summary>
        public T GetObjectAt<T>(Vec2Int cellPosition, Predicate<T> filter = null, int? yPosition = null) where T : GridObject
        {
            if (!IsInRange(cellPosition)) return null;
            foreach (GridObject obj in Storage.GetObjectsAt(cellPosition))
            {
                if (obj is not T t) continue;
                if (yPosition.HasValue && obj.Position.Y != yPosition.Value) continue;
                if (filter != null && !filter(t)) continue;
                return t;
            }

            return null;
        }

        /// <summary>
        /// Matches TypeId exactly rather than by C# type, so subclasses sharing a base type do not
        /// match each other's ids.
        /// </summary>
        public GridObject GetObjectAt(Vec2Int cellPosition, TypeIds typeFilter, int? yPosition = null)
        {
            if (!IsInRange(cellPosition)) return null;
            foreach (GridObject obj in Storage.GetObjectsAt(cellPosition))
            {
                if (yPosition.HasValue && obj.Position.Y != yPosition.Value) continue;
                if (obj.TypeId == typeFilter) return obj;
            }

            return null;
        }
        public GridObject GetObjectById(Guid instanceId) => Storage.GetObjectById(instanceId);
        /// <summary>
        /// Returns null both for a null id and for an object that is not a T.
        /// </summary>
        public T GetObjectById<T>(Guid? instanceId) where T : GridObject
        {
            if (!instanceId.HasValue) return null;
            GridObject obj = GetObjectById(instanceId.Value);
            if (obj is T t) return t;
            return null;
        }
        public bool CanPlace(GridObject existingObject, Vec2Int cellPosition) => 
            CanPlace(existingObject.TypeId, cellPosition, existingObject);
        
        /// <summary>
        /// objToIgnore lets an object already on the cell test a new position without blocking
        /// itself.
        /// </summary>
        public bool CanPlace(TypeIds objectType, Vec2Int cellPosition, GridObject objToIgnore = null)
        {
            if (!IsInRange(cellPosition)) return false;
            foreach (GridObject obj in Storage.GetObjectsAt(cellPosition))
            {
                if (obj == objToIgnore) continue;
                if (!obj.Info.CanOverlap(objectType)) return false;
                // Perfom reciprocal check, since this could be checking from different perspectives (loose coupling)
                if (!ObjectRegistry.GetInfo(objectType).CanOverlap(obj.TypeId)) return false;
            }

            return true;
        }

        
        /// <summary>
        /// One search instance is shared by every grid.
        /// </summary>
        private static readonly VoxelGridSearch Search = new VoxelGridSearch();
        /// <summary>
        /// Walks offsets in the order IterateByDistance yields them, rotating each by biasDir
        /// (Forward when none is given). It returns the first qualifying object in the first
        /// in-range cell that has one, so that order decides what counts as closest.
        /// </summary>
        public T FindClosestAt<T>(
            Vec2Int cell, float maxDistance, Predicate<T> predicate = null,
            TypeIds? typeId = null, GridObject ignored = null, GridObject ignored2 = null, Vec2Int? biasDir = null) where T : GridObject
        {

            foreach (Vec2Int delta in IterateByDistance(maxDistance))
            {
                Directions dir = biasDir.HasValue ? (Directions) biasDir.Value : Directions.Forward;
                Vec2Int relativeVector = dir.GetAbsoluteVector(delta);
                Vec2Int targetCell = cell + relativeVector;
                if (!IsInRange(targetCell)) continue;
                foreach (GridObject obj in Storage.GetObjectsAt(targetCell))
                {
                    if (typeId.HasValue && obj.TypeId != typeId) continue;
                    if (obj is not T t) continue;
                    if (t == ignored) continue;
                    if (t == ignored2) continue;
                    if (predicate != null && !predicate(t)) continue;
                    return t;
                }
            }

            return null;
        }
        /// <summary>
        /// Scans every object on the grid and compares squared distances to cell. On an exact tie,
        /// when biasDir is given, the candidate nearer to cell + biasDir wins. For example, with
        /// cell (0,0) and biasDir (1,0), objects at (0,1) and (1,0) both have distance 1, but (1,0)
        /// is 0 from the secondary cell against 2, so it wins. Without biasDir, the earlier one
        /// found is kept.
        /// </summary>
        public T FindClosestAt<T>(
            Vec2Int cell, Predicate<T> predicate = null,
            TypeIds? typeId = null, GridObject ignored = null, GridObject ignored2 = null, Vec2Int? biasDir = null) where T : GridObject
        {

            int closestDistance = int.MaxValue;
            T result = null;
            Vec2Int? secondaryCell = biasDir == null ? null : cell + biasDir.Value;
            foreach (GridObject possibleResult in Objects)
            {
                if (typeId.HasValue && possibleResult.TypeId != typeId) continue;
                if (possibleResult is not T t) continue;
                if (t == ignored) continue;
                if (t == ignored2) continue;
                if (predicate != null && !predicate(t)) continue;
                Vec2Int pos = t.Cell;
                int distance = pos.DistanceSqrTo(cell);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    result = t;
                }
                else if (secondaryCell.HasValue && distance == closestDistance)
                {
                    // A tie with no result yet can only happen when the distance equals the
                    // starting value int.MaxValue.
                    if (result == null) throw new Exception("Checking against object at int.maxDist");
                    int altDistance = t.Cell.DistanceSqrTo(secondaryCell.Value);
                    int resDistance = result.Cell.DistanceSqrTo(secondaryCell.Value);
                    if (altDistance < resDistance)
                        result = t;
                }
            }

            return result;
        }

        /// <summary>
        /// The material is passed to the search as data and cast back in the callback. result holds
        /// the last position the callback accepted, or null if the cell is out of range or none was
        /// accepted.
        /// </summary>
        public Vec3Int? FindClosestGroundMaterial(Vec2Int cell, GroundMaterials material)
        {
            if (!IsInRange(cell)) return null;
            Vec3Int? result = null;
            Search.Search(this, cell, null, (data, pos) =>
            {
                if (GetGroundMaterialAt(pos.XZ) != (GroundMaterials) data) return false;
                result = pos; 
                return true;
            }, material);
            return result;
        }

        #region Height Mutation

        /// <summary>
        /// The new height is one below the surface height. A surface at 0 removes the floor
        /// entirely (null). For example, a surface at 3 gives 2.
        /// </summary>
        public bool TryRemoveBlockAt(Vec2Int cellPosition, List<Intent> outIntents)
        {
            if (!IsInRange(cellPosition)) return false;
            if (!HasFloorAt(cellPosition)) return false;
            int height = GetSurfaceHeight(cellPosition);
            int? newHeight = height != 0 ? height - 1 : null;
            return TrySetFloorHeightAt(cellPosition, newHeight,  outIntents);
        }

        /// <summary>
        /// A cell without floor gets height 0, and a floor at h gets h + 1. At MaxFloorHeight the
        /// clamp in TrySetFloorHeightAt leaves the height unchanged, so the call returns false.
        /// </summary>
        public bool TryAddBlockAt(Vec2Int cellPosition, List<Intent> outIntents)
        {
            if (!IsInRange(cellPosition)) return false;
            int? height = GetFloorHeight(cellPosition);
            int newHeight = (height ?? -1) + 1;
            return TrySetFloorHeightAt(cellPosition, newHeight, outIntents);
        }

        /// <summary>
        /// A null height means no floor, and other values are clamped to [0, MaxFloorHeight]. If
        /// any object on the cell refuses through CanChangeFloorHeight, the method returns before
        /// storage changes. Returns false when the clamped height equals the current one.
        /// </summary>
        public bool TrySetFloorHeightAt(Vec2Int cellPosition, int? newFloorHeight, List<Intent> outIntents)
        {
            if (!IsInRange(cellPosition)) return false;
            int? previousHeight = Storage.GetFloorHeightAt(cellPosition);
            if (newFloorHeight != null) 
                newFloorHeight = MathHelpers.Clamp(newFloorHeight.Value, 0, Storage.MaxFloorHeight);
            if (newFloorHeight == previousHeight) return false;

            using PooledList<Vec3Int> newPositions = PooledList<Vec3Int>.Acquire(out List<Vec3Int> list);
            using PooledList<GridObject> objectsOnCell = GetObjectsAt(cellPosition).GetPooledCopy();
            // The material is read before the height changes and is passed with the previous
            // height to each object's OnFloorChanged.
            GroundMaterials mat = GetGroundMaterialAt(cellPosition);
            foreach (GridObject existingObj in objectsOnCell.List)
            {
                if (!existingObj.CanChangeFloorHeight(cellPosition, newFloorHeight, out Vec3Int exPos))
                    return false;
                list.Add(exPos);
            }

            // All checks passed, commit changes
            Storage.SetFloorHeightAt(cellPosition, newFloorHeight);
            
            // list[i] is the position computed for objectsOnCell.List[i], because both were filled
            // in the same order.
            for (int i = 0; i < objectsOnCell.List.Count; i++)
            {
                GridObject obj = objectsOnCell.List[i];
                Vec3Int pos = list[i];
                // Objects that earlier callbacks in this loop took off the grid are not notified.
                if (obj.IsOnGrid) obj.OnFloorChanged(outIntents, previousHeight, mat, pos.Y);
            }
            return true;
        }
        
        #endregion

        public Vec3Int GetSurfacePosition(Vec2Int cellPosition) => 
            cellPosition.WithY(GetSurfaceHeight(cellPosition));

        /// <summary>
        /// Returns null both outside the grid and for an in-range cell with no floor.
        /// </summary>
        public int? GetFloorHeight(Vec2Int cellPosition)
        {
            if (!IsInRange(cellPosition))
                return null;
            return Storage.GetFloorHeightAt(cellPosition);
        }

        public int GetSurfaceHeight(Vec2Int cellPosition) =>
            IsInRange(cellPosition) ? Storage.GetSurfaceHeightAt(cellPosition) : 0;

        public CharacterObject GetCharacter(int? characterId) => Storage.GetCharacter(characterId);

        /// <summary>
        /// Ignores Y and checks only the XZ cell.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public bool IsInRange(Vec3Int gridPosition) => IsInRange(gridPosition.XZ);

        /// <summary>
        /// Accepts 0 &lt;= X &lt; Size.X and 0 &lt;= Z &lt; Size.Z. For example, with Size (10,8),
        /// (9,7) is inside and (10,0) is outside.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public bool IsInRange(Vec2Int gridPosition) =>
            gridPosition.X >= 0 && gridPosition.Z >= 0 &&
            gridPosition.X < Size.X && gridPosition.Z < Size.Z;

        /// <summary>
        /// Out-of-range cells report DeepWater.
        /// </summary>
        public GroundMaterials GetGroundMaterialAt(Vec2Int cellPosition) =>
            IsInRange(cellPosition) ? Storage.GetGroundMaterialAt(cellPosition) : GroundMaterials.DeepWater;

        public bool HasWaterAt(Vec3Int position) =>
            IsInRange(position) && Storage.HasWaterAt(position);

        public bool HasFloorAt(Vec2Int cellPosition) =>
            IsInRange(cellPosition) && Storage.GetFloorHeightAt(cellPosition).HasValue;

        
        /// <summary>
        /// Objects on cells outside the new size are removed before storage shrinks. Their intents
        /// go through StrayIntents, which is why stray intents must already be empty on entry.
        /// </summary>
        public void Resize(Vec2Int newSize)
        {
            if (SimulationRunner.HasStrayIntents)
                throw new Exception("Cannot resize grid when there are stray intents, must first call SimulationRunner.FlushStrayIntents()");
            using PooledSet<GridObject> objsSet = PooledSet<GridObject>.Acquire(out HashSet<GridObject> objs);
            // The loop repeats until a pass finds no objects on the cells being cut, because
            // flushing intents can leave objects on those cells.
            while (true)
            {
                IEnumerable<Vec2Int> set = GridUtils.SubtractGridSets(Size, newSize);
                foreach (Vec2Int cell in set)
                {
                    foreach (GridObject obj in Storage.GetObjectsAt(cell))
                        objs.Add(obj);
                }

                if (objs.Count == 0) break;
                foreach (GridObject obj in objs)
                    obj.RemoveFromGrid(SimulationRunner.StrayIntents);
                objs.Clear();
                SimulationRunner.FlushStrayIntents();
            }

            // Storage is resized with a water line of 0.
            Storage.SetSize(newSize, 0);
        }
        
        /// <summary>
        /// The object overload requires this exact instance to be registered under its id. The Guid
        /// overload accepts any object with that id.
        /// </summary>
        public bool Contains(GridObject obj) => GetObjectById(obj.InstanceId) == obj;
        public bool Contains(Guid objId) => GetObjectById(objId) != null;

        /// <summary>
        /// Produces a separate grid by serializing to JSON and deserializing it back.
        /// </summary>
        public VoxelGrid Copy()
        {
            return FromJson(ToJson());
        }

        /// <summary>
        /// A null deserialization result is turned into a JsonException.
        /// </summary>
        public static VoxelGrid FromJson(string json)
        {
            return JsonConvert.DeserializeObject<VoxelGrid>(json) ?? throw new JsonException("Could not Deserialize grid");
        }
        
        public static string ToJson(VoxelGrid grid) => JsonConvert.SerializeObject(grid);
        public string ToJson() => ToJson(this);

        /// <summary>
        /// Same filtering as LeaseObjectsOfTypeAt but over every object on the grid. The caller
        /// owns the returned lease.
        /// </summary>
        public PooledList<T> LeaseObjectsOfType<T>(Predicate<T> filter = null) where T : GridObject
        {
            PooledList<T> objects = PooledList<T>.Acquire(out List<T> result);
            foreach (var obj in Objects)
            {
                if (obj is not T t) continue;
                if (filter != null && !filter(t)) continue;
                objects.List.Add(t);
            }

            return objects;
        }

        /// <summary>
        /// Outside the grid the surface height is 0, so any position with Y of 0 there counts as a
        /// surface position.
        /// </summary>
        public bool IsSurfacePosition(Vec3Int currentPoint) => currentPoint.Y == GetSurfaceHeight(currentPoint.XZ);
    }
}
