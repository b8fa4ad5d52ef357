/*
 * The small snowball's reward category. Three rewards judge a throw: HitTargetReward and
 * ThrowReward inspect the intent the character caused while it executes. GettingHitReward instead
 * runs after the step and scans every intent in the simulation runner to see whether this
 * character was struck. The fourth reward tracks the snowball being destroyed.
 */
using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Config;

namespace BrivoRo.Animo.Objects.SmallSnowball
{
    [RegisterRewards]
    public class SmallSnowballRewards : RewardCategory
    {
        public const string name = nameof(SmallSnowballRewards);

        /// <summary>
        /// The three checks read the ArcLaunchIntent built by ThrowSmallSnowballIntent, so they
        /// only see what that arc records.
        /// </summary>
        public static readonly HitTargetReward HitTarget = new(name, nameof(HitTarget));
        public static readonly ThrowReward Throw = new(name, nameof(Throw));
        public static readonly GettingHitReward GettingHit = new(name, nameof(GettingHit));
        public static readonly ObjectDestroyedReward ObjectDestroyed = new(name, "Destroyed", TypeIds.SmallSnowball);

        protected override Reward[] SupportedRewards { get; } = { HitTarget, Throw, GettingHit, ObjectDestroyed };
        
        public override TypeIds? AssociatedObject => TypeIds.SmallSnowball;
        public override string CategoryId => name;
    }

    public class HitTargetReward : TargetedReward
    {
        public override RewardTargetTypes[] Targets { get; } =
        {
            RewardTargetTypes.Anything,
            RewardTargetTypes.ObjectType,
            RewardTargetTypes.Characters,
            RewardTargetTypes.Block,
            RewardTargetTypes.Nothing
        };
        
        public HitTargetReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
            
        }

        public override bool CanUserTargetSelf => false;

        /// <summary>
        /// Arcs launched by any other object type are rejected first, so only small snowball throws
        /// are judged against the target.
        /// </summary>
        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget target)
        {
            if (intentCausedByCharacter is not ArcLaunchIntent snowballArc || snowballArc.Source.TypeId != TypeIds.SmallSnowball)
                return false;

            switch (target.Type)
            {
                case RewardTargetTypes.Anything:
                    // Anything and Nothing split on the ricochet count: 0 ricochets satisfies only
                    // Nothing, and 1 or more satisfies only Anything.
                    return snowballArc.RicochetCount > 0;
                case RewardTargetTypes.ObjectType:
                    // Only the object half (Item2) of each ricochet record is used. The first
                    // object whose TypeId equals the requested type ends the search with true.
                    foreach ((int, GridObject) ricochetObj in snowballArc.RicochetedGridObjects)
                    {
                        var obj = ricochetObj.Item2;
                        if (obj.TypeId == target.ObjectTypeTarget)
                            return true;
                    }
                    return false;
                case RewardTargetTypes.Characters:
                    foreach ((int, GridObject) ricochetObj in snowballArc.RicochetedGridObjects)
                    {
                        var obj = ricochetObj.Item2;

                        // A non-null result from FilterCharacterByTarget, given the ricocheted
                        // object, the target and the thrower, counts as a hit. Objects that don't
                        // match are skipped.
                        var characterTarget = FilterCharacterByTarget(obj, target, character);

                        if (characterTarget != null)
                            return true;
                    }
                    return false;
                case RewardTargetTypes.Block:
                    // Block depends only on the arc's final Result, not on the ricochet list.
                    return snowballArc.Result == ArcLaunchIntent.Results.Landed;
                case RewardTargetTypes.Nothing:
                    return snowballArc.RicochetCount <= 0;
                default:
                    // A target type outside the five declared in Targets throws.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    public class ThrowReward : Reward
    {
        public ThrowReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget? target)
        {
            return intentCausedByCharacter is ThrowSmallSnowballIntent {DidSucceed: true};
        }
    }

    public class GettingHitReward : Reward
    {
        public GettingHitReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
            
        }

        /// <summary>
        /// Scans every intent the runner holds, not only those caused by this character, so throws
        /// by anyone, including the character itself, are checked.
        /// </summary>
        public override bool EvaluateAfterStep(CharacterObject character, RewardTarget? target)
        {
            foreach (var currentIntent in character.Grid.SimulationRunner.Intents)
            {
                // Only successful throws carry a SnowballArc. The character counts as hit if it
                // appears, compared by reference, in either the bounced or the ricocheted list;
                // the first match returns.
                if (currentIntent is ThrowSmallSnowballIntent {DidSucceed: true} executedSnowballThrow)
                {
                    var launchIntent = executedSnowballThrow.SnowballArc;

                    foreach ((int, GridObject) bounce in launchIntent.BouncedGridObjects)
                    {
                        var obj = bounce.Item2;
                        if (ReferenceEquals(obj, character))
                            return true;
                    }

                    foreach ((int, GridObject) ricochet in launchIntent.RicochetedGridObjects)
                    {
                        var obj = ricochet.Item2;
                        if (ReferenceEquals(obj, character))
                            return true;
                    }
                }
            }

            // No successful throw touched this character during the step.
            return false;
        }
    }
}
