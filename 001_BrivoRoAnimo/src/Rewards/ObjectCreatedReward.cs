using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Rewards
{
    internal class ObjectCreatedReward: Reward
    {
        private readonly TypeIds _targetId;
        public ObjectCreatedReward(string categoryId, string rewardId,TypeIds id) : base(categoryId, rewardId) => _targetId = id;

        /// <summary>
        /// Counts only an OnCreatedIntent whose source has the configured type. Any other intent
        /// never matches, and the target is not used.
        /// </summary>
        public override bool EvaluateOnIntentExecute(CharacterObject characterObject, Intent intentCausedByCharacter, RewardTarget? target)
        {
            var createdIntent = intentCausedByCharacter as OnCreatedIntent;
            return createdIntent != null && createdIntent.Source.TypeId == _targetId;
        }
    }
}
