/*
 * The snowball heap's reward category, with a grab reward and a destroyed reward tied to the
 * SnowballHeap type. The grab reward fires only when the character's GrabSnowballIntent actually
 * created and grabbed a snowball, so a refused grab earns nothing.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;

namespace BrivoRo.Animo.Objects.SnowballHeap
{
    [RegisterRewards]
    public class SnowballHeapRewards : RewardCategory
    {
        public const string name = nameof(SnowballHeapRewards);
        
        public static readonly GrabSnowballReward GrabSnowball = new(name, nameof(GrabSnowball));
        /// <summary>
        /// Its id comes from the field name, so it is "Destroy" here, while the shovel and snowball
        /// categories use "Destroyed".
        /// </summary>
        public static readonly ObjectDestroyedReward Destroy = new(name, nameof(Destroy), TypeIds.SnowballHeap);

        protected override Reward[] SupportedRewards { get; } = { GrabSnowball, Destroy };
        
        public override TypeIds? AssociatedObject => TypeIds.SnowballHeap;
        public override string CategoryId => name;
    }

    public class GrabSnowballReward : Reward
    {
        public GrabSnowballReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
            
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget? target)
        {
            return intentCausedByCharacter is GrabSnowballIntent {DidSucceed: true};
        }
    }
}
