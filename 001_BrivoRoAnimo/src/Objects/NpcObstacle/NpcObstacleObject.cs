/*
 * Defines an NPC obstacle: an occupier that is not perceivable, not usable, indestructible,
 * unaffected by water and refusing every listed effect. Its info creates NpcObstacleObject
 * instances, which add nothing to GridObject. Its overlap rule refuses dogs, salamanders, fake
 * agents and snow pals, and leaves every other type to the base rule.
 */
namespace BrivoRo.Animo.Objects.NpcObstacle
{
	using System;
	using BrivoRo.Animo.Config;
	using BrivoRo.Animo.Constants;
	using BrivoRo.Animo.Intents;

	// Info
	[Register]
	public record NpcObstacleInfo : ObjectInfo
	{
		public override TypeIds TypeId => TypeIds.NPCObstacle;
		public override Type Type => typeof(NpcObstacleObject);
		public override TypeIds[]? CreatesObjects => null;
		public override TypeIds[]? TransformsInto => null;
		public override ObjectGroup ObjectGroup => ObjectGroup.Regular;
		public override bool IsOccupier => true;
		public override bool IsPerceivable => false;
		public override bool IsUsableOnGrid => false;
		public override bool IsDestructible => false;
		public override int MaximumBurnAmount => 0;
		public override bool IsDestroyedInDeepWater => false;
		public override bool IsDestroyedInShallowWater => false;
		public override float UsePriority => 3f;

		public override bool CanReceiveEffect(Effects effect)
		{
			// Every listed effect is refused; an unlisted value throws instead of defaulting to
			// false.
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
			return new NpcObstacleObject( );
		}

		public override bool CanOverlap(TypeIds b)
		{
			// Only these four types are refused here; anything else, including another NPC
			// obstacle, gets whatever the base CanOverlap returns.
			switch (b)
			{
				case TypeIds.Dog:
				case TypeIds.Salamander:
				case TypeIds.FakeAgent:
				case TypeIds.SnowPal:
					return false;

				default:
					return base.CanOverlap(b);
			}
		}
	}

	// Object
	public class NpcObstacleObject : GridObject
	{
	}
}
