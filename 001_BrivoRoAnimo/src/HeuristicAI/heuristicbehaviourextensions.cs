/*
 * Chooses a scripted action each step for a character according to its HeuristicBehaviours value.
 * DecideAction dispatches either to random wandering or to tool routines that fetch a tool, path
 * to a matching target with A*, face it and use it. The crystal chopper behaviour keeps
 * per-character state in a weak table, switching from chopping obstacles to chasing and striking a
 * nearby unstunned character for a bounded number of steps. Results depend on the grid's random
 * source and on the action the character took last.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Obstacle;
using BrivoRo.Animo.Objects.Tree;
using BrivoRo.Animo.Objects.TreeSprout;
using BrivoRo.Animo.Objects.TreeWithFruits;
using BrivoRo.Animo.Objects.WiltedFlower;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.HeuristicAI
{
	public static class HeuristicBehaviourExtensions
	{
		/// <summary>
		/// Triggerer is the character being chased, StepsSinceTriggeredByAnimo counts chase steps,
		/// and StepsBeforeAttack counts down waiting steps while facing the target; null means that
		/// phase is inactive.
		/// </summary>
		public class CrystalChopperState
		{
			public int? StepsSinceTriggeredByAnimo;
			public int? StepsBeforeAttack;
			public CharacterObject Triggerer;
		}

		/// <summary>
		/// A random draw below this value skips the plain forward move, so roughly a quarter of
		/// steps pick among the walkable directions instead.
		/// </summary>
		public static readonly float RandomRotationFrequency = 0.25f;
		
		public static readonly int CrystalChopperSightDistance = 2;
		
		public static readonly int CrystalChopperTriggerDuration = 5;

		public static readonly int CrystalChopperStepsBeforeAttack = 2;

		/// <summary>
		/// State is created on first lookup and is tied to the character's lifetime; the table
		/// itself does not keep characters alive.
		/// </summary>
		public static readonly ConditionalWeakTable<CharacterObject, CrystalChopperState> CrystalChopperStates = new ConditionalWeakTable<CharacterObject, CrystalChopperState>();

		public static CharacterObject.Actions DecideAction(this HeuristicBehaviours autoBehaviour, CharacterObject character)
		{
			switch (autoBehaviour)
			{
				case HeuristicBehaviours.StandStill:
					return CharacterObject.Actions.Wait;

				case HeuristicBehaviours.MoveRandomly:
					return MoveRandomly(character);

				case HeuristicBehaviours.ChopTreesWithAxe:
					return ChopAllTrees(character, true);

				case HeuristicBehaviours.WaterAllFlowers:
					return WaterWiltedFlowers(character, false);

				case HeuristicBehaviours.CrystalChopper:
					return GetCrystalChopperAction(character);

				case HeuristicBehaviours.SmackBallsWithBat:
					return SmackAllBalls(character, true);
			}

			// Reached for any enum value not handled above.
			throw new ArgumentOutOfRangeException();
		}

		private static bool CanWalk(CharacterObject character, Vec2Int targetCell)
		{
			return CharacterObject.CanWalkThrough(character.Grid, character.Transform.Cell, targetCell);
		}

		public static CharacterObject.Actions MoveRandomly(CharacterObject character)
		{
			// The front cell is checked for walkability, so Forward is never returned into a
			// blocked cell.
			if (character.Grid.Random.NextDouble() >= RandomRotationFrequency && CanWalk(character, character.Transform.FrontCell))
			{
				return CharacterObject.Actions.Forward;
			}

			using (PooledList<CharacterObject.Actions>.Acquire(out var actions))
			{
				if (CanWalk(character, character.Transform.LeftCell))
					actions.Add(CharacterObject.Actions.TurnLeft);

				if (CanWalk(character, character.Transform.RightCell))
					actions.Add(CharacterObject.Actions.TurnRight);

				if (CanWalk(character, character.Transform.BackCell))
					actions.Add(CharacterObject.Actions.TurnAround);

				if (CanWalk(character, character.Transform.FrontCell))
					actions.Add(CharacterObject.Actions.Forward);

				// Forward stays among the candidates; when no direction is walkable the pick
				// yields null and the character waits.
				return RandomUtils.Pick(actions) ?? CharacterObject.Actions.Wait;
			}
		}

		/// <summary>
		/// Walks to a target, e.g. a WiltedFlowerObject, then uses the proper tool on it.
		/// </summary>
		public static CharacterObject.Actions UseOnTargetWithTool(CharacterObject character, TypeIds tool, Predicate<GridObject> targetDiscriminant, bool targetAnimoOnMissingTarget)
		{
			// Without the tool, the target is the nearest unheld tool of that type; with it, the
			// target is the nearest object passing targetDiscriminant, optionally falling back to
			// another unstunned character in a different cell. The character then turns toward an
			// adjacent target, or else follows an A* path of at most 12.
			var grid = character.Grid;
			var origin = character.Cell;
			var hasTool = character.HeldObject != null && character.HeldObject.TypeId == tool;
			Vec2Int targetCell;

			// Get target:
			if (!hasTool)
			{
				var target = grid.FindClosestAt<HoldableObject>(origin, it => it != null && it.IsBeingHeld == false, tool, biasDir: character.Transform.Forward);

				if (target == null)
					return CharacterObject.Actions.Wait;

				targetCell = target.Cell;
				// Standing on the tool's cell means it can be picked up directly.
				if (targetCell == character.Cell)
					return CharacterObject.Actions.Grab;
			}
			else
			{
				var target = grid.FindClosestAt<GridObject>(origin, targetDiscriminant, biasDir: character.Transform.Forward);

				if (targetAnimoOnMissingTarget && target == null)
					target = grid.FindClosestAt<CharacterObject>(origin, it => !it.IsStunned && it != character && it.Cell != character.Cell, biasDir: character.Transform.Forward);

				if (target == null)
					return CharacterObject.Actions.Wait;

				targetCell = target.Cell;
				// A target in the character's own cell can never be the front cell, so the
				// character wanders off it instead.
				if (targetCell == character.Cell)
					return MoveRandomly(character);

				var dTarget = origin + character.Transform.Forward;
				if (dTarget == targetCell)
				{
					// Use is only issued after a Wait, so it alternates with a waiting step: if
					// the last action was Forward, this step waits and the next one uses.
					if (character.ActionTaken == CharacterObject.Actions.Wait)
						return CharacterObject.Actions.Use;

					return CharacterObject.Actions.Wait;
				}
			}

			// For an adjacent target directly ahead (relative z > 0), no case matches, so control
			// falls through to pathfinding.
			if (Vec2Int.ManhattanDistance(targetCell, origin) == 1)
			{
				var relativeTargetPosition = character.Transform.GetRelativePosition(targetCell).XZ;
				switch (relativeTargetPosition)
				{
					case var (relativeX, relativeZ) when relativeZ < 0:
						return CharacterObject.Actions.TurnAround;

					case var (relativeX, relativeZ) when relativeX > 0:
						return CharacterObject.Actions.TurnRight;

					case var (relativeX, relativeZ) when relativeX < 0:
						return CharacterObject.Actions.TurnLeft;
				}
			}

			using (PooledList<Vec2Int>.Acquire(out var path))
			{
				var pathFound = AStar.GetPathTo(grid, origin, targetCell, path, maxDistance: 12);

				// Without the tool any pathfinding failure means waiting; with the tool a
				// non-empty path is followed even when pathFound is false.
				if (!hasTool && (!pathFound || path.Count < 1))
					return CharacterObject.Actions.Wait;

				if (path.Count < 1)
					return CharacterObject.Actions.Wait;

				// Forward and backward are tested before sideways, so a diagonal step counts as
				// Forward or TurnAround.
				var relativeDirection = character.Transform.GetRelativePosition(path[0].X0Z);

				return relativeDirection switch
				{
					(_, _, > 0) => CharacterObject.Actions.Forward,
					(_, _, < 0) => CharacterObject.Actions.TurnAround,
					(> 0, _, _) => CharacterObject.Actions.TurnRight,
					(< 0, _, _) => CharacterObject.Actions.TurnLeft,
					_ => CharacterObject.Actions.Wait
				};
			}
		}

		public static CharacterObject.Actions WaterWiltedFlowers(CharacterObject character, bool targetAnimoOnMissingTarget)
		{
			return UseOnTargetWithTool(character, TypeIds.WaterGun, it => it is WiltedFlowerObject, targetAnimoOnMissingTarget);
		}

		public static CharacterObject.Actions ChopAllTrees(CharacterObject character, bool targetAnimoOnMissingTarget)
		{
			return UseOnTargetWithTool(character, TypeIds.Axe, it => it is TreeObject || it is TreeSproutObject || it is TreeWithFruitsObject, targetAnimoOnMissingTarget);
		}

		public static CharacterObject.Actions SmackAllBalls(CharacterObject character, bool targetAnimoOnMissingTarget)
		{
			return UseOnTargetWithTool(character, TypeIds.Bat, it => it is BallObject, targetAnimoOnMissingTarget);
		}

		public static CharacterObject.Actions GetCrystalChopperAction(CharacterObject character)
		{
			var grid = character.Grid;

			// A new state starts with every field null, which means neither chasing nor counting
			// down.
			var chopperState = CrystalChopperStates.GetOrCreateValue(character);

			// Without a held object the character goes to fetch an axe and chop obstacles whose
			// VariantId is 13 or 14.
			if (character.HeldObject == null)
				return UseOnTargetWithTool(character, TypeIds.Axe, it => it is ObstacleObject && (it.VariantId == 13 || it.VariantId == 14), false);

			if (chopperState.Triggerer != null)
			{
				// A chase ends after CrystalChopperTriggerDuration counted steps or once the
				// triggerer is stunned; the state is cleared and a new target is searched for in
				// the same step.
				if (chopperState.StepsSinceTriggeredByAnimo >= CrystalChopperTriggerDuration
				    || chopperState.Triggerer?.IsStunned == true)
				{
					chopperState.Triggerer = null;
					chopperState.StepsSinceTriggeredByAnimo = null;
					chopperState.StepsBeforeAttack = null;
				}
				else
				{
					return GetCrystalChopperTriggeredAction(character, chopperState);
				}
			}

			// Looks only within CrystalChopperSightDistance for characters that are not stunned
			// and not forced into heuristic behaviour.
			var target = grid.FindClosestAt<CharacterObject>(character.Cell, CrystalChopperSightDistance, it => it != null && it.ForceHeuristicBehaviour == false && it.IsStunned == false);

			if (target == null)
				return UseOnTargetWithTool(character, TypeIds.Axe, it => it is ObstacleObject && (it.VariantId == 13 || it.VariantId == 14), false);

			chopperState.Triggerer = target;
			chopperState.StepsSinceTriggeredByAnimo = 0;
			chopperState.StepsBeforeAttack = null;

			return GetCrystalChopperTriggeredAction(character, chopperState);
		}

		public static CharacterObject.Actions GetCrystalChopperTriggeredAction(CharacterObject character, CrystalChopperState chopperState)
		{
			var grid = character.Grid;
			var characterCell = character.Cell;
			var targetCell = chopperState.Triggerer.Cell;
			var dTarget = characterCell + character.Transform.Forward;

			// The countdown has reached zero: strike now and clear it.
			if (chopperState.StepsBeforeAttack?.CompareTo(0) == 0)
			{
				chopperState.StepsBeforeAttack = null;
				return CharacterObject.Actions.Use;
			}

			// While counting down, the character waits; if the target leaves the front cell the
			// countdown is abandoned. Trace from 2: wait at 1, wait at 0, then Use on the third
			// call.
			if (chopperState.StepsBeforeAttack?.CompareTo(0) > 0)
			{
				if (targetCell != dTarget)
				{
					chopperState.StepsBeforeAttack = null;
					return CharacterObject.Actions.Wait;
				}

				chopperState.StepsBeforeAttack = chopperState.StepsBeforeAttack - 1;
				return CharacterObject.Actions.Wait;
			}

			// Only chase steps reach this line, so countdown steps do not count toward the trigger
			// duration.
			chopperState.StepsSinceTriggeredByAnimo = chopperState.StepsSinceTriggeredByAnimo + 1;

			if (Vec2Int.ManhattanDistance(targetCell, characterCell) == 1)
			{
				var lookAtAction = GetLookAtAction(character, targetCell);

				// A turn is still needed, so the countdown only starts once the character already
				// faces the target.
				if (lookAtAction != CharacterObject.Actions.Wait)
					return lookAtAction;

				chopperState.StepsBeforeAttack = CrystalChopperStepsBeforeAttack;

				return lookAtAction;
			}

			using (PooledList<Vec2Int>.Acquire(out var path))
			{
				// Whether a full path was found is ignored; any partial path within distance 8 is
				// still followed.
				AStar.GetPathTo(grid, characterCell, targetCell, path, maxDistance: 8);

				return GetActionForPath(character, path);
			}
		}

		private static CharacterObject.Actions GetLookAtAction(CharacterObject character, Vec2Int cell)
		{
			// The relative position is reduced to a unit direction, and Forward is mapped to Wait,
			// which callers read as "already facing the target".
			var relativeTargetPosition = character.Transform.GetRelativePosition(cell).XZ;
			var unitDirection = relativeTargetPosition.ToUnitDirection();

			var action = DeltaToAction(unitDirection);

			if (action == CharacterObject.Actions.Forward)
				action = CharacterObject.Actions.Wait;

			return action;
		}

		private static CharacterObject.Actions GetActionForPath(CharacterObject character, List<Vec2Int> path)
		{
			// An empty path means no step is known, so the character waits.
			if (path.Count <= 0)
				return CharacterObject.Actions.Wait;

			var relativeDirection = character.Transform.GetRelativePosition(path[0]);

			return DeltaToAction(relativeDirection);
		}

		private static CharacterObject.Actions DeltaToAction(Vec3Int delta)
		{
			// z is tested before x, so a delta of (1, 0, 1) gives Forward and only pure sideways
			// deltas cause turns.
			return delta switch
			{
				(_, _, > 0) => CharacterObject.Actions.Forward,
				(_, _, < 0) => CharacterObject.Actions.TurnAround,
				(> 0, _, _) => CharacterObject.Actions.TurnRight,
				(< 0, _, _) => CharacterObject.Actions.TurnLeft,
				_ => CharacterObject.Actions.Wait
			};
		}
	}
}
