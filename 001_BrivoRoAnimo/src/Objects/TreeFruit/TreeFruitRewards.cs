/*
 * Reward category tied to tree fruit, with three rewards: planting fruit on a target, planting
 * fruit beside a target, and destroying a tree fruit. Both planting rewards inspect an executed
 * intent. They pass only for a successful PlantIntent whose source is a tree fruit, and then leave
 * the position test to the TargetedReward helpers.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using Outcomes = BrivoRo.Animo.Rewards.ObjectDestroyedReward;

namespace BrivoRo.Animo.Objects.TreeFruit
{
    [Config.RegisterRewards]
    public class TreeFruitRewards : RewardCategory
    {
        /// <summary>
        /// Passed as the category id to every reward constructor below, which ties each reward to
        /// this category.
        /// </summary>
        public const string name = nameof(TreeFruitRewards);

        public static readonly PlantTreeFruitOnReward PlantTreeFruitOn = new PlantTreeFruitOnReward(name, nameof(PlantTreeFruitOn));

        public static readonly PlantTreeFruitBesideReward PlantTreeFruitBeside = new PlantTreeFruitBesideReward(name, nameof(PlantTreeFruitBeside));

        public static readonly Outcomes TreeFruit = new Outcomes(name, "DestroyTreeFruit", TypeIds.TreeFruit);

        public override TypeIds? AssociatedObject => TypeIds.TreeFruit;

        public override string CategoryId => name;

        /// <summary>
        /// This instance initialiser reads the static reward fields. They are already set, because
        /// static initialisers run before any instance is created.
        /// </summary>
        protected override Reward[] SupportedRewards { get; } = { PlantTreeFruitOn, PlantTreeFruitBeside, TreeFruit };
    }

    public class PlantTreeFruitOnReward : TargetedReward
    {
        /// <summary>
        /// Target kinds this reward accepts; the check is made against the cell where the fruit was
        /// planted.
        /// </summary>
        public override RewardTargetTypes[] Targets { get; } =
        {
            RewardTargetTypes.Anything, 
            RewardTargetTypes.GroundTargets
        };

        public PlantTreeFruitOnReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {}

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intents.Intent intentCausedByCharacter, RewardTarget target)
        {
            if (intentCausedByCharacter is not PlantIntent typedIntent)
            {
                return false;
            }

            if (typedIntent.Source.TypeId != TypeIds.TreeFruit)
            {
                return false;
            }
            
            // A failed plant returns false, so only a planting that went through can earn the
            // reward.
            if (!typedIntent.DidSucceed)
            {
                return false;
            }

            // PlantPosition is nullable. The null-forgiving read assumes a successful PlantIntent
            // always has it set; reading Value on null would throw InvalidOperationException.
            return CheckTarget(typedIntent.Grid, typedIntent.PlantPosition!.Value, target);
        }
    }
    
    public class PlantTreeFruitBesideReward : TargetedReward
    {
        public override RewardTargetTypes[] Targets { get; } =
        {
            RewardTargetTypes.Anything, 
            RewardTargetTypes.ObjectType,
            RewardTargetTypes.Characters
        };

        public PlantTreeFruitBesideReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {}

        /// <summary>
        /// Set to false, so the planting character cannot itself be the target of this reward.
        /// </summary>
        public override bool CanUserTargetSelf => false;

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intents.Intent intentCausedByCharacter, RewardTarget target)
        {
            if (intentCausedByCharacter is not PlantIntent typedIntent)
            {
                return false;
            }

            if (typedIntent.Source.TypeId != TypeIds.TreeFruit)
            {
                return false;
            }

            if (!typedIntent.DidSucceed)
            {
                return false;
            }

            // Passes only the XZ part of the plant position, so the beside check ignores height.
            // The on-target check above passes the full position.
            return CheckBesideTarget(typedIntent.Grid, typedIntent.PlantPosition!.Value.XZ, target);
        }
    }

}
