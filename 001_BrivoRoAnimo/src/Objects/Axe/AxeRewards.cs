/*
 * Defines the reward category tied to the axe and its three rewards: a slash that hit a matching
 * target, a slash that hit nothing, and the axe being destroyed. The two slash rewards are judged
 * against the intent a character caused. They only respond to a SlashIntent, reading its
 * DidSucceed flag and its list of slashed objects.
 */
#nullable enable
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;

namespace BrivoRo.Animo.Objects.Axe {
    [RegisterRewards]
    public class AxeRewards : RewardCategory {
        public const string name = "AxeRewards";

        public override TypeIds? AssociatedObject   => TypeIds.Axe;
        public override string   CategoryId         => name;

        /// <summary>
        /// This instance initializer reads the static rewards declared below. Static initializers
        /// run before any instance is built, so the array is filled with real rewards, not nulls.
        /// </summary>
        protected override Reward[] SupportedRewards { get; } = new Reward[] {
            Slash,
            SlashMiss,
            Destroyed
        };

        public static readonly SlashReward          Slash           = new SlashReward(name, "SlashTarget");
        public static readonly SlashMissReward      SlashMiss       = new SlashMissReward(name, "SlashMiss");
        public static readonly ObjectDestroyedReward Destroyed       = new ObjectDestroyedReward(name, "Destroyed", TypeIds.Axe);
    }

    public class SlashReward : TargetedReward {

        /// <summary>
        /// An object type can be picked as a target only if its info returns true for
        /// CanReceiveEffect(Effects.Slash); by AxeInfo's table, the axe itself qualifies.
        /// </summary>
        public override bool TargetObjectTypeFilter(ObjectInfo obj) => obj.CanReceiveEffect(Effects.Slash);

        public override bool CanUserTargetSelf => false;

        public override RewardTargetTypes[]? Targets { get; } = {RewardTargetTypes.Anything, RewardTargetTypes.ObjectType, RewardTargetTypes.Characters};

        public SlashReward(string categoryId, string rewardId) : base(categoryId, rewardId) { }

        public override bool EvaluateOnIntentExecute(Objects.Character.CharacterObject characterObject, Intents.Intent intentCausedByCharacter, RewardTarget target)
        {
            // Returns true at the first slashed object that matches the target. A failed slash, or
            // any intent that isn't a SlashIntent, falls through to false.
            if (intentCausedByCharacter is SlashIntent slash && slash.DidSucceed) {
                foreach (var o in slash.SlashedObjects) {
                    if (CheckTarget(o, target)) {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    public class SlashMissReward : Reward {
        public SlashMissReward(string categoryId, string rewardId) : base(categoryId, rewardId) { }

        public override bool EvaluateOnIntentExecute(Objects.Character.CharacterObject character, Intents.Intent intentCausedByCharacter, RewardTarget? target) {
            // True only for a SlashIntent that slashed nothing; the target argument plays no part.
            return (intentCausedByCharacter is SlashIntent slash && !slash.DidSucceed);
        }
    }
}
