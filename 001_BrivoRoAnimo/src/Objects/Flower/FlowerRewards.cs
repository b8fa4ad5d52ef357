/*
 * Gathers the flower rewards under one category whose id is the class name: giving a flower,
 * making a seed, wilting and destroying a flower. The static instances are built once and shared
 * through SupportedRewards.
 */
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;

namespace BrivoRo.Animo.Objects.Flower
{
    [RegisterRewards]
    public class FlowerRewards : RewardCategory
    {
        #region Public methods
        
        public const string name = nameof(FlowerRewards);
        public static readonly GiftFlowerReward Gift = new GiftFlowerReward(name, nameof(Gift));
        /// <summary>
        /// The reward id is the literal "Make", not the field name as with Gift and Wilt.
        /// </summary>
        public static readonly MakeFlowerSeedReward MakeFlowerSeed = new MakeFlowerSeedReward(name, "Make");
        public static readonly WiltFlowerReward Wilt = new WiltFlowerReward(name, nameof(Wilt));
        /// <summary>
        /// Destroy is the shared object-destroyed reward, bound to the flower type id.
        /// </summary>
        public static readonly ObjectDestroyedReward DestroyFlower = new ObjectDestroyedReward(name, "Destroy", TypeIds.Flower);

        #endregion

        #region RewardCategory overrides

        public override TypeIds? AssociatedObject => TypeIds.Flower;
        public override string CategoryId => name;
        protected override Reward[] SupportedRewards { get; } =
        {
            Gift,
            MakeFlowerSeed,
            Wilt,
            DestroyFlower
        };

        #endregion
    }
}
