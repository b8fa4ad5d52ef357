using System;
using System.Collections.Generic;
using System.Numerics;
using Newtonsoft.Json;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Serialization;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.HeuristicAI;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Character
{
    /// <summary>
    /// Character objects are things that come in continuous time and space.
    /// The main features of a character are:
    /// - Have <see cref="States"/>. For example: <see cref="States.Ok"/>, <see cref="States.InDeepWater"/> etc.
    /// - Have <see cref="Actions"/>, the things they are able to do. For example: <see cref="Actions.Wait"/> or <see cref="Actions.Use"/>
    /// - Build an <see cref="Intents.Intent"/> that serves as a plan for what is the current action.
    /// 
    /// The characters are part of a voxel grid with a discrete number of X and Z coordinates picked from <see cref="Position"/>. So each block in the grid is of size 1x1.
    /// </summary>
    public class CharacterObject : Actor
    {
        public enum Actions
        {
            Wait = 0,
            Forward = 1,
            TurnRight = 2,
            TurnLeft = 3,
            TurnAround = 4,
            Grab = 5,
            Use = 6,
        }

        public enum States
        {
            None,
            Ok,
            InDeepWater,
            Stunned
        }

        private SensorDataCache SensorDataCache;

        #region Public Properties

        [JsonProperty] public int CharacterId { get; set; } = 0;
        [JsonProperty] public bool IsStunned { get; private set; } = false;

        /// <summary>
        /// When true and <see cref="NextAction"/> is null, will get behavior from <see cref="HeuristicBehaviour"/>.
        /// </summary>
        [JsonProperty] public bool ForceHeuristicBehaviour { get; set; }

        /// <summary>
        /// The heuristic behaviour to take when <see cref="ForceHeuristicBehaviour"/> is true.
        /// </summary>
        [JsonProperty] public HeuristicBehaviours HeuristicBehaviour { get; set; }
        /// <summary>
        /// The action that <see cref="DecideAction"/> will take on the next step. It is cleared once consumed.
        /// </summary>
        public Actions? NextAction { get; set; } = Actions.Wait;
        
        /// <summary>
        /// This gets temporarily assigned when there is a continuous use intent. During this time <see cref="DecideAction"/> passes its action through <see cref="GridObject.ContinueUsingActionOverride"/>.
        /// </summary>
        [JsonProperty, Reference]
        public GridObject ContinuousUseItem { get; set; }

        /// <summary>
        /// This is true when <see cref="ContinuousUseItem"/> was set and it provided the intent for this turn through <see cref="GridObject.ContinueUsingIntentOverride"/>.
        /// </summary>
        public bool DidContinueUse { get; private set; }

        /// <summary>
        /// This is the action we took for this turn. It is chosen from calling <see cref="DecideAction"/>.
        /// </summary>
        public Actions ActionTaken { get; private set; }

        public bool DidUseNothing => MainIntent is OnUseNothingIntent;

        public bool DidWalkFail => MainIntent is WalkIntent intent && intent.MoveResult == MoveResults.Fail;

        public bool IsHelpless => IsInDeepWater || IsStunned;

        public bool IsInDeepWater => IsOnGrid && Grid.GetGroundMaterialAt(Cell) == GroundMaterials.DeepWater;

        public bool IsInShallowWater => IsOnGrid && Grid.GetGroundMaterialAt(Cell) == GroundMaterials.ShallowWater;

        /// <summary>
        /// Returns the source item that we used this turn, if <see cref="DidUseNothing"/> is true, returns null.
        /// </summary>
        public GridObject ObjectUsedThisTurn => (MainIntent as UseIntent)?.Source;

        public override (float, float) StateObservation => (HeldObject != null ? 1 : 0, IsHelpless ? 1 : 0);
        public States State => IsStunned ? States.Stunned : IsInDeepWater ? States.InDeepWater : States.Ok;

        /// <summary>
        /// Returns the used grid object if a use intent was the main intent this turn.
        /// </summary>
        public GridObject UsedItem => (MainIntent as UseIntent)?.Source;

        /// <summary>
        /// If <see cref="UsedItem"/> is a character, this will return it. Null otherwise.
        /// </summary>
        public CharacterObject CharacterUsedThisTurn => UsedItem as CharacterObject;

        public bool DidWalkForward => MainIntent is WalkIntent intent && intent.MoveResult != MoveResults.Fail;

        private DistanceToVector3Comparer _comparer = new DistanceToVector3Comparer();

        #endregion

        #region Construction

        public CharacterObject()
        {
        }

        public CharacterObject(int characterId, int variantId) : this()
        {
            CharacterId = characterId;
            VariantId = variantId;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Built at most once per step and reused until OnPrepareForStep clears it, so every sensor
        /// query within one step sees the same ordering.
        /// </summary>
        public SensorDataCache
            GetOrGenerateSensorData()
        {
            // A cache that exists but was cleared is refilled in place rather than replaced, so
            // its lists are reused across steps.
            if (
                this.SensorDataCache?.IsInitialized == true) //Configured to be kept between each call in one episode step. Crucial for performance reasons
                return this.SensorDataCache;

            if (this.SensorDataCache == null)
                this.SensorDataCache = new SensorDataCache();

            using var pooledWorldCopy = Grid.Objects.GetPooledCopy<Guid, GridObject>();
            var forwardDirection = Transform.Forward;
            // The sort point is nudged 0.1 units ahead on the horizontal plane, so objects in
            // front win ties over objects behind at the same distance.
            var forward = new Vector3(forwardDirection.X, 0, forwardDirection.Z) * .1f;

            _comparer.Position = Position + forward;
            // Sorts a pooled copy, so the grid's own object collection is never reordered.
            pooledWorldCopy.List.Sort(_comparer);
            foreach (var o in pooledWorldCopy.List)
                this.SensorDataCache.SortedObjects.Add(o);

            this.SensorDataCache.IsInitialized = true;
            return this.SensorDataCache;
        }

        public override bool CanWalkForward()
        {
            var frontCell = Transform.FrontCell;
            if (!Grid.IsInRange(frontCell))
                return false;

            // A front cell whose surface is more than one unit above the character's feet blocks
            // walking; a step of exactly one is allowed.
            if (Grid.GetSurfaceHeight(frontCell) > Position.Y + 1)
                return false;

            //Meh allocations
            var occupier = Grid.GetObjectAt(frontCell, it => !it.Info.CanOverlap(TypeIds.Character));
            return occupier == null;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// An explicit NextAction always wins over the heuristic; with neither set, the action
        /// defaults to Wait because GetValueOrDefault returns the zero enum value.
        /// </summary>
        protected virtual Actions DecideAction()
        {
            ActionTaken = NextAction is null && ForceHeuristicBehaviour
                ? HeuristicBehaviour.DecideAction(this)
                : NextAction.GetValueOrDefault();
            // Cleared right after reading so an action is consumed once; without a new value, the
            // next step waits or falls back to the heuristic.
            NextAction = null;

            // The continuous-use item may replace the chosen action, and ActionTaken records the
            // replaced value.
            if (ContinuousUseItem != null)
                ActionTaken = ContinuousUseItem.ContinueUsingActionOverride(ActionTaken);

            return ActionTaken;
        }

        /// <summary>
        /// Destroyed, stunned or deep-water characters produce no intent at all, and DecideAction
        /// is skipped, so a queued NextAction stays pending until the character can act again.
        /// </summary>
        protected override Intent OnCalculateMainIntent()
        {
            if (WasDestroyedOrTransformed)
                return null;

            if (IsStunned)
                return null;

            if (IsInDeepWater)
                return null;

            var action = DecideAction();

            if (ContinuousUseItem != null && ContinuousUseItem.ContinueUsingIntentOverride(action, out var continueIntent))
            {
                DidContinueUse = true;
                return continueIntent;
            }

            // Reset every step so the flag reflects only the current turn.
            DidContinueUse = false;

            switch (action)
            {
                case Actions.Use:
                    // A held object takes precedence over anything on the grid in front.
                    if (HeldObject != null)
                        return HeldObject.GetUseIntentHeld(this);

                    var target = GetGridUseTarget();
                    UseIntent newUseIntent = null;
                    // Falls back to OnUseNothingIntent both when nothing is usable in front and
                    // when the target declines the use, which is what DidUseNothing detects.
                    return target?.UsedOnGrid(this, out newUseIntent) == true
                        ? newUseIntent
                        : this.LeaseIntent<OnUseNothingIntent>();
                case Actions.Grab:
                    return this.LeaseIntent<GrabIntent>();
                case Actions.Forward:
                    return this.LeaseIntent<WalkIntent>();
                case Actions.TurnRight:
                    var turnRight = this.LeaseIntent<TurnIntent>();
                    turnRight.Direction = Directions.Right;
                    return turnRight;
                case Actions.TurnLeft:
                    var turnLeft = this.LeaseIntent<TurnIntent>();
                    turnLeft.Direction = Directions.Left;
                    return turnLeft;
                case Actions.TurnAround:
                    var turnAround = this.LeaseIntent<TurnIntent>();
                    turnAround.Direction = Directions.Back;
                    return turnAround;
                case Actions.Wait:
                    return this.LeaseIntent<WaitIntent>();
                default:
                    throw new Exception("Agent took an invalid action");
            }
        }

        protected override void OnPrepareForStep()
        {
            base.OnPrepareForStep();
            SensorDataCache?.Clear();
        }

        public override void OnAfterStep()
        {
            base.OnAfterStep();

            // Continuous use carries over only when this turn's main intent was a use that asked
            // to continue; any other intent ends it.
            ContinuousUseItem = MainIntent is UseIntent intent && intent.WillContinueUsing ? intent.Source : null;
        }

        /// <summary>
        /// Picks the usable object in the front cell with the lowest UsePriority value, or null if
        /// the cell is out of range or has none.
        /// </summary>
        private GridObject GetGridUseTarget()
        {
            using var validTargettable = PooledList<GridObject>.Acquire(out var validTargettableList);
            if (Grid.IsInRange(Transform.FrontCell))
            {
                using var pooledObjectsAt = Grid.GetObjectsAt(Transform.FrontCell).GetPooledCopy();
                foreach (var gridObject in pooledObjectsAt.List)
                {
                    if (gridObject.CanBeUsedOnGridBy(this))
                    {
                        validTargettableList.Add(gridObject);
                    }
                }

                if (validTargettableList.Count == 0)
                    return null;

                // Ascending sort, so a smaller UsePriority is chosen first.
                validTargettableList.Sort((a, b) => a.Info.UsePriority.CompareTo(b.Info.UsePriority));
                return validTargettableList[0];
            }

            return null;
        }

        public override Intent GetTapOverrideIntent(Actor actor)
        {
            if (IsStunned)
                return null;

            return base.GetTapOverrideIntent(actor);
        }


        #endregion

        #region Public Gameplay

        /// <summary>
        /// Idempotent: the state-change intent is produced only on an actual transition, and is
        /// null if the character was already stunned.
        /// </summary>
        public void Stun(out OnCharacterStateChangedIntent onChangeCharacterStateIntent)
        {
            onChangeCharacterStateIntent = null;
            if (IsStunned)
                return;

            onChangeCharacterStateIntent = this.LeaseIntent<OnCharacterStateChangedIntent>();
            onChangeCharacterStateIntent.NewState = States.Stunned;
            IsStunned = true;
        }

        /// <summary>
        /// Mirrors Stun: the intent is null when the character was not stunned.
        /// </summary>
        public void UnStun(out OnCharacterStateChangedIntent onChangeCharacterStateIntent)
        {
            onChangeCharacterStateIntent = null;
            if (!IsStunned)
                return;

            onChangeCharacterStateIntent = this.LeaseIntent<OnCharacterStateChangedIntent>();
            onChangeCharacterStateIntent.NewState = States.Ok;
            IsStunned = false;
        }

        #endregion

        #region Protected Gameplay

        protected override UseIntent OnGridUse(CharacterObject user) => this.LeaseIntent<HugCharacterIntent>(user);

        public override bool OnEffect(Effects effect, GridObject source, List<Intent> outIntents)
        {
            switch (effect)
            {
                // Slash stuns and returns true without calling the base handler, while Smack stuns
                // and then still runs the base handling.
                case Effects.Slash:
                    Stun(out var stunIntent);
                    if (stunIntent != null)
                        outIntents.Add(stunIntent);
                    return true;
                case Effects.Smack:
                    Stun(out stunIntent);
                    if (stunIntent != null)
                        outIntents.Add(stunIntent);
                    return base.OnEffect(effect, source, outIntents);
                case Effects.HitByProjectile:
                    Flinch();
                    return base.OnEffect(effect, source, outIntents);
                // Burn is absorbed here and never reaches the base handler.
                case Effects.Burn:
                    return true;
                case Effects.Push: //when moving, you are still the same actor so not stunning
                case Effects.Feed:
                default:
                    return base.OnEffect(effect, source, outIntents);
            }
        }

        /// <summary>
        /// Only replaces the main intent while it is still in its Reset state.
        /// </summary>
        public void Flinch()
        {
            if (MainIntent?.IntentState == Intent.States.Reset)
            {
                OverrideMainIntent(this.LeaseIntent<FlinchIntent>());
            }
        }

        protected override void OnMoved(VoxelGrid grid, GridTransform? originTransform,
            GroundMaterials? originGroundMaterial, List<Intent> outIntents)
        {
            base.OnMoved(grid, originTransform, originGroundMaterial, outIntents);
            var newGroundMaterial = grid.GetGroundMaterialAt(Cell);
            // Moves between two identical ground materials raise no state-change intent.
            if (originGroundMaterial == newGroundMaterial)
                return;

            // Only crossings into or out of deep water emit a state change; shallow water and
            // other materials do not.
            if (originGroundMaterial == GroundMaterials.DeepWater && newGroundMaterial != GroundMaterials.DeepWater)
            {
                var characterState = this.LeaseIntent<OnCharacterStateChangedIntent>(grid);
                characterState.NewState = States.Ok;
                outIntents.Add(characterState);
            }

            if (originGroundMaterial != GroundMaterials.DeepWater && newGroundMaterial == GroundMaterials.DeepWater)
            {
                var characterState = this.LeaseIntent<OnCharacterStateChangedIntent>(grid);
                characterState.NewState = States.InDeepWater;
                outIntents.Add(characterState);
            }
        }

        /// <summary>
        /// Static check for a single orthogonal step: both cells must be outside deep water, and
        /// the target may be at most one unit higher; for example, from height 2 a cell of height 3
        /// passes but height 4 does not.
        /// </summary>
        public static bool CanWalkThrough(VoxelGrid grid, Vec2Int fromCell, Vec2Int toCell)
        {
            if (!grid.IsInRange(toCell))
                return false;

            if (grid.GetGroundMaterialAt(toCell) == GroundMaterials.DeepWater)
                return false;

            var travelDistance = Vec2Int.ManhattanDistance(fromCell, toCell);
            if (travelDistance != 1)
                return false;

            var oldSurfaceHeight = grid.GetSurfaceHeight(fromCell);
            var newSurfaceHeight = grid.GetSurfaceHeight(toCell);
            if (newSurfaceHeight > oldSurfaceHeight + 1)
                return false;

            var deepWater = grid.GetGroundMaterialAt(fromCell) == GroundMaterials.DeepWater;
            if (deepWater)
                return false;

            // Unlike CanWalkForward, this check blocks only on objects marked as occupiers.
            var occupier = grid.GetObjectAt(toCell, it => it.Info.IsOccupier);
            if (occupier != null)
                return false;

            return true;
        }

        #endregion
    }

    /// <summary>
    /// Per-character, per-step perception data, emptied by Clear at the start of each step.
    /// </summary>
    public class SensorDataCache
    {
        /// <summary>
        /// All objects sorted
        /// </summary>
        public List<GridObject> SortedObjects = new List<GridObject>();

        public List<GridObject> PerceivedCompassObjects = new List<GridObject>();
        public List<GridObject> PerceivedAttentionObjects = new List<GridObject>();
        public bool IsInitialized = false;

        public void Clear()
        {
            IsInitialized = false;
            SortedObjects.Clear();
            PerceivedCompassObjects.Clear();
            PerceivedAttentionObjects.Clear();
        }
    }
}
