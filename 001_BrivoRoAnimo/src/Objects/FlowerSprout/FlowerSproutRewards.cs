/*
 * Reward category for the flower sprout, holding rewards for making a sprout grow and for a sprout
 * being destroyed.
 */
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;

namespace BrivoRo.Animo.Objects.FlowerSprout
{
    [RegisterRewards]
    public class FlowerSproutRewards : RewardCategory
    {
        public const string name = "FlowerSproutRewards";

        public override TypeIds? AssociatedObject => TypeIds.FlowerSprout;
        public override string CategoryId => name;
        protected override Reward[] SupportedRewards { get; } = {
            MakeFlowerSproutGrow,
            Destroy,
        };
        
        public static readonly MakeFlowerSproutGrowReward MakeFlowerSproutGrow = new MakeFlowerSproutGrowReward(name, nameof(MakeFlowerSproutGrow));
        /// <summary>
        /// The id "DestroyFlowerSprout" is written out by hand, so unlike the grow reward it does
        /// not match its field name.
        /// </summary>
        public static readonly ObjectDestroyedReward Destroy = new ObjectDestroyedReward(name, "DestroyFlowerSprout", TypeIds.FlowerSprout);
    }
}
