/*
 * Defines the static obstacle: an occupier that cannot be used, destroyed, burned or harmed by
 * water, and that refuses every listed effect. ObstacleInfo builds ObstacleObject instances, and
 * its overlap rule shares no cell with any type, so nothing may stand where an obstacle is.
 * ObstacleObject differs from a bare GridObject only in reporting a height chosen from its visual
 * variant.
 */
namespace BrivoRo.Animo.Objects.Obstacle
{
	using System;
	using BrivoRo.Animo.Config;
	using BrivoRo.Animo.Constants;
	using BrivoRo.Animo.Intents;

	// Info
	[Register]
	public record ObstacleInfo : ObjectInfo
	{
		public override TypeIds TypeId => TypeIds.Obstacle;
		public override Type Type => typeof( ObstacleObject );
		public override TypeIds[]? CreatesObjects => null;
		public override TypeIds[]? TransformsInto => null;
		public override ObjectGroup ObjectGroup => ObjectGroup.Regular;
		public override bool IsOccupier => true;
		public override bool IsUsableOnGrid => false;
		public override bool IsDestructible => false;
		public override int MaximumBurnAmount => 0;
		public override bool IsDestroyedInDeepWater => false;
		public override bool IsDestroyedInShallowWater => false;
		public override float UsePriority => 3f;

		public override bool CanReceiveEffect( Effects effect )
		{
			// An unlisted effect throws, so a new Effects member needs a case here.
			return effect switch
			{
				Effects.Slash => false,
				Effects.Burn => false,
				Effects.Push => false,
				Effects.Splash => false,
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
			return new ObstacleObject( );
		}
		
		/// <summary>
		/// Can not overlap ALL items.
		/// </summary>
		public override bool CanOverlap( TypeIds b )
		{
			// No type check at all, so this also ignores the base rule.
			return false;
		}
	}

	// Object
	public class ObstacleObject : GridObject
	{
		public override int Height
		{
			get
			{
				// VariantId is compared with ObstacleVariants cast to int; a variant missing from
				// this table, for example a newly added one, gets 10, the same as both walls.
				return VariantId switch
				{
					(int)ObstacleVariants.Bush => 1,
					(int)ObstacleVariants.Cactus => 1,
					(int)ObstacleVariants.LowWall => 10,
					(int)ObstacleVariants.Rock1 => 2,
					(int)ObstacleVariants.HighWall => 10,
					(int)ObstacleVariants.SunBush => 1,
					(int)ObstacleVariants.Bush2 => 3,
					(int)ObstacleVariants.Rock2 => 2,
					_ => 10
				};
			}
		}
	}
}
