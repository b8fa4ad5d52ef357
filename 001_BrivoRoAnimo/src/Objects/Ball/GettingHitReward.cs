/*
 * Rewards a character for being hit by a ball during the last simulation step. After each step it
 * scans every intent the grid's SimulationRunner holds. For ball-sourced ArcLaunchIntent or
 * BallRollIntent instances, it reports true as soon as the character appears among the objects the
 * ball bounced on or ricocheted off. The target argument is not used.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.Ball
{
    public class GettingHitReward : Reward
    {
        public GettingHitReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateAfterStep(CharacterObject character, RewardTarget? target)
        {
            foreach (var intent in character.Grid.SimulationRunner.Intents)
            {
                switch (intent)
                {
                    // The null-conditional check lets an intent with no source fall through
                    // without throwing.
                    case ArcLaunchIntent arc when arc.Source?.TypeId == TypeIds.Ball:
                    {
                        // The recorded path index is ignored, so any hit during the step counts.
                        foreach (var (idx, obj) in arc.BouncedGridObjects)
                        {
                            if (obj == character) return true;
                        }
                        foreach (var (idx, obj) in arc.RicochetedGridObjects)
                        {
                            if (obj == character) return true;
                        }

                        break;
                    }
                    case BallRollIntent roll when roll.Source?.TypeId == TypeIds.Ball:
                    {
                        foreach (var (idx, obj) in roll.BouncedGridObjects)
                        {
                            if (obj == character) return true;
                        }
                        foreach (var (idx, obj) in roll.RicochetedGridObjects)
                        {
                            if (obj == character) return true;
                        }

                        break;
                    }
                }
            }

            return false;
        }
    }
}
