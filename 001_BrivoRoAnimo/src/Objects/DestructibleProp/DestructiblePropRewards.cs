/*
 * Registers a single destruction reward for the destructible prop type.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;

namespace BrivoRo.Animo.Objects.DestructibleProp
{
    /// <summary>
    /// All of the potential rewards for destroying a <see cref="DestructiblePropObject"/>.
    /// </summary>
    [Config.RegisterRewards]
    public class DestructiblePropRewards : RewardCategory
    {
        public const string name = nameof(DestructiblePropRewards);
        
        /// <summary>
        /// The reward is built for TypeIds.DestructibleProp with the ids "DestructiblePropRewards"
        /// and "Destroyed", so its category id matches the name constant.
        /// </summary>
        public static ObjectDestroyedReward Destroyed = new ObjectDestroyedReward(nameof(DestructiblePropRewards), nameof(Destroyed), TypeIds.DestructibleProp);
        
        public override TypeIds? AssociatedObject => TypeIds.DestructibleProp;
        
        public override string CategoryId => name;
        
        protected override Reward[] SupportedRewards { get; } = 
        {
            Destroyed
        };
    }
}
