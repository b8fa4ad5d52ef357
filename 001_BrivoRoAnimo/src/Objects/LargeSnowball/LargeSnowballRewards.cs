/*
 * Groups the large snowball rewards under a category whose id is the class name. Three rewards are
 * targeted pushes: toward a target, away from one, or onto an object type or ground. The others
 * are any successful push and the snowball's destruction. The static instances are shared and
 * listed in SupportedRewards.
 */
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;

namespace BrivoRo.Animo.Objects.LargeSnowball
{
    [RegisterRewards]
    public class LargeSnowballRewards : RewardCategory
    {
        #region Public methods
        
        public const string name = nameof(LargeSnowballRewards);
        public static readonly PushLargeSnowballTowardsReward PushTowards = new PushLargeSnowballTowardsReward(name, nameof(PushTowards));
        public static readonly PushLargeSnowballAwayReward PushAway = new PushLargeSnowballAwayReward(name, nameof(PushAway));
        public static readonly PushLargeSnowballOntoReward PushOnto = new PushLargeSnowballOntoReward(name, nameof(PushOnto));
        /// <summary>
        /// Registered under the id "Push" rather than its field name.
        /// </summary>
        public static readonly PushLargeSnowballReward PushLargeSnowball = new PushLargeSnowballReward(name, "Push");
        /// <summary>
        /// Destroyed is the shared object-destroyed reward bound to the large snowball type id.
        /// </summary>
        public static readonly ObjectDestroyedReward Destroyed = new ObjectDestroyedReward(name, nameof(Destroyed), TypeIds.LargeSnowball);


        #endregion

        #region RewardCategory overrides

        public override TypeIds? AssociatedObject => TypeIds.LargeSnowball;
        public override string CategoryId => name;
        protected override Reward[] SupportedRewards { get; } =
        {
            PushTowards,
            PushAway,
            PushOnto,
            PushLargeSnowball,
            Destroyed
        };

        #endregion
    }
}
