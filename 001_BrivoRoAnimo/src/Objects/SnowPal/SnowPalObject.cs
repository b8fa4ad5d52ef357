/*
 * A grid actor that picks one action each turn from a five-state machine (wander, attack, force
 * move, tired sleep, flee) and turns it into a leased intent. OnPrepareForStep runs its
 * bookkeeping first: it forces inert or snowball-spawned pals to sleep, pulls a pal that is beyond
 * the leash back toward HomeCell, clears flags that don't belong to the current state, and sets
 * DidTransitionState. OnCalculateMainIntent then dispatches to the Execute method for the current
 * state. That method returns an Actions value and may set State for later turns. The cell
 * conditions and the traversal check built in the constructor capture this instance, so breadth
 * searches and A* paths stay within LeashDistance of HomeCell. OnEffect counts hits, and on the
 * last one it replaces the pal with at most two large snowballs.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.LargeSnowball;
using BrivoRo.Animo.Objects.SmallSnowball;
using BrivoRo.Animo.Serialization;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.SnowPal
{
	public class SnowPalObject : Actor
	{
		public const int MaxHits = 3;
		/// <summary>
		/// Together with TirednessIncreaseRate: 30 increments of 1/30 bring Tiredness from 0 to 1,
		/// which sends the pal to TiredSleep.
		/// </summary>
		public const int TurnsWanderingBeforeTired = 30;
		/// <summary>
		/// Three turns that each see a still target add 1/3 to Alertness and reach the wake-up
		/// threshold of 1.
		/// </summary>
		public const int TurnsUntilAlert = 3;

		/// <summary>
		/// Also used as the number of cells scanned: GetCharacterInDirection checks offsets 1
		/// through 5.
		/// </summary>
		public const float ThrowDistance = 5.0f;
		public const float AttackDistance = 2f;
		public const float MinFleeDistance = 3f;
		/// <summary>
		/// Measured from HomeCell by the traversal check, the attack and flee cell conditions, the
		/// proximity scan and the pull-back in OnPrepareForStep.
		/// </summary>
		public const float LeashDistance = 5f; // don't go further from home 

		public const float MaxSleepDistance = 3.0f;

		/// <summary>
		/// Compared against Grid.Random.NextDouble() on every wander turn, so about half of those
		/// turns pick a random valid direction instead of walking straight.
		/// </summary>
		public const float RandomRotationProb = 0.5f; // 0-1, higher increases randomness
		public const float TirednessIncreaseRate = (float)1 / TurnsWanderingBeforeTired;
		public const float AlertnessIncreaseRate = (float)1 / TurnsUntilAlert;

		/// <summary>
		/// Two flags exposed as 0/1 values: sleeping first, aiming second.
		/// </summary>
		public override (float, float) StateObservation => (IsSleeping ? 1 : 0, IsAiming ? 1 : 0);

		/// <summary>
		/// Set only when ExecuteAttack throws at a character still in sight; OnPrepareForStep
		/// clears it whenever the state is not Flee.
		/// </summary>
		[JsonProperty, Reference]
		private CharacterObject FleeCharacter;
		/// <summary>
		/// Every cell condition, the traversal check and the proximity scan read .Value, so this
		/// must be set before any of them run. OnAddedToGrid and OnPrepareForStep fill it from the
		/// current cell when it is null.
		/// </summary>
		[JsonProperty]
		public Vec2Int? HomeCell;
		[JsonProperty]
		public Vec2Int ForceMoveCell;
		/// <summary>
		/// Once true, each add and step puts the pal back to TiredSleep with IsSleeping set. Taps
		/// are disabled, and hits no longer switch it to Attack.
		/// </summary>
		[JsonProperty]
		public bool IsInert;
		[JsonProperty]
		public bool IsSleeping;
		[JsonProperty]
		public bool IsAiming;
		[JsonProperty]
		public int HitCount;
		[JsonProperty]
		public float Tiredness;
		[JsonProperty]
		public float Alertness;
		[JsonProperty]
		public States State;
		/// <summary>
		/// Nullable, so the first step after creation always counts as a state transition.
		/// </summary>
		[JsonProperty]
		private States? oldState;

		/// <summary>
		/// Not serialized. It is recomputed in every OnPrepareForStep and read by the Execute
		/// methods to run their entry logic once.
		/// </summary>
		public bool DidTransitionState;
		public bool WasCreatedBySnowballsThisTurn;
		/// <summary>
		/// Consumed by one OnCalculateMainIntent call, which bypasses the state machine for that
		/// turn.
		/// </summary>
		public Actions? ActionOverride;
		public Actions Action;

		/// <summary>
		/// Built in the constructor rather than as static members because each lambda reads this
		/// instance's HomeCell and FleeCharacter.
		/// </summary>
		public CellCondition snowPalAttackCellCondition;
		public CellCondition snowPalFleeCellCondition;
		public CellCondition snowPalSleepCellCondition;
		public TraversalCheck snowPalTraversalCheck;

		public enum Actions
		{
			Wait,
			MoveForward,
			TurnRight,
			TurnLeft,
			TurnAround,
			ThrowSnowball,
			SpawnSnowball
		}

		public enum States
		{
			Wander,
			Attack,
			ForceMove,
			TiredSleep,
			Flee
		}

		public SnowPalObject()
		{
			snowPalSleepCellCondition = (grid, cell) =>
			{
				// A sleep cell must lie within MaxSleepDistance of home and hold no object other
				// than this pal.
				if (!MathHelpers.IsLessThanOrApproxEqualTo(HomeCell.Value.DistanceTo(cell), MaxSleepDistance)) return false;
				if (grid.GetObjectAt(cell, o => o != this) != null) return false;
				return true;
			};
			snowPalAttackCellCondition = (grid, cell) =>
			{
				// The result is false when the grid has no characters, so with no one to attack
				// the breadth search finds no cell.
				foreach (CharacterObject character in Grid.Characters)
				{
					var distToHome = HomeCell.Value.DistanceTo(cell);
					if (distToHome > LeashDistance) return false;

					var diff = (cell - character.Cell);
					if (!diff.IsAxisAligned) continue;

					var dist = diff.Magnitude;
					// A cell qualifies only when it is exactly two cells from a character in a
					// straight line. For a character at (4,0), cell (2,0) gives diff (2,0), which
					// is axis-aligned with magnitude 2 and passes. Cell (3,1) fails because its
					// diff is not axis-aligned.
					if (!MathHelpers.IsApprox(dist, AttackDistance)) continue;

					return true;
				}

				return false;
			};
			snowPalFleeCellCondition = (grid, cell) =>
			{
				// When no flee target is set, every cell is accepted after the warning.
				if (FleeCharacter == null)
				{
					AnimoLogger.LogWarning("Flee cell condition does not have AttackTarget");
					return true;
				}
				var distToHome = HomeCell.Value.DistanceTo(cell);
				if (distToHome > LeashDistance) return false;

				var diff = (cell - FleeCharacter.Cell);
				// A flee cell must be off the character's row and column and at least
				// MinFleeDistance away from it.
				if (diff.IsAxisAligned) return false;

				var dist = diff.Magnitude;
				if (dist < MinFleeDistance) return false;

				return true;
			};
			snowPalTraversalCheck = (grid, from, to) =>
			{
				// Adds the leash limit on top of the plain walkability rules in CanWalkThrough.
				if (HomeCell.Value.DistanceTo(to) > LeashDistance) return false;

				if (!CanWalkThrough(grid, from, to)) return false;

				return true;
			};
		}

		protected override void OnAddedToGrid(List<Intent> outIntents)
		{
			base.OnAddedToGrid(outIntents);

			// A pal formed from snowballs, or one restored as inert, starts asleep and stays inert
			// from then on.
			if (WasCreatedBySnowballsThisTurn || IsInert)
			{
				State = States.TiredSleep;
				IsSleeping = true;
				IsInert = true;
			}

			// If this was set up by the grid initializer during the scenario, then this
			//    should be its spawn point
			if (HomeCell == null) HomeCell = Cell;
		}

		/// <summary>
		/// Returns null while inert, so tapping has no override.
		/// </summary>
		public override Intent GetTapOverrideIntent(Actor actor)
		{
			// Disable taps while inert
			if (IsInert) return null;

			// Otherwise use base tapping logic
			return base.GetTapOverrideIntent(actor);
		}

		protected override void OnPrepareForStep()
		{
			base.OnPrepareForStep();

			// If we spawn this step via snowball addition, reset state properly to prevent
			//    odd texture state overrides
			if (WasCreatedBySnowballsThisTurn || IsInert)
			{
				// Repeated here because the pal may become inert after it was added to the grid.
				State = States.TiredSleep;
				IsInert = true;
				IsSleeping = true;
			}

			if (HomeCell == null) HomeCell = Cell;

			// The pull-back path uses CanWalkThrough rather than snowPalTraversalCheck, because
			// the leash check would reject the out-of-leash cells the pal must walk through.
			// ForceMove is exempt so that a move ordered through ForceMoveToCell is not
			// overridden.
			if (State != States.ForceMove && Cell.DistanceTo(HomeCell.Value) > LeashDistance)
			{
				using (PooledList<Vec2Int>.Acquire(out var path))
				{
					AStar.GetPathTo(Grid, Cell, HomeCell.Value, path, check: CanWalkThrough);
					if (path.Count <= 0)
					{
						// We can't get home, so update our home step to make this
						// position the new home. We need to do this, since otherwise
						// in the sleep state, snappals will just proc when sleeping
						HomeCell = Cell;
						// The new home is within the leash by definition, so this pull-back does
						// not run again next step.
						State = States.TiredSleep;
					}
					else
					{
						ForceMoveCell = HomeCell.Value;
						State = States.ForceMove;
					}
				}
			}

			// These flags are valid only in their own state, so switching states clears them here
			// before the Execute method runs.
			if (State != States.TiredSleep) IsSleeping = false;
			if (State != States.Attack) IsAiming = false;
			if (State != States.Flee) FleeCharacter = null;

			// Evaluated after the pull-back, so a switch to ForceMove or TiredSleep made above
			// counts as a transition in this same step.
			if (State == oldState) DidTransitionState = false;
			else
			{
				oldState = State;
				DidTransitionState = true;
			}
		}

		public override bool OnEffect(Effects effect, GridObject source,
			List<Intent> outIntents)
		{
			// Only slashes, smacks and projectile hits count. Every other effect goes straight to
			// the base handler.
			if (effect != Effects.Slash && effect != Effects.Smack &&
			    effect != Effects.HitByProjectile) return base.OnEffect(effect, source, outIntents);

			// Inert pals still count hits but stay asleep instead of retaliating.
			if (!IsInert)
			{
				Tiredness = 0f;
				State = States.Attack;
			}

			// The hurt intent is emitted on every hit, including the one that breaks the pal. With
			// MaxHits of 3, the third hit makes HitCount 3, which is no longer below 3, so the pal
			// breaks up.
			HitCount++;

			var hurtIntent = LeaseIntent<OnSnowPalHurtIntent>();
			outIntents.Add(hurtIntent);

			// SnowPals only die after 3 hits, which are tracked here
			if (HitCount < MaxHits) return base.OnEffect(effect, source, outIntents);

			// Create snowballs on all adjacent cells (2 max)

			var cell = Cell;
			// Cell and Grid are read into locals before Destroy, and only these locals are used
			// afterward.
			var grid = Grid;

			Destroy(outIntents);

			using (PooledList<Vec2Int>.Acquire(out var cellsToCreateSnowballsOn))
			{
				// The pal's own cell is tried first. If it is placeable, at most one adjacent cell
				// is added; if not, up to two adjacent cells are added.
				if (grid.CanPlace(TypeIds.LargeSnowball, cell))
					cellsToCreateSnowballsOn.Add(cell);

				foreach (var adjacentCellOffset in Vec2Int.AdjacentDirections)
				{
					var adjacentCell = cell + adjacentCellOffset;
					if (!grid.CanPlace(TypeIds.LargeSnowball, adjacentCell)) continue;

					// This check comes after the CanPlace test, so the loop ends at the first
					// placeable adjacent cell found once two cells are already listed.
					if (cellsToCreateSnowballsOn.Count >= 2) break;

					cellsToCreateSnowballsOn.Add(adjacentCell);
				}

				foreach (var snowballCell in cellsToCreateSnowballsOn)
				{
					var largeSnowball = new LargeSnowballObject();
					// The result of TryAddToGrid is not checked, so a failed placement simply
					// produces one fewer snowball.
					largeSnowball.TryAddToGrid(grid, snowballCell, true, outIntents);
				}

				// Broken up, it has no grid left to be pushed or slashed on.
				return true;
			}
		}

		/// <summary>
		/// Any held small snowball is destroyed on the origin grid along with the pal.
		/// </summary>
		public override void OnDestroyed(VoxelGrid originGrid, List<Intent> outIntents)
		{
			HeldObject?.Destroy(outIntents, originGrid);

			base.OnDestroyed(originGrid, outIntents);
		}

		/// <summary>
		/// A null object yields a null TypeId, which fails this test, so only non-null small
		/// snowballs reach the base check.
		/// </summary>
		public override bool CanGrab(HoldableObject holdableObject, bool ignoreAlreadyHeld = false)
		{
			if (holdableObject?.TypeId != TypeIds.SmallSnowball)
				return false;

			return base.CanGrab(holdableObject, ignoreAlreadyHeld);
		}

		protected override Intent OnCalculateMainIntent()
		{
			// The first turn after being formed from snowballs is always a wait. Clearing the flag
			// here ends the forced sleep reset in OnPrepareForStep.
			if (WasCreatedBySnowballsThisTurn)
			{
				WasCreatedBySnowballsThisTurn = false;
				return LeaseIntent<WaitIntent>();
			}

			if (ActionOverride != null)
			{
				Action = ActionOverride.Value;
				ActionOverride = null;
			}
			else
			{
				// The Execute methods may change State as they run, but the action they return is
				// still used this turn. The new state takes effect from the next step.
				Action = State switch
				{
					States.ForceMove => ExecuteForceMove(),
					States.Wander => ExecuteWander(),
					States.TiredSleep => ExecuteTiredSleep(),
					States.Attack => ExecuteAttack(),
					States.Flee => ExecuteFlee(),
					_ => throw new Exception()
				};
			}

			return GetIntentForAction(Action);
		}

		/// <summary>
		/// A MathHelpers.Clamp01 call on Tiredness runs first when DidTransitionState is set. The
		/// pal picks a random valid movement when the random roll falls under RandomRotationProb or
		/// the cell ahead is blocked, and otherwise walks forward. Only MoveForward steps; the turn
		/// actions just change facing.
		/// </summary>
		private Actions ExecuteWander()
		{
			if (DidTransitionState)
				MathHelpers.Clamp01(Tiredness);

			Actions movementAction;

			if (Grid.Random.NextDouble() < RandomRotationProb ||
			    !snowPalTraversalCheck(Grid, Cell, Transform.FrontCell))
			{
				// Pick a direction that is valid, choose among valid and pick one randomly
				using (var validActions = PooledList<Actions>.Acquire())
				{
					if (snowPalTraversalCheck(Grid, Cell, Transform.LeftCell))
					{
						validActions.List.Add(Actions.TurnLeft);
					}

					if (snowPalTraversalCheck(Grid, Cell, Transform.RightCell))
					{
						validActions.List.Add(Actions.TurnRight);
					}

					if (snowPalTraversalCheck(Grid, Cell, Transform.BackCell))
					{
						validActions.List.Add(Actions.TurnAround);
					}

					if (snowPalTraversalCheck(Grid, Cell, Transform.FrontCell))
					{
						validActions.List.Add(Actions.MoveForward);
					}

					// If Pick yields no value, for example when every neighbour is blocked,
					// GetValueOrDefault gives default(Actions), which is Wait.
					movementAction = RandomUtils.Pick(validActions.List).GetValueOrDefault();
				}
			}
			else
			{
				movementAction = Actions.MoveForward;
			}

			// Attack nearby players if possible
			var target = GetCharacterInProximity(ignoreMovedCharacters: false);
			// The switch to Attack applies from the next turn, while this turn's movement still
			// executes.
			if (target != null)
				State = States.Attack;

			// Go towards a tired state if possible
			Tiredness += TirednessIncreaseRate;
			if (MathHelpers.IsGreaterThanOrApproxEqualTo(Tiredness, 1f))
				State = States.TiredSleep;

			return movementAction;
		}

		/// <summary>
		/// On entry the pal is set fully tired, not alert and awake. It then walks to a free cell
		/// near home, or home itself, and falls asleep there. While asleep it gains alertness only
		/// from characters that did not move or turn this turn, and after three such turns it wakes
		/// into Attack.
		/// </summary>
		private Actions ExecuteTiredSleep()
		{
			// Inert snowPal's should always sleep
			if (IsInert)
			{
				IsSleeping = true;
				return Actions.Wait;
			}

			if (DidTransitionState)
			{
				Alertness = 0f;
				Tiredness = 1f;
				IsSleeping = false;
			}

			// If sleeping, check for players to wake up and attack
			if (IsSleeping)
			{
				// Tiredness is held at 0 while asleep, so after waking the tiredness count starts
				// fresh.
				Tiredness = 0f;

				var target = GetCharacterInProximity(ignoreMovedCharacters: true);
				if (target != null)
					Alertness += AlertnessIncreaseRate;

				// Wait until is alert enough to attack
				if (Alertness < 1f)
					return Actions.Wait;

				// If alert, attack
				IsSleeping = false;
				State = States.Attack;
				return Actions.Wait;
			}

			// Check if we're near home, and if so, pick a random nearby cell
			// that is valid and go sleep there
			if (MathHelpers.IsLessThanOrApproxEqualTo(Cell.DistanceTo(HomeCell.Value), MaxSleepDistance))
			{
				// The search uses the leashed traversal check, so the chosen sleep cell is
				// reachable without leaving the leash.
				var sleepCell = BreadthSearch.GetAccessibleCell(
					Grid, Cell, snowPalSleepCellCondition, traversalCheck: snowPalTraversalCheck);

				if (sleepCell != null)
				{
					using (PooledList<Vec2Int>.Acquire(out var path))
					{
						AStar.GetPathTo(Grid, Cell, sleepCell.Value, path, check: snowPalTraversalCheck);
						if (path.Count > 0)
							return GetActionsForPath(path);
					}
				}

				// Take a nap if no accessible cell
				IsSleeping = true;
				return Actions.Wait;
			}

			// If nowhere to sleep and not at home, walk there

			using (PooledList<Vec2Int>.Acquire(out var homePath))
			{
				// Reached only when the pal is farther than MaxSleepDistance from home.
				AStar.GetPathTo(Grid, Cell, HomeCell.Value, homePath, check: snowPalTraversalCheck);
				if (homePath.Count > 0)
					return GetActionsForPath(homePath);
			}

			// No path to move to?
			IsSleeping = true;
			return Actions.Wait;
		}

		/// <summary>
		/// Each turn runs the same sequence: tiredness check, fetch a snowball if none is held,
		/// throw if aiming, start aiming if a character is ahead, otherwise move to an attack cell.
		/// A typical cycle is spawn on turn one, aim on turn two and throw on turn three. The
		/// aiming turn makes the throw visible one turn ahead, through StateObservation.
		/// </summary>
		private Actions ExecuteAttack()
		{
			if (DidTransitionState)
			{
				MathHelpers.Clamp01(Tiredness);
				IsAiming = false;
			}

			Tiredness += TirednessIncreaseRate;
			if (MathHelpers.IsGreaterThanOrApproxEqualTo(Tiredness, 1f))
			{
				State = States.TiredSleep;
				return Actions.Wait;
			}

			// If no heldObject, spawn a snowball and wait
			if (HeldObject == null)
				return Actions.SpawnSnowball;

			// Simplest case, if we are aiming, then throw at the character
			var sightCharacter = GetCharacterInDirection(Transform.Forward, ThrowDistance);
			if (IsAiming)
			{
				if (sightCharacter != null)
				{
					// After a throw, a character still in line makes the pal flee from it.
					// Otherwise it goes back to wandering.
					FleeCharacter = sightCharacter;
					State = States.Flee;
				}
				else
				{
					State = States.Wander;
				}

				IsAiming = false;
				return Actions.ThrowSnowball;
			}

			if (sightCharacter != null)
			{
				IsAiming = true;
				return Actions.Wait;
			}

			// Determine target cell that is 2 spaces away on the x and z axis (vec*2)
			var attackTargetCell = BreadthSearch.GetAccessibleCell(
				Grid, Cell, snowPalAttackCellCondition, traversalCheck: snowPalTraversalCheck);

			if (attackTargetCell != null)
			{
				// Already in position: the pal turns toward the first character found along a unit
				// direction.
				if (attackTargetCell == Cell)
				{
					foreach (var dir in Vec2Int.UnitDirections)
					{
						var character = GetCharacterInDirection(dir, ThrowDistance);
						if (character != null)
						{
							return GetLookAtActions(character.Cell);
						}
					}

					AnimoLogger.LogWarning("Is at attack cell, but no char in any dir");
				}

				using (PooledList<Vec2Int>.Acquire(out var path))
				{
					// Only the first path step is taken, and the search repeats on the next turn.
					AStar.GetPathTo(Grid, Cell, attackTargetCell.Value, path, check: snowPalTraversalCheck);
					if (path.Count > 0)
						return GetActionsForPath(path);
				}
			}

			// If lost sight of target, go back to wander state
			State = States.Wander;
			return Actions.Wait;
		}

		/// <summary>
		/// The entry turn is spent waiting. After that, the pal gives up when the target is gone or
		/// beyond the leash from home, and returns to Attack when no flee cell is reachable.
		/// </summary>
		private Actions ExecuteFlee()
		{
			if (DidTransitionState)
			{
				MathHelpers.Clamp01(Tiredness);
				// Nothing needs to occur on state transition
				return Actions.Wait;
			}

			Tiredness += TirednessIncreaseRate;
			if (MathHelpers.IsGreaterThanOrApproxEqualTo(Tiredness, 1f))
			{
				State = States.TiredSleep;
				return Actions.Wait;
			}

			if (FleeCharacter == null || !FleeCharacter.IsOnGrid ||
			    HomeCell.Value.DistanceTo(FleeCharacter.Cell) > LeashDistance)
			{
				State = States.Wander;
				return Actions.Wait;
			}

			// Find the nearest cell we can go to
			var fleeCell = BreadthSearch.GetAccessibleCell(
				Grid, Cell, snowPalFleeCellCondition, traversalCheck: snowPalTraversalCheck);
			if (fleeCell != null)
			{
				if (fleeCell == Cell)
				{
					// Means we cannot flee, so go to attack state
					State = States.Attack;
					return Actions.Wait;
				}

				using (PooledList<Vec2Int>.Acquire(out var path))
				{
					AStar.GetPathTo(Grid, Cell, fleeCell.Value, path, check: snowPalTraversalCheck);
					if (path.Count > 0)
						return GetActionsForPath(path);
				}
			}

			// Can't flee, go back to attacking
			State = States.Attack;
			return Actions.Wait;
		}

		/// <summary>
		/// Uses CanWalkThrough without the leash limit, so a forced move may lead outside the
		/// leash. Reaching the target or finding no path both return the pal to Wander.
		/// </summary>
		private Actions ExecuteForceMove()
		{
			if (Cell == ForceMoveCell)
			{
				State = States.Wander;
				return Actions.Wait;
			}

			// Find the path to the cell
			using (PooledList<Vec2Int>.Acquire(out var path))
			{
				AStar.GetPathTo(Grid, Cell, ForceMoveCell, path, check: CanWalkThrough);
				if (path.Count < 1)
				{
					State = States.Wander;
					return Actions.Wait;
				}

				return GetActionsForPath(path);
			}
		}

		/// <summary>
		/// Takes effect on the next main intent. OnPrepareForStep's leash pull-back skips the
		/// ForceMove state, so it does not override this target.
		/// </summary>
		public void ForceMoveToCell(Vec2Int cell)
		{
			State = States.ForceMove;
			ForceMoveCell = cell;
		}

		/// <summary>
		/// Returns the nearest character on that line. Other objects in between are not examined.
		/// </summary>
		private CharacterObject GetCharacterInDirection(Vec2Int dir, float distance = ThrowDistance)
		{
			// Only whole cells are checked: with a distance of 5.0, i runs from 1 to 5.
			for (int i = 1; i <= distance; i++)
			{
				var checkCell = Transform.Cell + dir * i;
				if (Grid.GetObjectAt<CharacterObject>(checkCell) is { } target)
					return target;
			}

			return null;
		}

		// returns a target if it finds one, but does not update snowpal transform
		private CharacterObject GetCharacterInProximity(bool ignoreMovedCharacters)
		{
			// The scan is centred on HomeCell, not on the pal's current cell, and returns the
			// first character met in IterateByDistance order.
			foreach (var direction in GridUtils.IterateByDistance(LeashDistance))
			{
				var character = Grid.GetObjectAt<CharacterObject>(HomeCell.Value + direction);
				if (character == null)
					continue;

				if (ignoreMovedCharacters
				    && character is { ActionTaken: CharacterObject.Actions.Forward or CharacterObject.Actions.TurnRight or CharacterObject.Actions.TurnLeft or CharacterObject.Actions.TurnAround })
					continue;

				return character;
			}

			return null;
		}

		/// <summary>
		/// The target is reduced to one facing-relative unit direction. If the target is already
		/// ahead, the result is Wait, so the pal turns toward it but never steps into it.
		/// </summary>
		private Actions GetLookAtActions(Vec2Int cell)
		{
			var rel = Transform.GetRelativePosition(cell);
			var relOnPlane = rel.XZ;
			var unitDir = relOnPlane.ToUnitDirection();
			var action = DeltaToAction(unitDir);
			if (action == Actions.MoveForward) return Actions.Wait;
			return action;
		}

		private Actions GetActionsForPath(List<Vec2Int> path)
		{
			// Only path[0] is used, converted to a position relative to the pal's facing.
			return path.Count <= 0 ? Actions.Wait : DeltaToAction(Transform.GetRelativePosition(path[0]));
		}

		/// <summary>
		/// Forward and back take priority over sideways. For example, a delta of (1,0,1) gives
		/// MoveForward, (-1,0,0) gives TurnLeft and a zero delta gives Wait.
		/// </summary>
		private static Actions DeltaToAction(Vec3Int delta)
		{
			return delta switch
			{
				{ Z: > 0 } => Actions.MoveForward,
				{ Z: < 0 } => Actions.TurnAround,
				{ X: > 0 } => Actions.TurnRight,
				{ X: < 0 } => Actions.TurnLeft,
				_ => Actions.Wait
			};
		}

		private Intent GetIntentForAction(Actions action)
		{
			switch (action)
			{
				case Actions.Wait:
				{
					return LeaseIntent<WaitIntent>();
				}
				case Actions.MoveForward:
				{
					return LeaseIntent<WalkIntent>();
				}
				case Actions.TurnRight:
				{
					var intent = LeaseIntent<TurnIntent>();
					intent.Direction = Directions.Right;
					return intent;
				}
				case Actions.TurnLeft:
				{
					var intent = LeaseIntent<TurnIntent>();
					intent.Direction = Directions.Left;
					return intent;
				}
				case Actions.TurnAround:
				{
					var intent = LeaseIntent<TurnIntent>();
					intent.Direction = Directions.Back;
					return intent;
				}
				case Actions.ThrowSnowball:
				{
					// Throwing requires a held small snowball. The throw intent is leased from the
					// snowball itself, with this pal passed in as the thrower.
					if (HeldObject is not { TypeId: TypeIds.SmallSnowball })
						throw new Exception("SnowPal must have held snowball before throwing");

					return HeldObject.LeaseIntent<ThrowSmallSnowballIntent>(this);
				}
				case Actions.SpawnSnowball:
				{
					// Asks for a small snowball to be created in the pal's hand. On a later turn,
					// HeldObject is no longer null and the attack can proceed.
					var intent = LeaseIntent<CreateHeldObjectIntent>();
					intent.TypeId = TypeIds.SmallSnowball;
					return intent;
				}
				default:
					throw new ArgumentOutOfRangeException(nameof(action), action, null);
			}
		}

		/// <summary>
		/// Static, so it is shared by A* calls that must ignore the leash. A step must stay in
		/// range, avoid water, move exactly one cell orthogonally and climb at most one level. The
		/// target cell must also have no object that cannot overlap a dog.
		/// </summary>
		public static bool CanWalkThrough(VoxelGrid grid, Vec2Int fromCell, Vec2Int toCell)
		{
			if (!grid.IsInRange(toCell))
				return false;

			// Can't walk in water
			var groundMaterial = grid.GetGroundMaterialAt(toCell);
			if (groundMaterial is GroundMaterials.DeepWater or GroundMaterials.ShallowWater)
				return false;

			var dist = Vec2Int.ManhattanDistance(fromCell, toCell);
			if (dist != 1) return false;

			var fromSurface = grid.GetSurfaceHeight(fromCell);
			var toSurface = grid.GetSurfaceHeight(toCell);
			// For example, going from surface height 2 to 3 is allowed but 2 to 4 is not. Drops of
			// any height pass.
			if (toSurface > fromSurface + 1) return false;

			// If theres an occupying object, return false, unless that object is a dog because dogs
			// do not block snowpal's
			if (grid.GetObjectAt(toCell, it => !it.Info.CanOverlap(TypeIds.Dog)) != null)
				return false;

			return true;
		}

		/// <summary>
		/// Returns false while the pal is not on a grid.
		/// </summary>
		public override bool CanWalkForward() => Grid != null && CanWalkThrough(Grid, Cell, Transform.FrontCell);
	}
}
