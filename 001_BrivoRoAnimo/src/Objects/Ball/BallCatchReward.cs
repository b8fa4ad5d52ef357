/*
 * Rewards a character for catching a ball. After each step it scans every intent held by the
 * grid's simulation runner and succeeds on the first ArcLaunchIntent whose source is a ball and
 * whose Catcher is this character.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.Ball
{
    public class BallCatchReward : Reward
    {
        public BallCatchReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateAfterStep(CharacterObject character, RewardTarget? target)
        {
            // The character does not have to have caused the intent, only to be named as its
            // Catcher.
            foreach (var intent in character.Grid.SimulationRunner.Intents)
            {
                if ((intent is ArcLaunchIntent arcLaunchIntent) &&
                    intent.Source.TypeId == TypeIds.Ball &&
                    arcLaunchIntent.Catcher == character)
                    return true;
            }

            return false;
        }
    }
}
