/*
 * The snow pal's reward category, with reward ids "Make", "Hurt" and "Destroyed". Making is
 * credited when the character's intent is an OnCreatedIntent whose source has the SnowPal type.
 * Hurting is credited for any OnSnowPalHurtIntent.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;

namespace BrivoRo.Animo.Objects.SnowPal
{
    [RegisterRewards]
    public class SnowPalRewards : RewardCategory
    {
        public const string name = nameof(SnowPalRewards);

        public static readonly MakingSnowPalReward MakingSnowPal = new(name, "Make");
        public static readonly HurtingSnowPalReward HurtingSnowPal = new(name, "Hurt");
        public static readonly ObjectDestroyedReward Destroyed = new(name, nameof(Destroyed), TypeIds.SnowPal);

        protected override Reward[] SupportedRewards { get; } = { MakingSnowPal, HurtingSnowPal, Destroyed };
        
        public override TypeIds? AssociatedObject => TypeIds.SnowPal;
        public override string CategoryId => name;
    }

    public class MakingSnowPalReward : Reward
    {
        public MakingSnowPalReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
            
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget? target)
        {
            // The extended property pattern fails without throwing when Source is null, and it
            // matches only a SnowPal type id.
            return intentCausedByCharacter is OnCreatedIntent {Source.TypeId: TypeIds.SnowPal};
        }
    }
    
    public class HurtingSnowPalReward : Reward
    {
        public HurtingSnowPalReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
            
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget? target)
        {
            // Unlike the other rewards here, no DidSucceed test is made: the intent's type alone
            // decides.
            return intentCausedByCharacter is OnSnowPalHurtIntent;

        }
    }
}
