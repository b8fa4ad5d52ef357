/*
 * Defines the block maker reward category and two of its reward checks. The category holds six
 * shared static reward instances keyed by one category name and tied to TypeIds.BlockMaker.
 * MakeBlockReward pays whenever a MakeBlockIntent caused by the character succeeded.
 * MakeBlockUnderReward also needs a floor position and a target that matches at that cell.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Rewards.Categories;

namespace BrivoRo.Animo.Objects.BlockMaker
{
    [RegisterRewards]
    public class BlockMakerRewards : RewardCategory
    {
        public const string name = "BlockMakerRewards";
        public static readonly MakeBlockReward MakeBlock = new MakeBlockReward(BlockMakerRewards.name, "MakeBlock");
        public static readonly MakeBlockUnderReward MakeBlockUnder = new MakeBlockUnderReward(BlockMakerRewards.name, "MakeBlockUnder");

        public static readonly MakeBlockAtHeightReward MakeBlockAtHeight =
            new MakeBlockAtHeightReward(name, "MakeBlockAtHeight");

        public static readonly MakeBlockBesideReward MakeBlockBeside = new MakeBlockBesideReward(name, "MakeBlockBeside");
        public static readonly MakeBlockFailReward MakeBlockFail = new MakeBlockFailReward(BlockMakerRewards.name, "MakeBlockFail");
        public static readonly ObjectDestroyedReward ObjectDestroyed = new ObjectDestroyedReward(BlockMakerRewards.name, "Destroyed", TypeIds.BlockMaker);
        public override TypeIds? AssociatedObject => TypeIds.BlockMaker;
        public override string CategoryId => name;

        /// <summary>
        /// A reward belongs to the category only if it is listed here. Static initializers run
        /// before any instance exists, so these fields are already set when this array is built.
        /// </summary>
        protected override Reward[] SupportedRewards { get; } =
        {
            MakeBlock,
            MakeBlockUnder,
            MakeBlockAtHeight,
            MakeBlockBeside,
            MakeBlockFail,
            ObjectDestroyed
        };
    }

    public class MakeBlockReward : Reward
    {
        public MakeBlockReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget? target)
        {
            // Any other intent type, or null, fails the pattern match and yields false.
            if (intentCausedByCharacter is MakeBlockIntent makeBlockIntent)
            {
                return makeBlockIntent.DidSucceed;
            }

            return false;
        }
    }

    public class MakeBlockUnderReward : TargetedReward
    {
        public override bool CanUserTargetSelf => false;

        public override RewardTargetTypes[] Targets { get; } =
        {
            RewardTargetTypes.Anything,
            RewardTargetTypes.Characters,
            RewardTargetTypes.ObjectType,
            RewardTargetTypes.Nothing
            
        };

        public MakeBlockUnderReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        /// <summary>
        /// The checks run in a fixed order. The intent must be a MakeBlockIntent, it must have
        /// succeeded, and it must report a floor position; only then is the target tested.
        /// </summary>
        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget target)
        {
            if (!(intentCausedByCharacter is MakeBlockIntent makeBlockIntent))
                return false;

            if (!makeBlockIntent.DidSucceed)
                return false;

            // This guard must come before reading .Value, which would throw on a null nullable.
            if (makeBlockIntent.NewFloorPosition == null)
                return false;

            var floorPosition = makeBlockIntent.NewFloorPosition.Value;
            // The target is judged at the new floor position on the intent's own grid, not at the
            // character's cell.
            return CheckTarget(makeBlockIntent.Grid, floorPosition, target);
        }
    }
}
