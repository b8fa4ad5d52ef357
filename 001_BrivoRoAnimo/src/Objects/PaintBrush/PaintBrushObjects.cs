/*
 * Defines the red paint brush, its PaintIntent and the rewards scored from it. PaintIntent runs on
 * the cell in front of the user. It fills TargetCell, ObjectsOnPaintedCell, ExistingPaintAtTarget
 * and DidSucceed, which the reward classes read afterwards. Each targeted reward first checks that
 * the intent's source has its brush type id. RedPaintBrushRewards builds one static instance of
 * each reward under a shared category name.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Paint;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.PaintBrush
{
	/// <summary>
	/// Scores paint strokes by what paint was on the cell, or whether it was bare.
	/// </summary>
	public class PaintOnCellReward : TargetedReward
	{
		/// <summary>
		/// Brush type the intent's source must have, so each category only counts strokes from its
		/// own brush.
		/// </summary>
		private readonly TypeIds _paintBrushTypeId;

		public override RewardTargetTypes[] Targets { get; } =
		{
			RewardTargetTypes.Anything,
			RewardTargetTypes.Block,
			RewardTargetTypes.ObjectType
		};

		public PaintOnCellReward( string categoryId, string rewardId, TypeIds paintBrushTypeId ) : base( categoryId, rewardId )
		{
			_paintBrushTypeId = paintBrushTypeId;
		}

		/// <summary>
		/// Only the two paint types can be ObjectType targets, since the check below compares
		/// against existing paint.
		/// </summary>
		public override bool TargetObjectTypeFilter( ObjectInfo obj )
		{
			return
				obj.TypeId == TypeIds.RedPaint ||
				obj.TypeId == TypeIds.BluePaint;
		}

		public override bool EvaluateOnIntentExecute( CharacterObject character, Intent intentCausedByCharacter, RewardTarget target )
		{
			if ( intentCausedByCharacter is not PaintIntent paintIntent || paintIntent.Source.TypeId != _paintBrushTypeId )
			{
				return false;
			}

			switch ( target.Type )
			{
				case RewardTargetTypes.ObjectType:
					// DidSucceed is not checked: ExistingPaintAtTarget is set both when
					// same-colored paint blocked the stroke and when a stroke succeeded over other
					// paint, so either case matches.
					return paintIntent.ExistingPaintAtTarget?.TypeId == target.ObjectTypeTarget;
				case RewardTargetTypes.Block:
					// Block means a successful stroke onto a cell that had no paint of either
					// color.
					return paintIntent?.DidSucceed == true && paintIntent.ExistingPaintAtTarget == null;
				case RewardTargetTypes.Anything:
					// Counts a successful stroke, or one stopped by paint of the brush's own
					// color.
					return paintIntent.DidSucceed || paintIntent.ExistingPaintAtTarget != null;

				default:
					// Target types outside Targets throw.
					throw new ArgumentOutOfRangeException();
			}
		}
	}

	/// <summary>
	/// Rewards a successful paint whose cell holds a matching non-paint object within one height
	/// step of the user, or, for a Nothing target, holds none.
	/// </summary>
	public class PaintUnderObjectReward : TargetedReward
	{
		private readonly TypeIds _paintBrushTypeId;

		public override RewardTargetTypes[] Targets { get; } =
		{
			RewardTargetTypes.Anything,
			RewardTargetTypes.Characters,
			RewardTargetTypes.ObjectType,
			RewardTargetTypes.Nothing
		};

		public PaintUnderObjectReward( string categoryId, string rewardId, TypeIds paintBrushTypeId ) : base( categoryId, rewardId )
		{
			_paintBrushTypeId = paintBrushTypeId;
		}

		/// <summary>
		/// Paint cannot be a target here, matching the loop below that skips paint.
		/// </summary>
		public override bool TargetObjectTypeFilter( ObjectInfo obj )
		{
			return obj.TypeId != TypeIds.RedPaint && obj.TypeId != TypeIds.BluePaint;
		}

		public override bool CanUserTargetSelf => false;

		public override bool EvaluateOnIntentExecute( CharacterObject character, Intent intentCausedByCharacter, RewardTarget target )
		{
			if ( intentCausedByCharacter is not PaintIntent paintIntent || paintIntent.DidSucceed == false || paintIntent.Source.TypeId != _paintBrushTypeId )
			{
				return false;
			}

			var foundObject = false;
			// ObjectsOnPaintedCell holds only objects within one height step of the user, and it
			// is empty after a failed add.
			foreach ( var go in paintIntent.ObjectsOnPaintedCell )
			{
				// Paint on the cell does not count as an object under the stroke.
				if ( go == null || go.TypeId is TypeIds.RedPaint or TypeIds.BluePaint )
				{
					continue;
				}

				foundObject = true;
				if ( CheckTarget( go, target ) )
				{
					return true;
				}
			}

			// Example: a cell holding only red paint leaves foundObject false, so only a Nothing
			// target scores.
			return target.Type == RewardTargetTypes.Nothing && !foundObject;
		}
	}

	/// <summary>
	/// Scores a successful stroke by the height of the painted surface.
	/// </summary>
	public class PaintAtHeightReward : TargetedReward
	{
		private readonly TypeIds _paintBrushTypeId;

		public override RewardTargetTypes[] Targets { get; } =
		{
			RewardTargetTypes.Heights
		};

		public PaintAtHeightReward( string categoryId, string rewardId, TypeIds paintBrushTypeId ) : base( categoryId, rewardId )
		{
			_paintBrushTypeId = paintBrushTypeId;
		}

		/// <summary>
		/// Heights of zero or below are never offered as targets.
		/// </summary>
		public override bool TargetHeightsFilter( int h )
		{
			return h > 0;
		}

		public override bool EvaluateOnIntentExecute( CharacterObject character, Intent intentCausedByCharacter, RewardTarget target )
		{
			if ( intentCausedByCharacter is not PaintIntent paintIntent || paintIntent.DidSucceed == false || paintIntent.Source.TypeId != _paintBrushTypeId )
			{
				return false;
			}

			// TargetCell is always set before DidSucceed can be true, so the guard above backs the
			// null-forgiving access.
			if ( CheckTarget( paintIntent.Grid, paintIntent.TargetCell!.Value.ToSurface( character.Grid ), target ) )
			{
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// Scores a successful stroke by what lies next to the painted cell, as judged by
	/// CheckBesideTarget.
	/// </summary>
	public class PaintBesideReward : TargetedReward
	{
		private readonly TypeIds _paintBrushTypeId;

		public override RewardTargetTypes[] Targets { get; } =
		{
			RewardTargetTypes.Anything,
			RewardTargetTypes.Characters,
			RewardTargetTypes.ObjectType,
			RewardTargetTypes.GroundTargets
		};

		public PaintBesideReward( string categoryId, string rewardId, TypeIds paintBrushTypeId ) : base( categoryId, rewardId )
		{
			_paintBrushTypeId = paintBrushTypeId;
		}

		public override bool CanUserTargetSelf => false;

		public override bool EvaluateOnIntentExecute( CharacterObject character, Intent intentCausedByCharacter, RewardTarget target )
		{
			if ( intentCausedByCharacter is not PaintIntent paintIntent || paintIntent.DidSucceed == false || paintIntent.Source.TypeId != _paintBrushTypeId )
			{
				return false;
			}

			if ( CheckBesideTarget( intentCausedByCharacter.Grid, paintIntent.TargetCell!.Value, target ) )
			{
				return true;
			}

			return false;
		}
	}

	public class PaintFailReward : Reward
	{
		public PaintFailReward( string categoryId, string rewardId ) : base( categoryId, rewardId )
		{
		}

		public override bool EvaluateOnIntentExecute( CharacterObject character, Intent intentCausedByCharacter, RewardTarget? target )
		{
			// Any failed PaintIntent counts, whatever brush made it, including strokes stopped by
			// height, water, placement or same-colored paint.
			return intentCausedByCharacter is PaintIntent { DidSucceed: false };
		}
	}

	/// <summary>
	/// Paints the cell in front of the user with the brush's paint type and records what it found
	/// there for the rewards.
	/// </summary>
	public class PaintIntent : HeldUseIntent
	{
		/// <summary>
		/// Casts the base source, so the intent must only be created with a PaintBrushObject as
		/// source.
		/// </summary>
		public new PaintBrushObject Source => (PaintBrushObject)base.Source!;
		public override float Priority => IntentPriorities.Paint;

		/// <summary>
		/// Set true only after a new paint object is added to the grid.
		/// </summary>
		private bool _didSucceed;
		public override bool DidSucceed => _didSucceed;

		public PaintObject? ExistingPaintAtTarget { get; private set; }
		/// <summary>
		/// Chosen from the recorded objects by the UsePriority of each object's info.
		/// </summary>
		public override GridObject? UseTarget => ObjectsOnPaintedCell.FirstByOrDefault( it => it.Info.UsePriority );
		public Vec2Int? TargetCell;
		
		/// <summary>
		/// Readonly and reused across recycles, so it is cleared rather than replaced.
		/// </summary>
		public readonly List< GridObject > ObjectsOnPaintedCell = new( );

		/// <summary>
		/// Resets every per-run result so a reused intent carries nothing from its previous run.
		/// </summary>
		protected override void OnRecycle( )
		{
			base.OnRecycle( );
			ExistingPaintAtTarget = null;
			ObjectsOnPaintedCell.Clear( );
			TargetCell = null;
			_didSucceed = false;
		}

		protected override void OnCalculateAffectedCells( List< Vec2Int > outAffectedCells )
		{
			outAffectedCells.Add( User.Transform.FrontCell );
		}

		protected override void OnHeldUseExecute( List< Intent > outChildIntents )
		{
			// Set before any early return, so rewards can read the target cell even when the
			// stroke fails.
			TargetCell = User.Transform.FrontCell;
			var paintSurface = TargetCell.Value.ToSurface( Grid );

			// A surface more than one height step from the user ends the run with DidSucceed false
			// and no objects recorded.
			if ( !paintSurface.IsValidYDelta( User.Position, 1 ) )
			{
				return;
			}

			// Iterates a pooled copy of the cell's objects, released when the scope ends.
			using var objects = Grid.GetObjectsAt( User.Transform.FrontCell ).GetPooledCopy( );

			foreach ( var go in objects.List )
			{
				if ( !User.Position.IsValidYDelta( go.Position, 1 ) )
				{
					continue;
				}

				ObjectsOnPaintedCell.Add( go );
			}

			// A cell already holding this color keeps its recorded objects and existing paint but
			// fails the stroke.
			var paintType = Source.GetPaintTypeId( );
			var existingPaint = Grid.GetObjectAt< PaintObject >( TargetCell.Value );
			if ( existingPaint is not null && existingPaint.TypeId == paintType )
			{
				ExistingPaintAtTarget = existingPaint;
				_didSucceed = false;
				return;
			}

			// Water or a blocked placement fails without recording existing paint, though the
			// objects found stay listed.
			var groundMaterial = Grid.GetGroundMaterialAt( TargetCell.Value );
			if ( !Grid.CanPlace( paintType, paintSurface.XZ ) || groundMaterial is GroundMaterials.DeepWater or GroundMaterials.ShallowWater )
			{
				return;
			}

			var paintObject = ( PaintObject )ObjectRegistry.GetInfo( Source.GetPaintTypeId( ) ).CreateObject( );
			var success = paintObject.TryAddToGrid( Grid, paintSurface.XZ, true, outChildIntents );
			if ( success )
			{
				// existingPaint here is null or the other color, which lets PaintOnCell tell a
				// bare cell from repainting.
				ExistingPaintAtTarget = existingPaint;
				_didSucceed = true;
			}
			else
			{
				_didSucceed = false;
				// Clearing keeps PaintUnderObject from seeing objects under a stroke that never
				// landed.
				ObjectsOnPaintedCell.Clear( );
			}
		}
	}

	[Register]
	public record RedPaintBrushInfo : ObjectInfo
	{
		public override TypeIds TypeId => TypeIds.RedPaintBrush;
		public override Type Type => typeof( RedPaintBrushObject );
		public override TypeIds[]? CreatesObjects => new [] { TypeIds.RedPaint };
		public override TypeIds[]? TransformsInto => null;
		public override ObjectGroup ObjectGroup => ObjectGroup.Regular;
		/// <summary>
		/// A held tool that creates RedPaint, and deep water destroys it while shallow water does
		/// not.
		/// </summary>
		public override bool IsOccupier => false;
		public override bool IsUsableOnGrid => false;
		public override bool IsDestructible => true;
		public override int MaximumBurnAmount => 6;
		public override bool IsDestroyedInDeepWater => true;
		public override bool IsDestroyedInShallowWater => false;
		public override float UsePriority => 3f;

		public override bool CanReceiveEffect( Effects effect )
		{
			// Refuses Splash, Feed, Smack and projectile effects; accepts Slash, Burn and Push.
			return effect switch
			{
				Effects.Splash => false,
				Effects.Slash => true,
				Effects.Burn => true,
				Effects.Push => true,
				Effects.Feed => false,
				Effects.HitByProjectile => false,
				Effects.Bounced => false,
				Effects.Ricocheted => false,
				Effects.Smack => false,
				_ => throw new InvalidOperationException(),
			};
		}

		public override GridObject CreateObject( )
		{
			return new RedPaintBrushObject( );
		}
	}

	// Rewards
	[RegisterRewards]
	public class RedPaintBrushRewards : RewardCategory
	{
		/// <summary>
		/// Used as the category id for every reward below.
		/// </summary>
		public const string name = nameof( RedPaintBrushRewards );

		public static readonly PaintOnCellReward PaintOnCell = new( name, nameof( PaintOnCell ), TypeIds.RedPaintBrush );
		/// <summary>
		/// The reward id is "PaintUnder", not the field name; ObjectDestroyed likewise uses
		/// "Destroyed".
		/// </summary>
		public static readonly PaintUnderObjectReward PaintUnderObject = new( name, "PaintUnder", TypeIds.RedPaintBrush );
		public static readonly PaintAtHeightReward PaintAtHeight = new( name, nameof( PaintAtHeight ), TypeIds.RedPaintBrush );
		public static readonly PaintBesideReward PaintBeside = new( name, nameof( PaintBeside ), TypeIds.RedPaintBrush );
		public static readonly PaintFailReward PaintFail = new( name, nameof( PaintFail ) );
		public static readonly ObjectDestroyedReward ObjectDestroyed = new( name, "Destroyed", TypeIds.RedPaintBrush );

		public override TypeIds? AssociatedObject => TypeIds.RedPaintBrush;
		public override string CategoryId => name;

		/// <summary>
		/// Lists all six static rewards declared above.
		/// </summary>
		protected override Reward[] SupportedRewards { get; } =
		{
			PaintOnCell,
			PaintUnderObject,
			PaintAtHeight,
			PaintBeside,
			PaintFail,
			ObjectDestroyed
		};
	}
}
