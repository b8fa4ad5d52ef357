/*
 * Reward category for fire, picked up through the RegisterRewards attribute. It holds one reward,
 * Extinguished, an ObjectDestroyedReward tied to the Fire type id.
 */
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;

#nullable enable

namespace BrivoRo.Animo.Objects.Fire {
    #region Reward Definition

    [RegisterRewards]
    public class FireRewards : RewardCategory {
        /// <summary>
        /// This constant serves both as CategoryId and as the first argument of the reward defined
        /// below.
        /// </summary>
        public const string name = "FireRewards";

        public static readonly ObjectDestroyedReward Extinguished = new ObjectDestroyedReward(name, "Extinguished", TypeIds.Fire);

        protected override Reward[] SupportedRewards { get; } = {
            Extinguished,
        };

        public override TypeIds? AssociatedObject => TypeIds.Fire;
        public override string CategoryId => name;
    }

    #endregion
}
