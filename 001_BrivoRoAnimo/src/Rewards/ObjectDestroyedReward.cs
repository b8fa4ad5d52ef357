/*
 * Matches only an OnDestroyedIntent whose destroyed source has the TypeId passed to the
 * constructor; any other intent yields false, and since HasTarget keeps the base value false, the
 * target argument is never read.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Rewards
{
    public class ObjectDestroyedReward: Reward
    {
        private readonly TypeIds _targetId;
        public ObjectDestroyedReward(string categoryId, string rewardId,TypeIds id) : base(categoryId, rewardId) => _targetId = id;
        
        public override bool EvaluateOnIntentExecute(CharacterObject characterObject, Intent intentCausedByCharacter, RewardTarget? target)
        {
            var destroyedIntent = intentCausedByCharacter as OnDestroyedIntent;
            return destroyedIntent != null && destroyedIntent.Source.TypeId == _targetId;
        }
    }
}
