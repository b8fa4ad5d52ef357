/*
 * Decides whether a ball's projectile intent struck a reward target. A Block target is met by any
 * ricochet point whose GetObjects count for this intent is zero, that is, a ricochet with no
 * object involved. Other targets are matched against every object the projectile recorded as
 * ricocheted off or bounced on, with ricochets checked first. Non-ball sources and non-projectile
 * intents give false.
 */
using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Ball
{
    public class BallHitTargetReward : TargetedReward
    {
        /// <summary>
        /// Unlike the fly-over reward, the character can't name itself as the target here.
        /// </summary>
        public override bool CanUserTargetSelf => false;

        public override RewardTargetTypes[] Targets { get; } =
        {
            RewardTargetTypes.Anything,
            RewardTargetTypes.ObjectType,
            RewardTargetTypes.Characters,
            RewardTargetTypes.Block,
        };

        public BallHitTargetReward(string categoryId, string rewardId) :
            base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget target)
        {
            if (intentCausedByCharacter.Source.TypeId != TypeIds.Ball) return false;

            switch (intentCausedByCharacter)
            {
                case ProjectileIntent projectileIntent:
                {
                    // Block is handled apart because a bare ricochet has no object to hand to
                    // CheckTarget.
                    if (target.Type == RewardTargetTypes.Block)
                    {
                        foreach (var point in projectileIntent.Path)
                        {
                            if (point.PathPointType == ProjectileIntent.PathPointTypes.Ricochet)
                            {
                                if (point.GetObjects(projectileIntent) == 0)
                                {
                                    return true;
                                }
                            }
                        }
                        return false;
                    }

                    // Each entry pairs a path index with an object, and only the object is tested.
                    foreach (var tuple in projectileIntent.RicochetedGridObjects)
                    {
                        var gridObject = tuple.Item2;
                        if (CheckTarget(gridObject, target)) return true;
                    }
                    foreach (var tuple in projectileIntent.BouncedGridObjects)
                    {
                        var gridObject = tuple.Item2;
                        if (CheckTarget(gridObject, target)) return true;
                    }

                    break;
                }
            }

            return false;
        }
    }
}
