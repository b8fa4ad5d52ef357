/*
 * A grid actor that runs a per-step state machine. Each step, OnPrepareForStep pulls the dog back
 * inside its leash around HomeCell and clears references that only some states use. It also
 * records whether State changed since the last step. OnCalculateMainIntent then either uses
 * one-shot action overrides or runs the Execute method for the current State, and turns the up to
 * two Actions it gets into a GrabIntent or a DogMoveIntent. Execute methods may set State, and
 * that takes effect from the next step. OnAfterStep looks for thrown balls and starts fetching,
 * while Pet, GetTapOverrideIntent and OnGridUse handle player contact.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Serialization;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Dog
{
    public class DogObject : Actor
    {
        public const int SleepDuration = 30;
        public const int TurnsBeforeTired = 30;
        public const int StepsUntilBored = 15;
        public const int StepsUntilNotBored = 15;
        public const int PlayPatienceDuration = 10;
        public const int InterestedActorDesiredProximity = 2;
        public const int PlayDesiredDistance = 3;
        public const int BallReturnMaxDistance = 2;
        public const int InterestDuration = 5;
        public const float GrabDropProbability = 0.25f;
        public const float RandomRotationFrequency = 0.25f;
        public const float LeashDistance = 5;
        /// <summary>
        /// Each sleeping step removes 1/30 ≈ 0.033, so from the Tiredness of 1 set on entering
        /// TiredSleep the dog wakes after about 30 steps.
        /// </summary>
        public const float TirednessReductionRate = 1.0f / SleepDuration;
        /// <summary>
        /// BoredMoveRandomly starts Tiredness at 0 and adds 1/30 per step, so about 30 wandering
        /// steps reach 1 and switch to TiredSleep.
        /// </summary>
        public const float TirednessIncreaseRate = 1.0f / TurnsBeforeTired;
        /// <summary>
        /// Both boredom rates come to 1/15 ≈ 0.067 per step, so a full swing between 0 and 1 takes
        /// about 15 steps.
        /// </summary>
        public const float BoredomIncreaseRate = 1.0f / StepsUntilBored;
        public const float BoredomDecreaseRate = 1.0f / StepsUntilBored;
        /// <summary>
        /// 1/10 = 0.1 per step spent standing on PlayCell, so patience starting at 1 runs out after
        /// about 10 steps.
        /// </summary>
        public const float PlayPatienceDecreaseRate = 1.0f / PlayPatienceDuration;

        /// <summary>
        /// Chosen by GetActorOfInterest. While set, BoredMoveRandomly ignores this actor as a new
        /// interest, and clears it only once it leaves the grid or Boredom falls to 0.
        /// </summary>
        [JsonProperty] [Reference] public Actor ActorOfInterest;
        [JsonProperty] [Reference] public Actor PlayPartner;

        /// <summary>
        /// Set together by BallThrown. OnPrepareForStep nulls both in any state other than the two
        /// fetch states.
        /// </summary>
        [JsonProperty] [Reference] public HoldableObject FetchedBall;
        [JsonProperty] [Reference] public GridObject BallThrower;


        /// <summary>
        /// Centre of the leash. It is filled from Cell on first placement or preparation, and reset
        /// to Cell when no route home exists. Several methods read HomeCell.Value and rely on it
        /// having been filled by then.
        /// </summary>
        [JsonProperty] public Vec2Int? HomeCell;
        /// <summary>
        /// The cell the dog walks to while playing. Null means a new one must be searched for.
        /// </summary>
        [JsonProperty] public Vec2Int? PlayCell;
        /// <summary>
        /// Read by ExecuteForceMove. When ForceMoveWillRun is false, paths are followed one action
        /// per step.
        /// </summary>
        [JsonProperty] public Vec2Int ForceMoveTarget;

        [JsonProperty] public float Tiredness;
        [JsonProperty] public float Boredom;
        [JsonProperty] public float PlayPatience;
        [JsonProperty] public bool IsSleeping;
        [JsonProperty] public bool ForceMoveWillRun;
        [JsonProperty] public States State;
        /// <summary>
        /// State as seen by the previous OnPrepareForStep. It starts null, so the first step always
        /// counts as a transition.
        /// </summary>
        [JsonProperty] private States? oldState;
        
        
        /// <summary>
        /// One-shot actions for the next OnCalculateMainIntent. If either is set, both are used and
        /// then cleared, and an unset one becomes Wait because Wait is the enum's 0.
        /// </summary>
        public Actions? firstActionOverride;
        public Actions? secondActionOverride;
        /// <summary>
        /// True only on the first prepared step in a state. Execute methods use it to reset their
        /// counters on entry.
        /// </summary>
        public bool DidTransitionState;

        /// <summary>
        /// Built in the constructor as lambdas over this dog, so they read the current PlayPartner
        /// and HomeCell each time they are called.
        /// </summary>
        public CellCondition playCellCondition;
        public TraversalCheck dogTraversalCheck;
        /// <summary>
        /// The pair chosen by the last OnCalculateMainIntent.
        /// </summary>
        public Actions FirstAction;
        public Actions SecondAction;
        public List<Vec2Int> DebugPath;


        #region Enums

        /// <remarks>
        /// These states would ideally be handled with hierarchical state machines.
        /// </remarks>
        public enum States
        {
            /// <summary>
            /// Paths randomly around the area
            /// </summary>
            BoredMoveRandomly,

            /// <summary>
            /// Paths towards its play partner and randomly plays around them.
            /// </summary>
            Play,

            /// <summary>
            /// Stays still and lets the play partner pet it.
            /// </summary>
            BeingPet,

            /// <summary>
            /// Paths around the area to line up and look at the actor that interested it.
            /// </summary>
            Interested,

            /// <summary>
            /// Paths to the thrown ball
            /// </summary>
            FetchGetBall,

            /// <summary>
            /// Paths back to a non-held ball thrower, or throws the ball away,
            /// </summary>
            FetchReturnBall,

            /// <summary>
            /// Forcibly paths towards a specific position, typically to restore it near its walking zone.
            /// </summary>
            ForceMove,

            /// <summary>
            /// Ignores every other state, paths back to the home cell and goes to sleep. Reset by petting.
            /// </summary>
            TiredSleep,
        }

        public enum Actions
        {
            /// <summary>
            /// Wait is 0, so default and GetValueOrDefault results mean waiting.
            /// </summary>
            Wait = 0,
            MoveForward,
            TurnRight,
            TurnLeft,
            TurnAround,
            /// <summary>
            /// OnCalculateMainIntent turns Grab into a GrabIntent. The states use it both to pick
            /// things up and to put them down.
            /// </summary>
            Grab,
            Drop,
            Poop,
        }

        #endregion

        /// <summary>
        /// The first component is 1 while sleeping, otherwise 0. The second is always 0.
        /// </summary>
        public override (float, float) StateObservation => (IsSleeping ? 1 : 0, 0);

        public bool CanBePet
        {
            get
            {
                // Petting is refused while force-moving, already being pet, chasing a thrown ball,
                // or walking toward a chosen PlayCell. A dog in Play that stands on its PlayCell,
                // or has none yet, can be pet.
                if (State == States.ForceMove) return false;
                if (State == States.BeingPet) return false;
                if (State == States.FetchGetBall) return false;
                if (State == States.Play && PlayCell.HasValue && Cell != PlayCell) return false;

                return true;
            }
        }

        public DogObject()
        {
            // Accepts a cell at least 3 from the partner and strictly under 5 from home. For
            // example, partner distance 3 with home distance 4 passes, but home distance 5 fails
            // even though dogTraversalCheck still allows stepping there.
            playCellCondition = (grid, cell) =>
            {
                if (PlayPartner == null)
                {
                    AnimoLogger.LogWarning($"Play cell condition does not have play partner");
                    return false;
                }

                var playPartnerDistance = PlayPartner.Cell.DistanceTo(cell);
                var homeDistance = HomeCell.Value.DistanceTo(cell);

                return playPartnerDistance >= PlayDesiredDistance && homeDistance < LeashDistance;
            };

            dogTraversalCheck = (grid, from, to) =>
            {
                // Adds deep water and the leash radius (inclusive, up to 5) to the plain
                // CanWalkThrough rules. It is used for the dog's own chosen movement.
                if (grid.GetGroundMaterialAt(to) == GroundMaterials.DeepWater) return false;
                if (HomeCell.Value.DistanceTo(to) > LeashDistance) return false;
                if (!CanWalkThrough(grid, from, to)) return false;
                return true;
            };
        }

        #region Event handlers

        protected override void OnAddedToGrid(List<Intent> outIntents)
        {
            base.OnAddedToGrid(outIntents);

            // Only an unset home is filled, so a deserialized HomeCell is kept.
            HomeCell ??= Cell;
        }

        protected override void OnPrepareForStep()
        {
            base.OnPrepareForStep();

            HomeCell ??= Cell;

            // Leash enforcement, skipped while fetching or already force-moving. The route home
            // uses CanWalkThrough rather than dogTraversalCheck, because the latter rejects cells
            // beyond the leash and so could not lead a dog that is already outside it.
            if (State != States.FetchGetBall && State != States.FetchReturnBall && State != States.ForceMove &&
                Cell.DistanceTo(HomeCell.Value) > LeashDistance)
            {
                using var _ = PooledList<Vec2Int>.Acquire(out var path);
                AStar.GetPathTo(Grid, Cell, HomeCell.Value, path, 8, CanWalkThrough);
                
                // No route home: the leash is re-centred on the current cell and the dog sleeps
                // there instead of staying stranded.
                if (path.Count <= 0)
                {
                    HomeCell = Cell;
                    State = States.TiredSleep;
                }
                else
                {
                    ForceMoveWillRun = true;
                    ForceMoveTarget = HomeCell.Value;
                    State = States.ForceMove;
                }
            }

            // Fetch and play references are dropped once the dog is in another state, so a later
            // fetch or play never reuses stale targets.
            if (State != States.FetchGetBall && State != States.FetchReturnBall)
            {
                BallThrower = null;
                FetchedBall = null;
            }

            if (State != States.Play && State != States.BeingPet) PlayPartner = null;

            // This runs after the leash check, so a state forced above already counts as a
            // transition on this step.
            if (State == oldState)
            {
                DidTransitionState = false;
            }
            else
            {
                oldState = State;
                DidTransitionState = true;
            }
        }

        public override void OnAfterStep()
        {
            base.OnAfterStep();
            // Destroyed during the step, it has no grid to watch.
            if (WasDestroyedOrTransformed) return;

            foreach (var intent in Grid.SimulationRunner.Intents)
            {
                // Only projectile intents whose source is a ball still on the grid are considered.
                // Every intent of the step is scanned, so if several balls qualify, the last one
                // handled wins.
                if (intent is ProjectileIntent { Source: { WasDestroyedOrTransformed: false, TypeId: TypeIds.Ball } } projectileIntent)
                {
                    if (projectileIntent.Source is HoldableObject ball)
                    {
                        // A ball is ignored only when both the first point of its flight and its
                        // current cell lie beyond the leash.
                        if (HomeCell.Value.DistanceTo(projectileIntent.Path[0].Position.XZ) > LeashDistance && HomeCell.Value.DistanceTo(ball.Cell) > LeashDistance)
                        {
                            continue;
                        }

                        using var _ = PooledList<Vec2Int>.Acquire(out var path);
                        // The dog must be able to reach the ball's cell under plain walking rules,
                        // or the throw is ignored.
                        var canGetTo = AStar.GetPathTo(Grid, Cell, ball.Cell, path, 10, CanWalkThrough);
                        if (!canGetTo) continue;

                        // The first Actor among the causers becomes the thrower. With no Actor
                        // causer, no fetch starts. BallThrown switches state whatever the dog was
                        // doing.
                        foreach (var c in projectileIntent.Causers)
                        {
                            if (c is Actor actorCauser)
                            {
                                BallThrown(ball, actorCauser);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A dog that cannot be pet gives no override. A sleeping one wakes and wanders. Otherwise
        /// it only turns toward the tapping actor's exact position.
        /// </summary>
        public override Intent GetTapOverrideIntent(Actor actor)
        {
            if (!CanBePet)
                return null;

            if (IsSleeping)
            {
                IsSleeping = false;
                State = States.BoredMoveRandomly;
                return LeaseIntent<DogMoveIntent>();
            }

            var localPos = Transform.GetRelativePosition(actor.Transform.Position);
            var deltaDir = localPos.XZ;
            var firstAction = DeltaToAction(deltaDir);

            // Forward is replaced by Wait, so a tap can turn the dog but never walk it forward.
            if (firstAction == Actions.MoveForward)
            {
                firstAction = Actions.Wait;
            }

            var result = LeaseIntent<DogMoveIntent>();
            result.FirstAction = firstAction;
            return result;
        }

        protected override UseIntent OnGridUse(CharacterObject user)
        {
            // Petting needs a pettable dog facing the user. A sleeping dog is woken instead, and
            // the user gets an ordinary tap.
            if (!CanBePet) return LeaseIntent<Flower.TapIntent>(user);
            if (!user.AreFaceToFace(this)) return LeaseIntent<Flower.TapIntent>(user);
            if (!IsSleeping) return LeaseIntent<PetDogIntent>(user);

            IsSleeping = false;
            State = States.BoredMoveRandomly;
            return LeaseIntent<Flower.TapIntent>(user);
        }

        protected override Intent OnCalculateMainIntent()
        {
            // Overrides bypass the state machine for one step, so State and its counters do not
            // advance on that step.
            if (firstActionOverride != null || secondActionOverride != null)
            {
                FirstAction = firstActionOverride.GetValueOrDefault();
                SecondAction = secondActionOverride.GetValueOrDefault();
                firstActionOverride = null;
                secondActionOverride = null;
            }
            else
            {
                (FirstAction, SecondAction) = State switch
                {
                    States.BeingPet => ExecuteBeingPet(),
                    States.BoredMoveRandomly => ExecuteBoredMoveRandomly(),
                    States.Interested => ExecuteInterested(),
                    States.FetchGetBall => ExecuteFetchGetBall(),
                    States.FetchReturnBall => ExecuteFetchReturnBall(),
                    States.ForceMove => ExecuteForceMove(),
                    States.Play => ExecutePlay(),
                    States.TiredSleep => ExecuteTiredSleep(),
                    _ => throw new Exception()
                };
            }

            // The second action is dropped when grabbing.
            if (FirstAction == Actions.Grab) return LeaseIntent<GrabIntent>();

            var result = LeaseIntent<DogMoveIntent>();
            result.FirstAction = FirstAction;
            result.SecondAction = SecondAction;
            return result;
        }

        #endregion

        #region State execution

        private (Actions, Actions) ExecuteTiredSleep()
        {
            // On entry the dog is fully tired and still awake, so it first walks home and only
            // then sleeps.
            if (DidTransitionState)
            {
                Tiredness = 1;
                IsSleeping = false;
            }

            // Boredom is not clamped here, so it can drop below 0 during a long sleep.
            Boredom -= BoredomDecreaseRate;

            if (IsSleeping)
            {
                Tiredness -= TirednessReductionRate;
                // Sleeping steps only count down. For example, from 1 it takes about 30 steps at
                // 1/30 to reach 0 and wander again.
                if (Tiredness.IsLessThanOrApproxEqualTo(0)) State = States.BoredMoveRandomly;
                return (Actions.Wait, Actions.Wait);
            }

            // A held object is put down first, but only at a placeable cell inside the leash.
            if (HeldObject != null && Grid.CanPlace(HeldObject, Cell) && Cell.DistanceTo(HomeCell.Value) <= LeashDistance)
                return (Actions.Grab, Actions.Wait);

            {
                using var _ = PooledList<Vec2Int>.Acquire(out var path);
                AStar.GetPathTo(Grid, Cell, HomeCell!.Value, path, 8, dogTraversalCheck);

                // An empty path means the dog stops walking and falls asleep where it is, whether
                // it is home or cannot find the way.
                if (path.Count <= 0)
                {
                    IsSleeping = true;
                    return (Actions.Wait, Actions.Wait);
                }

                // Walking home is forced to one action per step.
                return GetActionsForPath(path, true);
            }
        }

        private (Actions, Actions) ExecuteBoredMoveRandomly()
        {
            if (DidTransitionState)
            {
                IsSleeping = false;
                Tiredness = 0;
            }

            Tiredness += TirednessIncreaseRate;
            Boredom -= BoredomDecreaseRate;
            Boredom = MathHelpers.Clamp(Boredom, 0f, 1f);

            // A quarter of the time the forward check is skipped, so the dog picks a random open
            // direction, which may still include forward.
            var ignoreObstalces = Grid.Random.NextDouble() < RandomRotationFrequency;

            var interactableObjectInCell = Grid.GetObjectAt<HoldableObject>(Cell) != null;
            var shouldPutDownObject = HeldObject != null && Grid.CanPlace(HeldObject, Cell);

            Actions action;
            // With a held object to place or a holdable object underfoot, Grab is chosen with
            // probability 0.25.
            if (((shouldPutDownObject || interactableObjectInCell) && Grid.Random.NextDouble() < GrabDropProbability))
                action = Actions.Grab;
            else if (!ignoreObstalces && dogTraversalCheck(Grid, Cell, Transform.FrontCell))
                action = Actions.MoveForward;
            else
            {
                using (var pooledList = PooledList<Actions>.Acquire())
                {
                    if (dogTraversalCheck(Grid, Cell, Transform.LeftCell)) pooledList.List.Add(Actions.TurnLeft);
                    if (dogTraversalCheck(Grid, Cell, Transform.RightCell)) pooledList.List.Add(Actions.TurnRight);
                    if (dogTraversalCheck(Grid, Cell, Transform.BackCell)) pooledList.List.Add(Actions.TurnAround);
                    if (dogTraversalCheck(Grid, Cell, Transform.FrontCell)) pooledList.List.Add(Actions.MoveForward);

                    // If no direction is open and Pick yields no value, the action becomes Wait.
                    action = RandomUtils.Pick(pooledList.List).GetValueOrDefault();
                }
            }

            // State changes here apply from the next step. The action chosen above still runs on
            // this one.
            if (Tiredness.IsGreaterThanOrApproxEqualTo(1.0f))
                State = States.TiredSleep;

            if (ActorOfInterest?.IsOnGrid != true || Boredom.IsLessThanOrApproxEqualTo(0))
                ActorOfInterest = null;

            // The current interest is excluded, so only a different actor can start the Interested
            // state.
            var potentialActorOfInterest = GetActorOfInterest(ActorOfInterest, true);
            if (potentialActorOfInterest != null)
            {
                ActorOfInterest = potentialActorOfInterest;
                Boredom = 0;
                State = States.Interested;
            }

            return (action, Actions.Wait);
        }

        /// <summary>
        /// Follows the interest, stopping within 2 cells and turning to face it. Boredom rises
        /// every step, so this state ends after roughly 15 steps.
        /// </summary>
        private (Actions, Actions) ExecuteInterested()
        {
            if (DidTransitionState)
            {
                Boredom = 0;
            }

            // The current actor is kept unless a strictly higher priority actor appears, or
            // neither it nor any other qualifies.
            var potentialActorOfInterest = GetActorOfInterest(ActorOfInterest, false);
            if (potentialActorOfInterest == null)
            {
                State = States.BoredMoveRandomly;
                return (Actions.Wait, Actions.Wait);
            }

            ActorOfInterest = potentialActorOfInterest;
            Boredom += BoredomIncreaseRate;

            if (Cell.DistanceTo(ActorOfInterest.Cell) > InterestedActorDesiredProximity)
            {
                // walk to the actor of interest
                using var _ = PooledList<Vec2Int>.Acquire(out var path);
                AStar.GetPathTo(Grid, Cell, ActorOfInterest.Cell, path, 8, dogTraversalCheck);

                return GetActionsForPath(path, false);
            }
            else
            {
                var lookAtActions = GetLookAtActions(ActorOfInterest);

                // Boredom is checked only when close. For example, arriving after 10 steps (about
                // 0.67) leaves about 5 more steps of looking.
                if (Boredom.IsGreaterThanOrApproxEqualTo(1)) State = States.BoredMoveRandomly;

                return lookAtActions;
            }
        }
        
        /// <summary>
        /// Being pet lasts a single waiting step, then Play starts with no PlayCell, so a new one
        /// is searched for.
        /// </summary>
        private (Actions, Actions) ExecuteBeingPet()
        {
            State = States.Play;
            Boredom = 0;
            PlayCell = null;

            return (Actions.Wait, Actions.Wait);
        }

        private (Actions, Actions) ExecutePlay()
        {
            // Play ends when the partner leaves the grid or is more than 5 from the dog.
            if (PlayPartner?.IsOnGrid != true || PlayPartner.Cell.DistanceTo(Cell) > LeashDistance)
            {
                State = States.BoredMoveRandomly;
                return (Actions.Wait, Actions.Wait);
            }

            if (DidTransitionState)
            {
                PlayCell = null;
                PlayPatience = 1;
            }

            using var _ = PooledList<Vec2Int>.Acquire(out var path);

            // Standing on PlayCell, the dog faces its partner while patience drains. For example,
            // 10 steps at 0.1 reach 0. Boredom set to 1 then keeps the partner as ActorOfInterest
            // until it decays in BoredMoveRandomly.
            if (PlayCell != null && PlayCell == Cell)
            {
                PlayPatience -= PlayPatienceDecreaseRate;
                if (PlayPatience.IsLessThanOrApproxEqualTo(0))
                {
                    Boredom = 1;
                    State = States.BoredMoveRandomly;
                    return GetLookAtActions(PlayPartner);
                }

                return GetLookAtActions(PlayPartner);
            }
            else if (PlayCell != null && !AStar.GetPathTo(Grid, Cell, PlayCell.Value, path, 8, dogTraversalCheck))
            {
                PlayCell = null;
                path.Clear();
            }


            if (PlayCell == null)
            {
                path.Clear();
                // Gathers reachable cells that meet playCellCondition and picks one at random. The
                // path is cleared afterwards so the route is computed below.
                var numCells = BreadthSearch.GetAccessibleCells(Grid, Cell, 10, path, 8, playCellCondition, dogTraversalCheck);

                if (numCells > 0)
                {
                    PlayCell = RandomUtils.Pick(path);
                    path.Clear();
                }
                else
                {
                    path.Clear();
                    // With no valid play cell, the dog runs home through plain walking rules, or
                    // wanders if home is unreachable.
                    AStar.GetPathTo(Grid, Cell, HomeCell.Value, path, 8, CanWalkThrough);
                    if (path.Count > 0)
                    {
                        State = States.ForceMove;
                        ForceMoveTarget = HomeCell.Value;
                        ForceMoveWillRun = true;
                        return GetActionsForPath(path, false);
                    }
                    else
                    {
                        State = States.BoredMoveRandomly;
                        return (Actions.Wait, Actions.Wait);
                    }
                }
            }


            // Only a route kept from the reachability check above is non-empty here.
            if (path.Count > 0)
            {
                return GetActionsForPath(path, false);
            }

            AStar.GetPathTo(Grid, Cell, PlayCell.Value, path, 8, dogTraversalCheck);
            return GetActionsForPath(path, false);
        }

        private (Actions, Actions) ExecuteForceMove()
        {
            // Force-moves end on the target cell, or as soon as no route remains.
            if (Cell == ForceMoveTarget)
            {
                State = States.BoredMoveRandomly;
                return (Actions.Wait, Actions.Wait);
            }

            using var _ = PooledList<Vec2Int>.Acquire(out var path);
            // This path search passes PlayPatienceDuration where the other searches in this class
            // pass 8.
            AStar.GetPathTo(Grid, Cell, ForceMoveTarget, path, 
                PlayPatienceDuration, CanWalkThrough);
            if (path.Count < 1)
            {
                State = States.BoredMoveRandomly;
                return (Actions.Wait, Actions.Wait);
            }

            // Walking (willRun false) limits the dog to one action per step.
            return GetActionsForPath(path, !ForceMoveWillRun);
        }

        private (Actions, Actions) ExecuteFetchReturnBall()
        {
            using var _ = PooledList<Vec2Int>.Acquire(out var path);

            // A thrower that is gone sends the dog to sleep. One outside the leash makes it
            // wander, and OnPrepareForStep then drops both fetch references.
            if (BallThrower?.IsOnGrid != true)
            {
                State = States.TiredSleep;
                return (Actions.Wait, Actions.Wait);
            }

            if (HomeCell.Value.DistanceTo(BallThrower.Cell) > LeashDistance)
            {
                State = States.BoredMoveRandomly;
                return (Actions.Wait, Actions.Wait);
            }

            AStar.GetPathTo(Grid, Cell, BallThrower.Cell, path, 8, CanWalkThrough);

            // When the thrower cannot be reached, Grab puts the ball down and the dog wanders.
            if (path.Count < 1)
            {
                State = States.BoredMoveRandomly;
                return (Actions.Grab, Actions.Wait);
            }

            return GetActionsForPath(path, false);
        }

        private (Actions, Actions) ExecuteFetchGetBall()
        {
            using var _ = PooledList<Vec2Int>.Acquire(out var path);

            if (FetchedBall?.IsOnGrid != true)
            {
                State = States.BoredMoveRandomly;
                return (Actions.Wait, Actions.Wait);
            }

            // Reaching the ball's cell grabs it and switches to returning it.
            if (Cell == FetchedBall.Cell)
            {
                State = States.FetchReturnBall;
                return (Actions.Grab, Actions.Wait);
            }

            AStar.GetPathTo(Grid, Cell, FetchedBall.Cell, path, 8, CanWalkThrough);

            if (path.Count < 1)
            {
                State = States.BoredMoveRandomly;
                return (Actions.Wait, Actions.Wait);
            }

            return GetActionsForPath(path, false);
        }

        #endregion

        #region Misc helpers

        /// <summary>
        /// Sets fetch state directly from any state, including while asleep.
        /// </summary>
        public void BallThrown(HoldableObject ball, GridObject causer)
        {
            State = States.FetchGetBall;
            FetchedBall = ball;
            BallThrower = causer;
        }

        /// <summary>
        /// Returns false and changes nothing when CanBePet is false. Otherwise the petter becomes
        /// both play partner and interest.
        /// </summary>
        public bool Pet(Actor petter)
        {
            if (!CanBePet)
                return false;
            State = States.BeingPet;
            PlayPartner = petter;
            ActorOfInterest = petter;
            return true;
        }

        /// <summary>
        /// Public entry for force-moving. The leash check in OnPrepareForStep does not override
        /// this state.
        /// </summary>
        public void ForceMove(Vec2Int target, bool willRun)
        {
            State = States.ForceMove;
            ForceMoveWillRun = willRun;
            ForceMoveTarget = target;
        }

        private (Actions, Actions) GetLookAtActions(GridObject target)
        {
            // Uses the target's cell reduced to a unit direction. Forward becomes Wait, so only
            // turns result. For example, a target behind gives TurnAround.
            var localPos = Transform.GetRelativePosition(target.Cell);
            var deltaDir = localPos.XZ.ToUnitDirection();
            var firstAction = DeltaToAction(deltaDir);

            if (firstAction == Actions.MoveForward)
            {
                firstAction = Actions.Wait;
            }

            return (firstAction, Actions.Wait);
        }

        /// <summary>
        /// Scans cells within the leash radius of HomeCell, not of the dog, for the highest
        /// priority actor. The current interest is skipped in the scan and is the starting
        /// candidate only when it is not ignored and is within the leash of home. Replacement needs
        /// a strictly higher priority: a character (10) displaces a non-character (5) but not the
        /// reverse, and ties keep the candidate found first.
        /// </summary>
        private Actor GetActorOfInterest(Actor currentActorOfInterest, bool ignoreCurrentActorOfInterest)
        {
            var currentTooFarAway = false;
            if (currentActorOfInterest != null)
                currentTooFarAway = currentActorOfInterest.Cell.DistanceTo(HomeCell!.Value) > LeashDistance;

            var highestPriorityActorOfInterest = ignoreCurrentActorOfInterest || currentTooFarAway
                ? null
                : currentActorOfInterest;
            var highestPriority = InterestPriority(highestPriorityActorOfInterest);

            foreach (var offset in GridUtils.IterateByDistance(LeashDistance))
            {
                var actor = Grid.GetObjectAt<Actor>(HomeCell!.Value + offset);
                if (actor == this) continue;
                if (actor == currentActorOfInterest) continue;

                var priority = InterestPriority(actor);
                if (priority != null && (highestPriority == null || priority > highestPriority))
                {
                    highestPriorityActorOfInterest = actor;
                    highestPriority = priority!.Value;
                }
            }

            return highestPriorityActorOfInterest;
        }

        /// <summary>
        /// Characters with ForceHeuristicBehaviour never interest the dog. Other characters outrank
        /// all other actors.
        /// </summary>
        private static float? InterestPriority(Actor actor) => actor switch
        {
            null => null,
            CharacterObject { ForceHeuristicBehaviour: true } => null,
            CharacterObject => PlayPatienceDuration,
            _ => InterestDuration
        };


        /// <summary>
        /// The first action aims at path[0]. The second simulates the first action on a copy of the
        /// transform and aims at path[1]. For example, facing +z with path[0] straight ahead gives
        /// MoveForward, then path[1] to the right of the new cell gives TurnRight. With forceWalk,
        /// or fewer than two entries, the second action is Wait.
        /// </summary>
        private (Actions, Actions) GetActionsForPath(List<Vec2Int> path, bool forceWalk)
        {
            if (path.Count <= 0) return (Actions.Wait, Actions.Wait);


            var firstDelta = Transform.GetRelativePosition(path[0]);
            var firstMove = DeltaToAction(firstDelta);

            var secondMove = path.Count >= 2 && !forceWalk
                ? DeltaToAction(GetTransformAfterAction(firstMove, Transform).GetRelativePosition(path[1]))
                : Actions.Wait;


            return (firstMove, secondMove);
        }

        /// <summary>
        /// Only the five actions DeltaToAction can return are handled, and any other action throws.
        /// </summary>
        private static GridTransform GetTransformAfterAction(Actions firstMove, GridTransform transform)
        {
            return firstMove switch
            {
                Actions.Wait => transform,
                Actions.MoveForward => transform.WithPosition(transform.Position + transform.Forward),
                Actions.TurnRight => transform.WithDirection((Vec2Int)transform.Direction.GetAbsoluteDirection(Directions.Right)),
                Actions.TurnLeft => transform.WithDirection((Vec2Int)transform.Direction.GetAbsoluteDirection(Directions.Left)),
                Actions.TurnAround => transform.WithDirection((Vec2Int)transform.Direction.GetAbsoluteDirection(Directions.Back)),
                _ => throw new ArgumentOutOfRangeException()
            };
        }


        /// <summary>
        /// Forward or backward offset takes priority over sideways. For example, (x 2, z 1) gives
        /// MoveForward, (x -1, z 0) gives TurnLeft, a diagonal behind gives TurnAround, and (0, 0)
        /// gives Wait.
        /// </summary>
        private static Actions DeltaToAction(Vec3Int delta)
        {
            var (x, _, z) = delta;
            return z switch
            {
                > 0 => Actions.MoveForward,
                < 0 => Actions.TurnAround,
                _ => x switch
                {
                    > 0 => Actions.TurnRight,
                    < 0 => Actions.TurnLeft,
                    _ => Actions.Wait
                }
            };
        }

        /// <summary>
        /// Allows only single orthogonal steps into in-range cells. The dog can climb at most one
        /// height unit and drop any amount, so 2 to 3 passes, 2 to 4 fails and 5 to 1 passes. The
        /// target must also hold no object that cannot overlap a Dog.
        /// </summary>
        public static bool CanWalkThrough(VoxelGrid grid, Vec2Int fromCell, Vec2Int toCell)
        {
            if (!grid.IsInRange(toCell)) return false;

            var deltaManhattan = Vec2Int.ManhattanDistance(fromCell, toCell);
            if (deltaManhattan != 1)
                return false;

            var currentHeight = grid.GetSurfaceHeight(fromCell);
            var targetHeight = grid.GetSurfaceHeight(toCell);

            if (targetHeight > currentHeight + 1)
                return false;

            var occupant = grid.GetObjectAt(toCell, it => !it.Info.CanOverlap(TypeIds.Dog));
            if (occupant != null)
                return false;

            return true;
        }

        /// <summary>
        /// Returns false while the dog is not on a grid.
        /// </summary>
        public override bool CanWalkForward() => Grid != null && CanWalkThrough(Grid, Cell, Transform.FrontCell);

        #endregion
    }
}
