// This file is generated. Do not edit it.

using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Objects.Shovel;
using static BrivoRo.Animo.Constants.TypeIds;
using BrivoRo.Animo.Tools;

using BrivoRo.Animo.Config;

namespace BrivoRo.Animo.Rewards.Categories
{
	[RegisterRewards]
	public class ActionRewards : RewardCategory
	{
		public const string name = "ActionRewards";
		public override TypeIds? AssociatedObject { get; } = null;
		public override string CategoryId { get; } = name;
		protected override Reward[] SupportedRewards { get; } = new Reward[] {
			Hold,
			Pickup,
			Drop,
			CharacterDestroyedSomething,
			Talk,
			Use
		};
		
		// Create static reward instances for every reward, so there is only a single instance for every reward in the game.
		// This will make it easier to compare reward categories and up with one another.
		public static readonly HoldReward Hold = new HoldReward("ActionRewards", nameof(Hold));
		public static readonly PickupReward Pickup = new PickupReward("ActionRewards", nameof(Pickup));
		public static readonly DropReward Drop = new DropReward("ActionRewards", nameof(Drop));
		public static readonly CharacterDestroyedSomethingReward CharacterDestroyedSomething = new CharacterDestroyedSomethingReward("ActionRewards", nameof(CharacterDestroyedSomething));
		public static readonly TalkReward Talk = new TalkReward("ActionRewards", nameof(Talk));
		public static readonly UseReward Use = new UseReward("ActionRewards", nameof(Use));
		

		
	}

	public class HoldReward : TargetedReward
	{
		public override bool TargetObjectTypeFilter(ObjectInfo obj) => obj.IsGrabbable;

		public HoldReward(string categoryId, string rewardId) : base(categoryId, rewardId)
		{
		}


		
 		public override RewardTargetTypes[] Targets { get; } = {
 			RewardTargetTypes.Anything,
			RewardTargetTypes.ObjectType,
			RewardTargetTypes.Nothing
		};


		public override bool EvaluateAfterStep(CharacterObject character, RewardTarget target)
		{
			return CheckTarget(character.HeldObject, target);
		}
	}

	public class PickupReward : TargetedReward
	{
		public override bool TargetObjectTypeFilter(ObjectInfo obj) => obj.IsGrabbable;

		public PickupReward(string categoryId, string rewardId) : base(categoryId, rewardId)
		{
		}


		
 		public override RewardTargetTypes[] Targets { get; } = {
 			RewardTargetTypes.Anything,
			RewardTargetTypes.ObjectType,
			RewardTargetTypes.Fail
		};


		public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget target)
		{
			if (!(intentCausedByCharacter is GrabIntent grabIntent))
			{
				return false;
			}

		    if (target.Type == RewardTargetTypes.Fail)
		    {
		        return grabIntent.Result == GrabIntent.Results.GrabFail;
		    }

			return CheckTarget(grabIntent.GrabbedObject, target);
		}
	}

public class DropReward : TargetedReward
	{
		public override bool TargetObjectTypeFilter(ObjectInfo obj) => obj.IsGrabbable;

		public DropReward(string categoryId, string rewardId) : base(categoryId, rewardId)
		{
		}


		
 		public override RewardTargetTypes[] Targets { get; } = {
 			RewardTargetTypes.Anything,
			RewardTargetTypes.ObjectType,
			RewardTargetTypes.Fail
		};


		public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget target)
		{
			if (!(intentCausedByCharacter is GrabIntent grabIntent))
			{
				return false;
			}

		    if (target.Type == RewardTargetTypes.Fail)
		    {
		        return grabIntent.Result == GrabIntent.Results.DropFail;
		    }

			return CheckTarget(grabIntent.DroppedObject, target);
		}
	}

	public class CharacterDestroyedSomethingReward : TargetedReward
	{
		public override bool TargetObjectTypeFilter(ObjectInfo obj) => obj.IsDestructible;

		public CharacterDestroyedSomethingReward(string categoryId, string rewardId) : base(categoryId, rewardId)
		{
		}


		
 		public override RewardTargetTypes[] Targets { get; } = {
 			RewardTargetTypes.Anything,
			RewardTargetTypes.ObjectType,
			RewardTargetTypes.Block
		};


		public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget target)
		{
			// Block destroyed
			if (target.Type == RewardTargetTypes.Block && intentCausedByCharacter is DestroyBlockIntent destroyBlockIntent && destroyBlockIntent.DidSucceed)
			{
				return true;
			}

			if (!(intentCausedByCharacter is OnDestroyedIntent intent))
			{
				return false;
			}

			return CheckTarget(intent.Source, target);
		}
	}

	public class TalkReward : Reward
	{

        public TalkReward(string categoryId, string rewardId) : base(categoryId, rewardId)
		{
		}


		


		public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget? target)
		{
			if (!(intentCausedByCharacter is WaitIntent intent))
			{
				return false;
			}

			return ReferenceEquals(intent.Source, character);
		}
	}

	public class UseReward : TargetedReward
	{
		public override bool TargetObjectTypeFilter(ObjectInfo obj) => obj.IsGrabbable || obj.IsUsableOnGrid;

		public UseReward(string categoryId, string rewardId) : base(categoryId, rewardId)
		{
		}


		
 		public override RewardTargetTypes[] Targets { get; } = {
 			RewardTargetTypes.Anything,
			RewardTargetTypes.ObjectType,
			RewardTargetTypes.Fail
		};


		public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget target)
		{
			switch (target.Type)
			{
				case RewardTargetTypes.Anything:
				    return intentCausedByCharacter is UseIntent;
                case RewardTargetTypes.ObjectType:
				    return intentCausedByCharacter is UseIntent useIntent && useIntent.Source.TypeId == target.ObjectTypeTarget;
				case RewardTargetTypes.Fail:
				    return intentCausedByCharacter is OnUseNothingIntent;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}

}
