using Newtonsoft.Json;
using BrivoRo.Animo.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Serialization;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo
{
    /// <summary>
    /// The base class of an object on the Animo board. Uses voxel based positionning.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract partial class GridObject
    {
        /// <summary>
        /// Only used while not contained; a contained object reads its transform from its
        /// container.
        /// </summary>
        private GridTransform _transform;

        /// <summary>
        /// The type of object, will be undefined for default ctor.
        /// </summary>
        [JsonProperty]
        public TypeIds TypeId => Info.TypeId;

        /// <summary>
        /// Resolved by runtime type at construction, so TypeId and all Info-driven behaviour are
        /// fixed for the object's lifetime.
        /// </summary>
        public readonly ObjectInfo Info;

        /// <summary>
        /// <see cref="GridObject"/> ctor
        /// </summary>
        protected GridObject() => Info = ObjectRegistry.GetInfo(GetType());

        [JsonProperty]
        public int VariantId { get; set; }

        [JsonProperty]
        public GridTransform Transform
        {
            // A contained object follows its container, so setting the transform while contained
            // has no visible effect until the object leaves the container.
            get => Container?.Transform ?? _transform;
            protected set => _transform = value;
        }
        private VoxelGrid _grid;

        /// <summary>
        /// The grid this object is on, or the grid of its container.
        /// </summary>
        public VoxelGrid Grid => Container?.Grid ?? _grid;

        /// <summary>
        /// Height of the object for usage in collisions. 2 for occupiers, otherwise 0.
        /// </summary>
        public virtual int Height => Info.IsOccupier ? 2 : 0;

        /// <summary>
        /// Returns true if the object is on the board aka has been added to a grid and not removed
        /// </summary>
        public virtual bool IsOnGrid => _grid != null;

        /// <summary>
        /// Used For RL, needs to be 2 or have its board size changed
        /// </summary>
        public const int StateObservationLength = 2;

        /// <summary>
        /// Must stay a pair of exactly StateObservationLength values.
        /// </summary>
        public virtual (float, float) StateObservation => (0, 0);

        /// <summary>
        /// Setter kept so older saved data can still be read.
        /// </summary>
        [Obsolete]
        [JsonProperty]
        public GridTransform? TransformOnGrid
        {
            // Write-only and unwrapped with GetValueOrDefault, so a saved null becomes a default
            // transform instead of failing to load.
            set => _transform = value.GetValueOrDefault();
        }// Back Compat

        #region Burning

        /// <summary>
        /// How much this object is burning. If it reaches a specific threshold we delete it.
        /// </summary>
        [JsonProperty]
        public int BurnAmount { get; private set; }

        #endregion

        #region StateManagement

        private bool _wasDestroyed;

        /// <summary>
        /// Will return true if the object was destroyed or transformed
        /// </summary>
        public bool WasDestroyedOrTransformed => _wasDestroyed || TransformedInto != null;

        /// <summary>
        /// Returns the object that this one transformed into, so we know what to render in its place
        /// </summary>
        public GridObject TransformedInto => _transformedInto?.TransformedInto ?? _transformedInto;
        /// <summary>
        /// A chain of transformations is followed one level through the getter, so A to B to C
        /// reports C from A once B has also transformed.
        /// </summary>
        private GridObject _transformedInto = null;

        /// <summary>
        /// After a transformation this will be the same as instance Id, the Original Instance of this unit
        /// </summary>
        public Guid OriginalInstanceId => PreTransformGuid ?? InstanceId;
        /// <summary>
        /// Set only on transformed objects; null means this instance is an original, so
        /// OriginalInstanceId falls back to InstanceId.
        /// </summary>
        [JsonProperty]
        internal Guid? PreTransformGuid { get; private set; }

        /// <summary>
        /// Instance Id for tracking through time
        /// </summary>
        [JsonProperty]
        public Guid InstanceId { get; private set; } = Guid.NewGuid();
        #endregion

        #region SubObjectManagement

        /// <summary>
        /// Serialized as a reference so the container is linked back to its existing instance on
        /// load instead of being copied.
        /// </summary>
        [JsonProperty, Reference]
        public GridObject Container { get; internal set; }

        /// <summary>
        /// Intended to be overridden if the object has sub-objects.
        /// <para/>
        /// The "set" method here should not be used, rather clients and implementers should use the SubObjectField
        /// instance that they interact with.
        /// </summary>
        public virtual void GetSubObjects(List<SubObjectField> outObjects) { }

        /// <summary>
        /// Returns null when the new object cannot be placed and the original is put back. On a
        /// failed revert the new object is still recorded and returned, even though neither object
        /// is on the grid.
        /// </summary>
        public virtual GridObject TransformInto(TypeIds typeIds, List<Intent> outIntents)
        {
            ObjectInfo info = ObjectRegistry.GetInfo(typeIds);
            GridObject newObject = info.CreateObject();
            newObject.VariantId = VariantId;

            // Carried through every step of a chain so all transformations share the first
            // instance's id.
            newObject.PreTransformGuid = PreTransformGuid ?? InstanceId; // Set our Old Guid for tracking purposes.

            // Off-grid objects swap identity without any placement or grid intents.
            if (!IsOnGrid)
            {
                _transformedInto = newObject;
                return TransformedInto;
            }

            // Grid is captured before removal because RemoveFromGrid clears it.
            VoxelGrid grid = Grid;

            // The old object must leave first, otherwise CanPlace would count it as occupying the
            // target cell.
            RemoveFromGrid(outIntents);
            bool success = newObject.TryAddToGrid(grid, Transform, false, outIntents);
            if (!success)
            {
                // Attempt to add the original object back
                bool reversionSuccess = TryAddToGrid(grid, Transform, false, outIntents);
                if (reversionSuccess)
                    return null;

                AnimoLogger.LogError("Could Not Revert Transformations");
            }

            _transformedInto = newObject;
            return TransformedInto;
        }
        /// <summary>
        /// Get a hierarchical list of all subobjects
        /// </summary>
        public void GetSubObjectsRecursive(List<GridObject> outObjects)
        {
            // The sub-object list is pooled per recursion level, so deep trees do not share or
            // allocate lists.
            using (PooledList<SubObjectField>.Acquire(out List<SubObjectField> localOutObjects))
            {
                GetSubObjects(localOutObjects);

                foreach (var subObject in localOutObjects)
                {
                    // Empty slots are skipped, so only existing objects are collected, in
                    // depth-first order.
                    if (subObject.Value == null)
                        continue;

                    outObjects.Add(subObject.Value);
                    subObject.Value.GetSubObjectsRecursive(outObjects);
                }
            }
        }
        #endregion

        #region Intents

        /// <summary>
        /// Intents that we tried to issue this step, but may have failed or been cancelled
        /// </summary>
        public List<Intent> IntentsFiredThisTurn { get; } = new List<Intent>();

        /// <summary>
        /// The main action that this Object is planning on doing this turn, if they don't override it using 
        /// <see cref="OverrideMainIntent(Intent)"/>
        /// </summary>
        public Intent MainIntent { get; private set; }

        /// <summary>
        /// Clear our intent lists, and calculate our sub objects' prepare method.
        /// </summary>
        public void PrepareForStep()
        {
            // Sub-objects prepare before their owner, and the intent lists are cleared only after
            // OnPrepareForStep, so overrides can still read last step's MainIntent; Actor relies
            // on this for DidGrabFail.
            OnPrepareSubObjects();
            OnPrepareForStep();

            IntentsFiredThisTurn.Clear();
            MainIntent = null;
        }

        protected virtual void OnPrepareSubObjects()
        {
            using (PooledList<SubObjectField>.Acquire(out List<SubObjectField> objects))
            {
                GetSubObjects(objects);
                // Defensive only; Acquire always hands out a list here.
                if (objects == null)
                    return;

                foreach (var subObject in objects)
                    subObject.Value?.PrepareForStep();
            }
        }

        public virtual void OverrideMainIntent(Intent intent)
        {
            // An executed intent is permanent; cancelling it afterwards would misreport what
            // happened.
            if (MainIntent?.IntentState == Intent.States.Executed)
                throw new Exception("Cannot override executed intent.");

            // The replaced intent is cancelled rather than dropped, so it still shows as cancelled
            // in the history.
            MainIntent?.Cancel();
            MainIntent = intent;
        }
        #endregion

        #region Events
        protected virtual void OnPrepareForStep()
        {
            // Burn decays by one per step and is clamped at zero.
            BurnAmount = Math.Max(0, BurnAmount - 1);
        }

        #region Used Intent
        /// <summary>
        /// Gets all the <see cref="Intent"/>'s that were issued by this <see cref="GridObject"/>
        /// </summary>
        public void GetIssuedIntents(List<Intent> outIntents) => Grid.SimulationRunner.GetIntentsIssuedBy(this, outIntents);
        /// <summary>
        /// Gets all the <see cref="Intent"/>'s that were caused by this <see cref="GridObject"/>
        /// </summary>
        public void GetCausedIntents(List<Intent> outIntents) => Grid.SimulationRunner.GetIntentsCausedBy(this, outIntents);

        #endregion

        #region TerrainEvents

        /// <summary>
        /// The base accepts any floor change and snaps to the given height, or to the surface when
        /// the height is null.
        /// </summary>
        public virtual bool CanChangeFloorHeight(Vec2Int cellPosition, int? newFloorHeight, out Vec3Int newPosition)
        {
            newPosition = cellPosition.WithY(newFloorHeight ?? cellPosition.ToSurface(Grid).Y);
            return true;
        }

        #endregion

        /// <summary>
        /// Intent to execute at the end of every round so you can take after turn actions
        /// </summary>
        public virtual void OnAfterStep() { }

        /// <summary>
        /// Called whenever something else starts overlapping the same space as us
        /// </summary>
        /// <param name="grid">The Grid that this object is on</param>
        /// <param name="outIntents">Intent list to add intents onto if you want</param>
        /// <param name="overlappingObject">The object that is overlapping us</param>
        public virtual void OnOverlapStarted(VoxelGrid grid, List<Intent> outIntents, GridObject overlappingObject) { }

        /// <summary>
        /// Called whenever something else stops overlapping the same space as us
        /// </summary>
        /// <param name="grid">The Grid that this object is on</param>
        /// <param name="outIntents">Intent list to add intents onto if you want</param>
        /// <param name="overlappingObject">The object that is overlapping us</param>
        public virtual void OnOverlapEnded(VoxelGrid grid, List<Intent> outIntents, GridObject overlappingObject) { }

        protected internal virtual void OnFloorChanged(List<Intent> outIntents, int? originalFloorHeight, GroundMaterials originGroundMaterial, int newHeight)
        {
            if (!IsOnGrid)
                throw new Exception("Can't change floor while not on grid");

            // Re-snaps onto the new surface at the same cell. The pre-change material is passed so
            // TryMove does not treat an unchanged transform as a no-op when the ground itself
            // changed.
            var surfacePos = Grid.GetSurfacePosition(Cell);
            var newTransform = Transform.WithPosition(surfacePos);
            TryMove(newTransform, outIntents, originGroundMaterial);
        }

        /// <summary>
        /// Called when this object is removed from the board
        /// </summary>
        /// <param name="originGrid">Grid that this object was just removed from could now be null so use this reference</param>
        /// <param name="outIntents">Intent list to add intents onto if you want</param>
        public virtual void OnDestroyed(VoxelGrid originGrid, List<Intent> outIntents) { }

        /// <summary>
        /// Called whenever we rotate
        /// </summary>
        /// <param name="outIntents"></param>
        protected virtual void OnRotate(List<Intent> outIntents) { }

        /// <summary>
        /// Called whenever this object is moved
        /// </summary>
        /// <param name="grid">Grid that this object was just moved from, could now be null so use this reference</param>
        /// <param name="outIntents">Intent list to add intents onto if you want</param>
        protected virtual void OnMoved(VoxelGrid grid, GridTransform? originTransform, GroundMaterials? originGroundMaterial,  List<Intent> outIntents) { }

        /// <summary>
        /// Called every time you press 'E' standing on top of this object, can be used to press buttons or call elevator
        /// </summary>
        /// <param name="user">Player that pressed the action</param>
        /// <param name="intent">Out intent if you want to provide an intent for this action</param>
        /// <returns>Whether or not we actually use it</returns>
        public bool UsedOnGrid(CharacterObject user, out UseIntent intent)
        {
            // Returns false only when use is not allowed; an allowed use with no intent is treated
            // as an error.
            if (!CanBeUsedOnGridBy(user))
            {
                intent = null;
                return false;
            }

            intent = OnGridUse(user);
            if (intent == null) throw new Exception($"No Use intent for object {GetType()}");
            return true;
        }

        /// <summary>
        /// The user's Y must be within 1 of this object's Y, and the type must allow on-grid use.
        /// </summary>
        public virtual bool CanBeUsedOnGridBy(CharacterObject character)
        {
            // Base is We must be directly on the ground.
            if (MathHelpers.IsValidYDelta(Position, character.Position, 1) && Info.IsUsableOnGrid)
                return true;

            return false;
        }

        protected virtual UseIntent OnGridUse(CharacterObject user) => null;

        /// <summary>
        /// Whether we can be pushed in this direction. Used by <see cref="PushIntent"/>
        /// </summary>
        public virtual bool CanBePushedTo(Vec3Int floorAtPushTarget) 
            => Info.CanReceiveEffect(Effects.Push) && floorAtPushTarget.Y <= Position.Y 
            && Vec2Int.ManhattanDistance(floorAtPushTarget.XZ, Cell) == 1;

        /// <summary>
        /// This is so that you can use different moving logic when 
        /// something is on an object in order to prevent softlocks
        /// </summary>
        public CharacterObject.Actions ContinueUsingActionOverride(CharacterObject.Actions decidedAction) 
            => CharacterObject.Actions.Use;

        /// <summary>
        /// If Override is true, then <see cref="ContinueUsingActionOverride(CharacterObject.Actions)"/> we will call
        /// <see cref="OnGridUse(CharacterObject)"/> with the intent we give you (You must fill in the Intent property)
        /// This allows us to break softlocks.
        /// </summary>
        /// <param name="characterAction">The action the actor wants to take, could be <see cref="CharacterObject.Actions.Grab"/></param>
        /// <param name="intent">The Intent you can fill in if you want to override the action (or just the grid use)</param>
        /// <returns>Whether or not we want to override the action, our 'Continue Using' logic last round. Use this for break soft locks</returns>
        public virtual bool ContinueUsingIntentOverride(CharacterObject.Actions characterAction, out UseIntent intent)
        {
            intent = null;
            return false;
        }

        #endregion

        #region OnGridManipulations
        /// <summary>
        /// Attempts to add the object to the grid.
        /// </summary>
        /// <param name="grid">Grid to add us to</param>
        /// <param name="cell">Cell to place us at</param>
        /// <param name="outIntents">Intent output</param>
        /// <returns>Whether it succeeded or not.</returns>
        public bool TryAddToGrid(VoxelGrid grid, Vec2Int cell, bool wasCreated, List<Intent> outIntents)
        {
            // Keeps the current direction and takes the surface height at the target cell.
            var surface = grid.GetSurfacePosition(cell);
            return TryAddToGrid(grid, Transform.WithPosition(surface), wasCreated, outIntents);
        }

        /// <summary>
        /// Adds the object to the grid. Updates Grid property
        /// </summary>
        /// <param name="grid">Grid to add us to</param>
        /// <param name="transform">State to add us at</param>
        /// <param name="outIntents">Intent output</param>
        public bool TryAddToGrid(VoxelGrid grid, GridTransform transform, bool wasCreated, List<Intent> outIntents)
        {
            if (grid == null) throw new ArgumentNullException(nameof(grid));

            // An object may be on only one grid, and never while inside a container.
            if (_grid != null) throw new Exception("GridObject is already on a Grid");
            if (Container != null) throw new Exception("Can't add to grid while in a container");
            if (!grid.CanPlace(this, transform.Cell))
                return false;

            // The grid and transform are committed before any event runs, so overlap handlers
            // already see this object placed.
            _grid = grid;
            Transform = transform;
            _grid.Storage.OnObjectAddedOnGrid(this, transform);

            // Call movement events
            ExecuteMove(grid, null, transform, outIntents);

            if (wasCreated)
            {
                // Added after the move intent, so creation is reported after placement.
                outIntents.Add(LeaseIntent<OnCreatedIntent>(grid));
            }

            OnMoved(grid, null, null, outIntents);
            OnAddedToGrid(outIntents);

            return true;
        }

        /// <summary>
        /// Removes the object from the grid it is on. Updated Grid Property if it is not null
        /// </summary>
        /// <param name="outIntents">Intents produced by the action</param>
        /// <exception cref="InvalidOperationException">Thrown when _grid is null</exception>
        public void RemoveFromGrid(List<Intent> outIntents)
        {
            // The grid is cleared before events fire, so handlers see the object as off the grid;
            // they receive the old grid as a parameter.
            if (_grid == null) throw new InvalidOperationException("Not Added to grid");
            var grid = _grid;
            _grid = null;
            grid.Storage.OnObjectRemovedOffGrid(this, Transform);

            // Call movement events
            ExecuteMove(grid, Transform, null, outIntents);

            // Transform still holds the last position, so the material is read from the cell just
            // left.
            var material = grid.GetGroundMaterialAt(Cell);
            OnMoved(grid, Transform, material, outIntents);
            OnRemovedFromGrid(grid, outIntents);
        }

        protected virtual void OnAddedToGrid(List<Intent> outIntents) { }
        protected virtual void OnRemovedFromGrid(VoxelGrid grid, List<Intent> outIntents) { }

        #endregion

        #region OnGridMethods
        /// <summary>
        /// Attempts to move the object to another cell on the grid
        /// </summary>
        /// <param name="cellPosition">Cell to move to</param>
        /// <param name="outIntents"></param>
        /// <returns>Whether the move succeeded or not.</returns>
        public bool TryMove(Vec2Int cellPosition, List<Intent> outIntents)
        {
            // The target height is always the surface, so vertical moves through this overload are
            // not possible.
            if (!IsOnGrid) throw new Exception("Can't move while not on grid");

            Vec3Int surface = Grid.GetSurfacePosition(cellPosition);
            return TryMove(Transform.WithPosition(surface), outIntents);
        }

        /// <summary>
        /// Attempts to move the object to a specific transform.
        /// We leave originGroundMaterial at null almost all the time.
        /// </summary>
        /// <param name="target">Target to move to</param>
        /// <param name="outIntents">Intents to produce</param>
        /// <param name="originGroundMaterial">In case we want to override the last ground material we were on,
        /// this should only be used by elevators and similar cases.</param>
        /// <returns>Whether the move succeeded or not</returns>
        public virtual bool TryMove(GridTransform target, List<Intent> outIntents, GroundMaterials? originGroundMaterial = null)
        {
            if (!IsOnGrid) throw new Exception("Can't move while not on grid");
            // First see if we can change rotation. Rotation is necessary so we can move in the direction of the current cell
            GroundMaterials materialAtCurrentLocation = Grid.GetGroundMaterialAt(Transform.Cell);
            // A move to the same transform is a no-op unless the caller says the ground under us
            // changed, as OnFloorChanged does.
            if ((originGroundMaterial == null || materialAtCurrentLocation == originGroundMaterial) && target == Transform)
                return false;

            // Placement is checked before rotation, so a blocked cell prevents even the turn.
            if (!Grid.CanPlace(this, target.Cell))
                return false;

            // If our target transform has a different rotation we need to try that before we can actually use it to move
            if (target.Direction != Transform.Direction)
            {
                // A change of direction uses up the whole move: the object only turns this call,
                // and a second call is needed to actually move.
                return TryRotate((Vec2Int)target.Direction, outIntents);
            }

            // Initialize data for events
            var prevTransform = Transform;
            var grid = Grid;

            // Move
            Transform = target;
            grid.Storage.OnObjectMoved(this, prevTransform, target);

            // Call movement events
            ExecuteMove(grid, prevTransform, target, outIntents);


            // An override material is passed on as the origin material, for elevators where the
            // ground moved with the object.
            var material = originGroundMaterial ?? grid.GetGroundMaterialAt(prevTransform.Cell);
            OnMoved(grid, prevTransform, material, outIntents);

            return true;
        }

        /// <summary>
        /// A null origin means the object was added to the grid, and a null target means it was
        /// removed; the OnMovedIntent is always emitted first.
        /// </summary>
        private void ExecuteMove(VoxelGrid grid, GridTransform? originTransform, GridTransform? targetTransform, List<Intent> outIntents)
        {
            var gainedGrid = !originTransform.HasValue;
            var lostGrid = !targetTransform.HasValue;

            OnMovedIntent onMoved = LeaseIntent<OnMovedIntent>(grid);
            onMoved.OriginTransform = originTransform;
            onMoved.TargetTransform = targetTransform;
            outIntents.Add(onMoved);

            // Update the objects at our last position what happened to us
            if (!gainedGrid)
            {
                var oldTransform = originTransform.Value;
                // Iterates over copies because overlap handlers may add, move or destroy objects
                // in these cells.
                using (var objects = grid.GetObjectsAt(oldTransform.Cell).GetPooledCopy())
                {
                    foreach (var gridObject in objects.List)
                    {
                        if (gridObject == this) continue;

                        gridObject.OnOverlapEnded(grid, outIntents, this);
                        // Both sides are notified: the other object first, then this one.
                        OnOverlapEnded(grid, outIntents, gridObject);
                    }
                }
            }

            // Update the new objects at our current position to let them know what we did
            if (!lostGrid)
            {
                using (var objects = grid.GetObjectsAt(Cell).GetPooledCopy())
                {
                    foreach (var gridObject in objects.List)
                    {
                        if (gridObject == this) continue;

                        gridObject.OnOverlapStarted(grid, outIntents, this);
                        OnOverlapStarted(grid, outIntents, gridObject);
                    }

                    GroundMaterials newMaterial = grid.GetGroundMaterialAt(Cell);

                    // Water is checked only after the overlaps start, so neighbours see the
                    // arrival before the object is destroyed.
                    bool wouldDestroyInWater = (Info.IsDestroyedInDeepWater && newMaterial == GroundMaterials.DeepWater)
                                               || (Info.IsDestroyedInShallowWater && newMaterial == GroundMaterials.ShallowWater);
                    if (wouldDestroyInWater)
                    {
                        Destroy(outIntents);
                    }
                }
            }
        }

        /// <summary>
        /// Attempts to rotate to a new direction, use <see cref="TryMove(GridTransform, List{Intent}, GroundMaterials?)"/> to directly move to 
        /// a transform. That method can call this one.
        /// </summary>
        /// <param name="targetDirection">The direction we wish to be facing</param>
        /// <param name="outIntents">The intents we wish to produce</param>
        /// <returns></returns>
        public virtual bool TryRotate(Vec2Int targetDirection, List<Intent> outIntents)
        {
            // Always succeeds; there is no collision check for turning.
            Transform = Transform.WithDirection(targetDirection);
            OnRotate(outIntents);
            return true;
        }

        /// <summary>
        /// Do this so as to remove the object permanently from the grid, and produce intents that report what happened.
        /// </summary>
        /// <param name="outIntents">Intents that report the effects of being destroyed</param>
        /// <param name="originGrid">Required when destroying objects not on the grid, e.g. destroying <see cref="GridObject"/>'s in a slot in a character </param>
        public virtual void Destroy(List<Intent> outIntents, VoxelGrid originGrid = null)
        {
            if (WasDestroyedOrTransformed)
                throw new Exception("GridObject already destroyed");

            // Three cases are allowed: on the grid with no origin grid or the same one, or off the
            // grid with an explicit origin grid.
            if (Grid != null && originGrid != Grid && originGrid != null)
            {
                throw new Exception("Object exists on other grid");
            }
            if (Grid == null && originGrid == null)
            {
                throw new Exception("When destroying off grid objects you must provide a grid");
            }

            if (originGrid == null)
                originGrid = Grid;

            // Removal comes first so the move and overlap-end intents come before the destruction
            // intent.
            if (IsOnGrid)
            {
                RemoveFromGrid(outIntents);
            }

            // Leased before OnDestroyed runs but added after it, so intents produced by overrides
            // such as Actor's force drop come ahead of OnDestroyedIntent in the list.
            OnDestroyedIntent destroyedIntent = LeaseIntent<OnDestroyedIntent>(originGrid);

            // Set before OnDestroyed, so the overrides already see the object as destroyed.
            _wasDestroyed = true;

            OnDestroyed(originGrid, outIntents);
            outIntents.Add(destroyedIntent);
        }

        /// <summary>
        /// Destroy an object that was never on a grid. Used for menu, shouldn't be used for gameplay
        /// </summary>
        public void DestroyAtPosition(Vec3Int position, VoxelGrid grid, List<Intent> outIntents)
        {
            if (IsOnGrid)
                throw new Exception("Remove from grid before destroying at position");

            if (WasDestroyedOrTransformed)
                throw new Exception("GridObject already destroyed");

            // Gives the destroy intents a location even though the object never stood on the grid.
            Transform = Transform.WithPosition(position);
            Destroy(outIntents, grid);
        }
        #endregion

        #region IntentCommands
        /// <summary>
        /// Finds an intent of a certain type that was issued by us.
        /// </summary>
        /// <typeparam name="T">The type of intent we want to find, it must be an <see cref="Intent"/></typeparam>
        /// <param name="selector">Selector to tell us whether we found it or not, could be null</param>
        /// <param name="includeCancelled">Whether we wish to include cancelled intents in our search</param>
        /// <returns>Whether the intent was found</returns>
        public T FindIssuedIntent<T>(bool includeCancelled = false, Func<T, bool> selector = null) where T : Intent
        {
            // Returns the first match in firing order, or null if there is none.
            foreach (var intent in IntentsFiredThisTurn)
            {
                if (!(intent is T simIntent))
                {
                    continue;
                }

                if (selector != null && !selector.Invoke(simIntent))
                {
                    continue;
                }

                if (!includeCancelled && intent.IntentState == Intent.States.Cancelled)
                {
                    continue;
                }

                return simIntent;
            }

            return default;
        }

        /// <summary>
        /// Finds an intent of a certain type that was caused by us.
        /// </summary>
        /// <typeparam name="T">The type of intent we want to find, it must be an <see cref="Intent"/></typeparam>
        /// <param name="grid">The grid that we caused the intent on </param>
        /// <param name="selector">Selector to tell us whether we found it or not, could be null</param>
        /// <param name="includeCancelled">Whether we wish to include cancelled intents in our search</param>
        /// <returns>Whether the intent was found</returns>
        public T FindCausedIntent<T>(VoxelGrid grid, bool includeCancelled = false, Func<T, bool> selector = null) where T : Intent
        {
            // Scans every intent in the simulation runner, so the cost grows with the total number
            // of intents.
            foreach (var intent in grid.SimulationRunner.Intents)
            {
                if (!(intent is T simIntent))
                {
                    continue;
                }

                if (!intent.WasCausedBy(this))
                {
                    continue;
                }

                if (selector != null && !selector.Invoke(simIntent))
                {
                    continue;
                }

                if (!includeCancelled && intent.IntentState == Intent.States.Cancelled)
                {
                    continue;
                }

                return simIntent;
            }

            return default;
        }

        /// <summary>
        /// Finds all intents caused by this object.
        /// </summary>
        /// <typeparam name="T">The type of intent we want to find, it must be an <see cref="Intent"/></typeparam>
        /// <param name="grid">The grid that we caused the intents on </param>
        /// <param name="outIntents">List to add found intents to</param>
        /// <param name="selector">Selector to tell us whether we found it or not, could be null</param>
        /// <param name="includeCancelled">Whether we wish to include cancelled intents in our search</param>
        /// <returns>The amount of intents found</returns>
        public int FindCausedIntents<T>(VoxelGrid grid, bool includeCancelled, List<T> outIntents,
            Func<T, bool> selector = null) where T : Intent
        {
            // Matches are appended without clearing outIntents, and the count covers only this
            // call.
            int found = 0;
            foreach (var intent in grid.SimulationRunner.Intents)
            {
                if (!(intent is T simIntent))
                {
                    continue;
                }

                if (!intent.WasCausedBy(this))
                {
                    continue;
                }

                if (selector != null && !selector.Invoke(simIntent))
                {
                    continue;
                }

                if (!includeCancelled && intent.IntentState == Intent.States.Cancelled)
                {
                    continue;
                }

                outIntents.Add(simIntent);
                found++;
            }

            return found;
        }
        #endregion

        #region InternalMethods

        internal void SetGridOnDeserialize(VoxelGrid grid)
        {
            // Contained objects keep a null grid and reach their grid through the container.
            if (Container == null)
            {
                _grid = grid;
            }
        }
        #endregion

        #region Factories
        /// <summary>
        /// Lease an intent from the respective intent pools, use this instead of <see cref="Activator.CreateInstance"/> to avoid
        /// serialization issues.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public T LeaseIntent<T>() where T : Intent, new()
        {
            // Uses the container's grid for contained objects, so only fully detached objects need
            // the grid overload.
            if (Grid == null)
            {
                throw new ArgumentException("The source has no grid, must provide grid manually");
            }
            return Intent.LeaseFromPool<T>(Grid, this);
        }

        /// <summary>
        /// Lease an intent from the respective intent pools, use this instead of <see cref="Activator.CreateInstance"/> to avoid
        /// serialization issues.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="user"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public T LeaseIntent<T>(Actor user) where T : UseIntent, new()
        {
            if (user.Grid == null)
            {
                throw new ArgumentException("The source has no grid, must provide grid manually");
            }
            // Leased on the user's grid with this object as the source, so it works even when this
            // object is held and off the grid.
            T intent = Intent.LeaseFromPool<T>(user.Grid, this);
            intent.User = user;
            return intent;
        }

        /// <summary>
        /// Lease an intent from the respective intent pools, use this instead of <see cref="Activator.CreateInstance"/> to avoid
        /// serialization issues.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="grid"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public T LeaseIntent<T>(VoxelGrid grid) where T : Intent, new() => Intent.LeaseFromPool<T>(grid, this);

        #endregion

        #region Events

        protected virtual void CalculateSubObjectMainIntents(List<Intent> outIntents)
        {
            using (PooledList<SubObjectField>.Acquire(out var objects))
            {
                GetSubObjects(objects);
                foreach (var subObject in objects)
                    subObject.Value?.CalculateMainIntents(outIntents);
            }
        }

        internal void CalculateMainIntents(List<Intent> outIntents)
        {
            // Main intents can be calculated only once per step; PrepareForStep resets them.
            if (MainIntent != null)
            {
                throw new Exception($"Main intent for {this} has already been calculated and it is {MainIntent}");
            }

            // Sub-objects get their main intents first, so their intents come ahead of the owner's
            // in outIntents.
            CalculateSubObjectMainIntents(outIntents);
            MainIntent = OnCalculateMainIntent();

            if (MainIntent != null)
            {
                outIntents.Add(MainIntent);
            }
        }

        protected virtual Intent OnCalculateMainIntent() => null;
        #endregion
    }
}
