/*
 * Describes the large snowball as a registered grid object type: it occupies its cell, can be used
 * on the grid, burns for up to 6, is destroyed by deep and shallow water, and transforms into a
 * SnowPal. CreateObject builds a new LargeSnowballObject, and CanOverlap lets two large snowballs
 * share a cell in addition to what the base rule allows.
 */
using System;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo.Objects.LargeSnowball
{
	// Info
	[Register]
	public record LargeSnowballInfo : ObjectInfo
	{
		public override TypeIds TypeId => TypeIds.LargeSnowball;
		public override Type Type => typeof( LargeSnowballObject );
		public override TypeIds[]? CreatesObjects => null;
		public override TypeIds[]? TransformsInto { get; } = { TypeIds.SnowPal };
		public override ObjectGroup ObjectGroup => ObjectGroup.Regular;
		public override bool IsOccupier => true;
		public override bool IsUsableOnGrid => true;
		public override bool IsDestructible => true;
		public override int MaximumBurnAmount => 6;
		public override bool IsDestroyedInDeepWater => true;
		public override bool IsDestroyedInShallowWater => true;
		public override float UsePriority => 3f;

		public override bool CanReceiveEffect( Effects effect )
		{
			// Unlisted Effects values throw, so every new effect needs a case here; Feed,
			// projectile hits, bounces and ricochets are refused.
			return effect switch
			{
				Effects.Slash => true,
				Effects.Burn => true,
				Effects.Push => true,
				Effects.Splash => true,
				Effects.Feed => false,
				Effects.HitByProjectile => false,
				Effects.Bounced => false,
				Effects.Ricocheted => false,
				Effects.Smack => true,
				_ => throw new InvalidOperationException(),
			};
		}

		public override GridObject CreateObject( )
		{
			return new LargeSnowballObject( );
		}

		public override bool CanOverlap( TypeIds b )
		{
			// Same-type overlap is granted here before the base rule is asked.
			return ( b == TypeIds.LargeSnowball ) || base.CanOverlap( b );
		}
	}
}
