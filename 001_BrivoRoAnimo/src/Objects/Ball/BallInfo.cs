/*
 * Describes the ball object type for registration: the GridObject class it creates, how it behaves
 * on the grid and in water, and which effects it accepts. CreateObject returns a new BallObject on
 * each call. RegisterConflictResolvers pairs each ball-related intent priority with the delegate
 * that handles conflicts at that priority.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Intents.ConflictResolvers;

namespace BrivoRo.Animo.Objects.Ball
{
    [Register]
    public record BallInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.Ball;
        public override Type Type => typeof(BallObject);
        public override TypeIds[] CreatesObjects => null;
        public override TypeIds[] TransformsInto => null;
        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;
        /// <summary>
        /// A ball does not occupy its cell but can be used where it lies on the grid; BallObject
        /// turns that use into a kick.
        /// </summary>
        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => true;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 30;
        /// <summary>
        /// Unlike the bat, a ball survives both deep and shallow water.
        /// </summary>
        public override bool IsDestroyedInDeepWater => false;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 3f;

        /// <summary>
        /// Projectile hits, splash and feed are refused, while bounce, ricochet, push, slash, burn
        /// and smack are accepted. An Effects value with no arm here makes the switch expression
        /// throw at runtime.
        /// </summary>
        public override bool CanReceiveEffect(Effects effect) => effect switch
        {
            Effects.Slash => true,
            Effects.Burn => true,
            Effects.Push => true,
            Effects.Splash => false,
            Effects.Feed => false,
            Effects.HitByProjectile => false,
            Effects.Bounced => true,
            Effects.Ricocheted => true,
            Effects.Smack => true,
        };

        public override GridObject CreateObject() => new BallObject();

        public override List<(float, IntentConflictResolver)> RegisterConflictResolvers()
        {
            var resolvers = new List<(float, IntentConflictResolver)>();
            // Arc launch, roll and throw intents share ExecuteAllConflictResolver.Resolve, while
            // kicks use KickBallIntent.ResolveKick. The list is built anew on every call.
            resolvers.Add((IntentPriorities.ArcLaunch, new IntentConflictResolver(ExecuteAllConflictResolver.Resolve)));
            resolvers.Add((IntentPriorities.BallRoll, new IntentConflictResolver(ExecuteAllConflictResolver.Resolve)));
            resolvers.Add((IntentPriorities.ThrowBall, new IntentConflictResolver(ExecuteAllConflictResolver.Resolve)));
            resolvers.Add((IntentPriorities.KickBall, new IntentConflictResolver(KickBallIntent.ResolveKick)));
            return resolvers;
        }
    }
}
