// This file is generated. Do not edit it.

using System;
using System.Linq;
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
	public class MovementRewards : RewardCategory
	{
		public const string name = "MovementRewards";
		public override TypeIds? AssociatedObject { get; } = null;
		public override string CategoryId { get; } = name;
		protected override Reward[] SupportedRewards { get; } = new Reward[] {
			MoveTowards,
			MoveAway,
			MoveUp,
			MoveDown,
			StepOn,
			StepOff,
			StandOn,
			StandingStill,
			StandBeside,
			FaceTarget,
			MoveFail
		};
		
		// Create static reward instances for every reward, so there is only a single instance for every reward in the game.
		// This will make it easier to compare reward categories and up with one another.
		public static readonly MoveTowardsReward MoveTowards = new MoveTowardsReward("MovementRewards", nameof(MoveTowards));
		public static readonly MoveAwayReward MoveAway = new MoveAwayReward("MovementRewards", nameof(MoveAway));
		public static readonly MoveUpReward MoveUp = new MoveUpReward("MovementRewards", nameof(MoveUp));
		public static readonly MoveDownReward MoveDown = new MoveDownReward("MovementRewards", nameof(MoveDown));
		public static readonly MoveFailReward MoveFail = new MoveFailReward("MovementRewards", nameof(MoveFail));
		public static readonly StepOnReward StepOn = new StepOnReward("MovementRewards", nameof(StepOn));
		public static readonly StepOffReward StepOff = new StepOffReward("MovementRewards", nameof(StepOff));
		public static readonly StandOnReward StandOn = new StandOnReward("MovementRewards", nameof(StandOn));
		public static readonly StandingStillReward StandingStill = new StandingStillReward("MovementRewards", nameof(StandingStill));
		public static readonly StandBesideReward StandBeside = new StandBesideReward("MovementRewards", nameof(StandBeside));
		public static readonly FaceTargetReward FaceTarget = new FaceTargetReward("MovementRewards", nameof(FaceTarget));
		

		
	}

	public class MoveTowardsReward : TargetedReward
	{

		public MoveTowardsReward(string categoryId, string rewardId) : base(categoryId, rewardId)
		{
		}


		
 		public override RewardTargetTypes[] Targets { get; } = {
			RewardTargetTypes.ObjectType,
			RewardTargetTypes.Characters
		};


		public override bool CanUserTargetSelf => false;


		public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget target)
		{
			if (!(intentCausedByCharacter is OnMovedIntent intent) || intent.WasAddedToGrid || intent.WasRemovedFromGrid || !ReferenceEquals(intent.Source, character))
			{
				return false;
			}

            // Find the closest target to us at our current position
            var currentPos = intent.OriginTransform.Value.Cell;
            var currentClosestTarget = GetTargetGridObjectClosestToCell(character, currentPos, character.Transform.Forward, target);
            if (currentClosestTarget == null)
            {
                // Didn't find anything.
                return false;
            }


            // Store the distance from our current position and this target
		    var distanceFromCurrent = (currentClosestTarget.Cell - currentPos).SqrMagnitude;

            // Find the closest target to us after moving
            var nextPos = intent.TargetTransform.Value.Cell;
            var nextClosestTarget = GetTargetGridObjectClosestToCell(character, nextPos, character.Transform.Forward, target);

            // Store the distance from our next position and this target
            if (nextClosestTarget == null)
            {
                // Didn't find anything.
                return false;
            }
            var distanceFromNext = (nextClosestTarget.Cell - nextPos).SqrMagnitude;
            return distanceFromCurrent > distanceFromNext;
		}
	}

	public class MoveAwayReward : TargetedReward
	{

		public MoveAwayReward(string categoryId, string rewardId) : base(categoryId, rewardId)
		{
		}


		
 		public override RewardTargetTypes[] Targets { get; } = {
			RewardTargetTypes.ObjectType,
			RewardTargetTypes.Characters
		};


		public override bool CanUserTargetSelf => false;


		public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget target)
		{
			if (!(intentCausedByCharacter is OnMovedIntent intent) || intent.WasAddedToGrid || intent.WasRemovedFromGrid || !ReferenceEquals(intent.Source, character))
			{
				return false;
			}

            // Find the closest target to us at our current position
            var currentPos = intent.OriginTransform.Value.Cell;
            var currentClosestTarget = GetTargetGridObjectClosestToCell(character, currentPos, character.Transform.Forward, target);
            if (currentClosestTarget == null)
            {
                // Didn't find anything.
                return false;
            }


            // Store the distance from our current position and this target
		    var distanceFromCurrent = (currentClosestTarget.Cell - currentPos).SqrMagnitude;

            // Find the closest target to us after moving
            var nextPos = intent.TargetTransform.Value.Cell;
            var nextClosestTarget = GetTargetGridObjectClosestToCell(character, nextPos, character.Transform.Forward, target);

            // Store the distance from our next position and this target
            if (nextClosestTarget == null)
            {
                // Didn't find anything.
                return false;
            }
            var distanceFromNext = (nextClosestTarget.Cell - nextPos).SqrMagnitude;
            return distanceFromCurrent < distanceFromNext;
		}
	}

	public class MoveUpReward : Reward
	{

		public MoveUpReward(string categoryId, string rewardId) : base(categoryId, rewardId)
		{
		}


		


		public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget? target)
		{
			if (!(intentCausedByCharacter is OnMovedIntent intent) || intent.WasAddedToGrid || intent.WasRemovedFromGrid || !ReferenceEquals(intent.Source, character))
			{
				return false;
			}

			var originalY = intent.OriginTransform.Value.Position.Y;
			var newY = intent.Source.Position.Y;
			return originalY < newY;
		}
	}

	public class MoveDownReward : Reward
	{

		public MoveDownReward(string categoryId, string rewardId) : base(categoryId, rewardId)
		{
		}


		


		public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget? target)
		{
			if (!(intentCausedByCharacter is OnMovedIntent intent) || intent.WasAddedToGrid || intent.WasRemovedFromGrid || !ReferenceEquals(intent.Source, character))
			{
				return false;
			}

			var originalY = intent.OriginTransform.Value.Position.Y;
			var newY = intent.Source.Position.Y;
			return originalY > newY;
		}
	}

	public class MoveFailReward : Reward
	{

        public MoveFailReward(string categoryId, string rewardId) : base(categoryId, rewardId)
		{
		}


		


		public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget? target)
		{
			if (!(intentCausedByCharacter is WalkIntent intent))
			{
				return false;
			}

		    return intent.MoveResult == MoveResults.Fail;
		}
	}

	public class StepOnReward : TargetedReward
	{
		public override bool TargetObjectTypeFilter(ObjectInfo obj) => !obj.IsOccupier;

		public StepOnReward(string categoryId, string rewardId) : base(categoryId, rewardId)
		{
		}


		
 		public override RewardTargetTypes[] Targets { get; } = {
 			RewardTargetTypes.Anything,
			RewardTargetTypes.ObjectType,
			RewardTargetTypes.GroundTargets,
			RewardTargetTypes.Nothing
		};


		public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget target)
		{
			if (!(intentCausedByCharacter is OnMovedIntent intent) || intent.WasRemovedFromGrid || !ReferenceEquals(intent.Source, character))
			{
				return false;
			}

			return CheckTarget(character.Grid, character.Position, target);
		}
	}

	public class StepOffReward : TargetedReward
	{
		public override bool TargetObjectTypeFilter(ObjectInfo obj) => !obj.IsOccupier;

		public StepOffReward(string categoryId, string rewardId) : base(categoryId, rewardId)
		{
		}


		
 		public override RewardTargetTypes[] Targets { get; } = {
 			RewardTargetTypes.Anything,
			RewardTargetTypes.ObjectType,
			RewardTargetTypes.GroundTargets,
			RewardTargetTypes.Nothing
		};


		public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget target)
		{
			if (!(intentCausedByCharacter is OnMovedIntent intent) || intent.WasAddedToGrid || !ReferenceEquals(intent.Source, character))
			{
				return false;
			}

			return CheckTarget(character.Grid, intent.OriginTransform.Value.Position, target);
		}
	}

	public class StandOnReward : TargetedReward
	{
		public override bool TargetObjectTypeFilter(ObjectInfo obj) => !obj.IsOccupier && obj.TypeId != Crystal;

		public StandOnReward(string categoryId, string rewardId) : base(categoryId, rewardId)
		{
		}


		
 		public override RewardTargetTypes[] Targets { get; } = {
 			RewardTargetTypes.Anything,
			RewardTargetTypes.ObjectType,
			RewardTargetTypes.GroundTargets,
			RewardTargetTypes.Nothing
		};


		public override bool EvaluateAfterStep(CharacterObject character, RewardTarget target)
		{

			return CheckTarget(character.Grid, character.Position, target);
		}
	}

	public class StandingStillReward : Reward
	{

		public StandingStillReward(string categoryId, string rewardId) : base(categoryId, rewardId)
		{
		}


		


		public override bool EvaluateAfterStep(CharacterObject character, RewardTarget? target)
		{
			return character.IntentsFiredThisTurn.TrueForAll(intent => !(intent is OnMovedIntent));
		}
	}

	public class StandBesideReward : TargetedReward
	{

		public StandBesideReward(string categoryId, string rewardId) : base(categoryId, rewardId)
		{
		}


		
 		public override RewardTargetTypes[] Targets { get; } = {
 			RewardTargetTypes.Anything,
			RewardTargetTypes.ObjectType,
			RewardTargetTypes.Characters,
			RewardTargetTypes.GroundTargets,
			RewardTargetTypes.Nothing
		};


		public override bool CanUserTargetSelf => false;


		public override bool EvaluateAfterStep(CharacterObject character, RewardTarget target)
		{
			return CheckBesideTarget(character.Grid, character.Cell, target);
		}
	}

	public class FaceTargetReward : TargetedReward
	{

		public FaceTargetReward(string categoryId, string rewardId) : base(categoryId, rewardId)
		{
		}


		
 		public override RewardTargetTypes[] Targets { get; } = {
			RewardTargetTypes.ObjectType,
			RewardTargetTypes.Characters
		};


		public override bool CanUserTargetSelf => false;


		public override bool EvaluateAfterStep(CharacterObject character, RewardTarget target)
		{
			var closestObject = GetTargetGridObjectClosestToCell(character, character.Cell, character.Transform.Forward, target);
			if (closestObject == null)
			{
				return false;
			}

			var toObj = (System.Numerics.Vector2)(closestObject.Cell - character.Cell);
			return System.Numerics.Vector2.Dot((System.Numerics.Vector2)(Numerics.Vec2Int)character.Direction, System.Numerics.Vector2.Normalize(toObj)) > 0;
		}
	}
			


}
