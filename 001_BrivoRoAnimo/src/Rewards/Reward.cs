/*
 * Base type for reward kinds, each named by a category id and a reward id; both evaluation hooks
 * default to false, so a subclass overrides the one it needs, and HasTarget when it reads a
 * RewardTarget.
 */
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Rewards
{
    public abstract class Reward
    {
        public string CategoryId { get; }
        public string RewardId { get; }

        public virtual bool HasTarget => false;
        
        public override string ToString() => RewardId;

        public virtual bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget? target) => false;

        public virtual bool EvaluateAfterStep(CharacterObject character, RewardTarget? target) => false;

        protected Reward(string categoryId, string rewardId)
        {
            CategoryId = categoryId;
            RewardId = rewardId;
        }
    }
}
