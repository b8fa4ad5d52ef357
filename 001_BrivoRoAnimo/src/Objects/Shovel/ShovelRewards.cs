/*
 * The shovel's reward category: a set of named rewards tied to the Shovel type, each built from
 * this category's name and its own id. Only DestroyBlockReward's check is defined here, and it
 * fires when the character's dig actually removed a block.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Config;

namespace BrivoRo.Animo.Objects.Shovel
{
    [RegisterRewards]
    public class ShovelRewards : RewardCategory
    {
        /// <summary>
        /// Every reward below receives this as its category id, and CategoryId returns it too, so
        /// renaming the class changes the identity of every shovel reward.
        /// </summary>
        public const string name = nameof(ShovelRewards);
        
        public static readonly DestroyBlockReward DestroyBlock = new(name, nameof(DestroyBlock));
        public static readonly DestroyBlockUnderReward DestroyBlockUnder = new(name, nameof(DestroyBlockUnder));
        public static readonly DestroyBlockAtHeightReward DestroyBlockAtHeight = new(name, nameof(DestroyBlockAtHeight));
        public static readonly DestroyBlockBesideReward DestroyBlockBeside = new(name, nameof(DestroyBlockBeside));
        public static readonly DestroyBlockFailReward DestroyBlockFail = new(name, nameof(DestroyBlockFail));
        /// <summary>
        /// Its id is the literal "Destroyed", not the field name.
        /// </summary>
        public static readonly ObjectDestroyedReward ObjectDestroyed = new(name, "Destroyed", TypeIds.Shovel);

        protected override Reward[] SupportedRewards { get; } =
        {
            DestroyBlock,
            DestroyBlockUnder,
            DestroyBlockAtHeight,
            DestroyBlockBeside,
            DestroyBlockFail,
            ObjectDestroyed
        };
        
        public override TypeIds? AssociatedObject => TypeIds.Shovel;
        public override string CategoryId => name;
    }

    public class DestroyBlockReward : Reward
    {
        public DestroyBlockReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
            
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget? target)
        {
            // DidSucceed means DestroyedAtCell was set, which happens only after a successful
            // block removal. An intent that stopped early on range, depth or an obstacle does not
            // count.
            return intentCausedByCharacter is DestroyBlockIntent {DidSucceed: true};
        }
    }
}
