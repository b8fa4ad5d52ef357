/*
 * Defines the character reward category with two targeted rewards. Both are shared static
 * instances keyed by the category name and tied to TypeIds.Character. Hug pays when the
 * character's own hug succeeded. CauseOtherCharacterToBecome pays when another character's state
 * change ends in the state named by the target.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Rewards.Categories;

namespace BrivoRo.Animo.Objects.Character
{
    [RegisterRewards]
    public class CharacterRewards : RewardCategory
    {
        public const string name = "CharacterRewards";
        public static readonly HugReward Hug = new HugReward(CharacterRewards.name, "Hug");
        public static readonly CauseOtherCharacterToBecomeReward CauseOtherCharacterToBecome = new CauseOtherCharacterToBecomeReward(CharacterRewards.name, "CauseOtherCharacterToBecome");
        public override TypeIds? AssociatedObject => TypeIds.Character;
        public override string CategoryId => name;
        
        protected override Reward[] SupportedRewards { get; } =
        {
            Hug,
            CauseOtherCharacterToBecome
        };
    }

    public class HugReward : TargetedReward
    {
        public override bool CanUserTargetSelf => false;

        public override RewardTargetTypes[] Targets { get; } =
        {
            RewardTargetTypes.Anything,
            RewardTargetTypes.Characters,
        };

        public HugReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget target)
        {
            // DidSucceed is true once a neighbouring character was reached. The User check stops a
            // character from earning this reward for a hug that someone else performed.
            if (intentCausedByCharacter is HugCharacterIntent hugIntent)
                return hugIntent.DidSucceed && hugIntent.User == character;

            return false;
        }
    }

    public class CauseOtherCharacterToBecomeReward : TargetedReward
    {
        public override bool CanUserTargetSelf => false;

        public override RewardTargetTypes[] Targets { get; } = {
            RewardTargetTypes.States
        };

        public CauseOtherCharacterToBecomeReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget target)
        {
            if (!(intentCausedByCharacter is OnCharacterStateChangedIntent intent))
                return false;

            // When the source is the rewarded character itself, the change is to its own state,
            // which does not count here.
            if (intent.Source == character)
                return false;

            // Example: a hug that un-stuns another character emits a change with NewState Ok. That
            // matches a target whose StateTarget is Ok and pays the hugging character.
            return intent.NewState == target.StateTarget;
        }
    }
}
