/*
 * Pairs one Reward, stored only as category and reward ids, with an amount and an optional target;
 * RewardEvaluator walks these each step. Only members tagged JsonProperty are saved, so Category
 * and Reward are not stored but looked up from RewardRegistry on each read. IsValid gates
 * evaluation, since RewardEvaluator skips any function that fails it. The two Evaluate methods
 * forward to the resolved Reward together with this function's Target.
 */
using Newtonsoft.Json;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards.Categories;

namespace BrivoRo.Animo.Rewards
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RewardFunction
    {
        [JsonProperty] public RewardAmounts RewardAmount { get; set; }
        [JsonProperty] internal string CategoryId { get; private set; }
        [JsonProperty] internal string RewardId { get; private set; }

        [JsonProperty]
        public RewardTarget? Target { get; set; }
        //RewardId is the key, Category Id is the category that the reward comes FROM (so we can fetch it).

        public RewardCategory Category
        {
            // Looked up in the registry on every access; setting a category clears RewardId and
            // Target, so a reward must be chosen again before IsValid can pass.
            get => RewardRegistry.Instance.Get(CategoryId);
            set
            {
                CategoryId = value?.CategoryId;
                RewardId = null;
                Target = null;
            }
        }

        public Reward Reward
        {
            get => Category?.Get(RewardId);
            set 
            {
                // Setting a reward copies both of its ids and drops any target, so a target chosen
                // for the previous reward is never kept.
                RewardId = value?.RewardId;
                CategoryId = value?.CategoryId;
                Target = null;
            }
        }
        
        public bool IsValid
        {
            get
            {
                // Any one of these makes the function invalid: a None amount, a missing id, an id
                // the category does not resolve, a reward the category does not support, or a
                // targeted reward without a target.
                if (RewardAmount == RewardAmounts.None) return false;
                if (RewardId == null) return false;
                if (Reward == null) return false;
                if (Category?.Supports(Reward) != true) return false;
                if (Reward.HasTarget && !Target.HasValue) return false;
                return true;
            }
        }

        /// <summary>
        /// The enum value itself is the weight; RewardEvaluator multiplies it by the execution
        /// count, so an amount whose value is -2, fired three times, adds -6.
        /// </summary>
        public int Scale => (int)RewardAmount;

        public bool EvaluateOnIntentExecute(CharacterObject character, Intent justExecutedIntent)
            => Reward?.EvaluateOnIntentExecute(character, justExecutedIntent, Target) ?? false;
        public bool EvaluateAfterStep(CharacterObject character)
            => Reward?.EvaluateAfterStep(character, Target) ?? false;

        /// <summary>A new reward function with the same values, for an edit that leaves this one as it is.</summary>
        public RewardFunction Copy() => (RewardFunction)MemberwiseClone();

        public override string ToString() => $"{RewardAmount} - {Category} - {Reward} - {Target}";
    }
}
