/*
 * Reward category for the flamethrower, with id "FlamethrowerRewards". It holds two rewards:
 * spraying fire at a target, and the flamethrower being destroyed.
 */
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;

namespace BrivoRo.Animo.Objects.Flamethrower
{
    [RegisterRewards]
    public class FlamethrowerRewards : RewardCategory
    {
        public const string name = "FlamethrowerRewards";

        public override TypeIds? AssociatedObject => TypeIds.Flamethrower;
        public override string CategoryId => name;
        /// <summary>
        /// This instance initializer reads the static fields declared below. Statics are set before
        /// any instance is built, so their later position is harmless.
        /// </summary>
        protected override Reward[] SupportedRewards { get; } = {
            SprayFire,
            ObjectDestroyed,
        };

        public static readonly SprayFireOnReward SprayFire = new SprayFireOnReward(name, "SprayedFire");
        public static readonly ObjectDestroyedReward ObjectDestroyed = new ObjectDestroyedReward(name, "Destroyed", TypeIds.Flamethrower);
    }
}
