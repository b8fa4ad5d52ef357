using System.Collections.Generic;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Rewards
{
    /// <summary>
    /// An evaluator for handling the summation of rewards
    /// </summary>
    public class RewardEvaluator : ISimulationObserver
    {
        public int CharacterId { get; private set; }

        /// <summary>
        /// _rewards and _executionCounts are parallel lists and must stay the same length, so every
        /// resize changes both.
        /// </summary>
        private readonly List<RewardFunction> _rewards = new List<RewardFunction>();
        private readonly List<int> _executionCounts = new List<int>();
        public ReadOnlyList<RewardFunction> Rewards => _rewards;

        /// <summary>
        /// Number of times a reward has been executed in the current step
        /// </summary>
        /// <param name="rewardFunctionIndex"></param>
        /// <returns></returns>
        public int GetExecutionCount(int rewardFunctionIndex) => _executionCounts[rewardFunctionIndex];

        /// <summary>
        /// The function must belong to this evaluator, or IndexOf returns -1 and the indexer
        /// throws. A null function returns 0.
        /// </summary>
        public int GetExecutionCount(RewardFunction rewardFunction)
            => rewardFunction == null ? 0 :_executionCounts[_rewards.IndexOf(rewardFunction)];
        
        public RewardEvaluator(int characterId, List<RewardFunction>rewardFunctions)
        {
            CharacterId = characterId;
            SetRewards(rewardFunctions);
        }
        /// <summary>
        /// Sets the number of rewards currently being checked. Rewards added to this evaluator must be set in the range of numRewards. Extra rewards will be discarded
        /// </summary>
        /// <param name="numRewards"></param>
        public void SetRewardCount(int numRewards)
        {
            _rewards.SetSize(numRewards, null);
            _executionCounts.SetSize(numRewards, 0);
            //They may also be expanded.
        }

        /// <summary>
        /// Out-of-range indexes are logged and ignored. Assigning a slot resets its count.
        /// </summary>
        public void SetRewardFunction(int index, RewardFunction rewardFunction)
        {
            if (index < 0 || index >= _rewards.Count)
            {
                AnimoLogger.LogWarning("Attempting to assign a rewardFunction to out of bounds reward index");
            }
            else
            {
                _rewards[index] = rewardFunction;
                _executionCounts[index] = 0;
            }
        }

        /// <summary>
        /// Called after an intent has been executed.
        /// </summary>
        /// <param name="intent">The intent.</param>
        public void OnIntentExecuted(Intent intent)
        {
            // Only intents caused by this evaluator's character are counted. Null and invalid
            // slots are skipped.
            var character = intent.Grid.GetCharacter(CharacterId);
            if(!intent.WasCausedBy(character)) return;
            for (int i = 0; i < _rewards.Count; i++)
            {
                var rw = _rewards[i];
                if (rw?.IsValid != true) continue;
                if(rw?.EvaluateOnIntentExecute(character,intent) == true) //If the reward function returns true then
                    _executionCounts[i]++; //Increment the execution count of this reward
            }
        }

        public void OnStepCompleted(VoxelGrid grid)
        {
            var character = grid.GetCharacter(CharacterId);
            for (int i = 0; i < _rewards.Count; i++)
            {
                var rw = _rewards[i];
                if (rw?.IsValid != true) continue;
                
                if(rw?.EvaluateAfterStep(character) == true)
                    _executionCounts[i]++; //Increment the execution count of this reward
            }
        }

        /// <summary>
        /// Counts keep adding up across intents and OnStepCompleted until they are cleared here or
        /// a slot is reassigned.
        /// </summary>
        public void ClearExecutionCounts()
        {
            for (var i = 0; i < _rewards.Count; i++)
            {
                _executionCounts[i] = 0;
            }
        }

        /// <summary>
        /// Sums Scale times count, and null slots add 0. For example, scales 2 and -1 with counts 3
        /// and 4 give 6 - 4 = 2.
        /// </summary>
        public float GetTotalRewardThisStep()
        {
            int res = 0;
            for (var i = 0; i < _rewards.Count; i++)
            {
                var reward = _rewards[i];
                var scale = reward?.Scale ?? 0;
                res += scale * _executionCounts[i];
            }

            return res;
        }

        /// <summary>
        /// Slots that already hold the same instance keep their counts. Only changed slots are
        /// reset.
        /// </summary>
        public void SetRewards(List<RewardFunction> agentDataCurrentRewards)
        {
            //Set the rewards in question
            //Set the reward amounts for each reward function
            if(agentDataCurrentRewards.Count != Rewards.Count) SetRewardCount(agentDataCurrentRewards.Count);
            for (var i = 0; i < agentDataCurrentRewards.Count; i++)
            {
                var rf = agentDataCurrentRewards[i];
                if(Rewards[i] != rf)
                    SetRewardFunction(i, rf);
            }
        }

        /// <summary>
        /// Adds only negatively scaled rewards, so the result is zero or below. Together with the
        /// positive total, it equals GetTotalRewardThisStep.
        /// </summary>
        public float GetTotalNegativeReward()
        {
            var total = 0.0f;
            for (int i = 0; i < Rewards.Count; i++)
            {
                var reward = Rewards.TryGetClass(i);
                if(reward == null) continue;
                if(reward.Scale < 0) total += GetExecutionCount(i) * reward.Scale;
            }
            return total;
        }

        /// <summary>
        /// Adds only positively scaled rewards, so the result is zero or above.
        /// </summary>
        public float GetTotalPositiveReward()
        {
            var total = 0.0f;
            for (int i = 0; i < Rewards.Count; i++)
            {
                var reward = Rewards.TryGetClass(i);
                if(reward == null) continue;
                if(reward.Scale > 0) total += GetExecutionCount(i) * reward.Scale;
            }
            return total;
        }
    }
}
