/*
 * Reward category for the flower seed. It holds three rewards: planting a seed on a ground target,
 * planting one beside a target, and a seed being destroyed. The ids of the first two rewards come
 * from nameof of their fields, so renaming either field changes its reward id string.
 */
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;

namespace BrivoRo.Animo.Objects.FlowerSeed
{
    [RegisterRewards]
    public class FlowerSeedRewards : RewardCategory
    {
        public const string name = "FlowerSeedRewards";

        public override TypeIds? AssociatedObject => TypeIds.FlowerSeed;
        public override string CategoryId => name;
        /// <summary>
        /// The static fields below are initialized before any instance exists, so this array never
        /// sees nulls.
        /// </summary>
        protected override Reward[] SupportedRewards { get; } = {
            PlantFlowerSeedOn,
            PlantFlowerSeedBeside,
            DestroyFlowerSeed,
        };
        
        public static readonly PlantFlowerSeedOnReward PlantFlowerSeedOn = new PlantFlowerSeedOnReward(name, nameof(PlantFlowerSeedOn));
        public static readonly PlantFlowerSeedBesideReward PlantFlowerSeedBeside = new PlantFlowerSeedBesideReward(name, nameof(PlantFlowerSeedBeside));
        /// <summary>
        /// The reward is scoped to FlowerSeed, so only seed destruction counts.
        /// </summary>
        public static readonly ObjectDestroyedReward DestroyFlowerSeed = new ObjectDestroyedReward(name, nameof(DestroyFlowerSeed), TypeIds.FlowerSeed);
    }
}
