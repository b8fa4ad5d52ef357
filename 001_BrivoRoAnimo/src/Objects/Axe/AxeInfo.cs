/*
 * Describes the axe object type and is marked for registration. The axe is a regular, destructible
 * object that doesn't occupy its cell and isn't used on the grid. It has a MaximumBurnAmount of
 * 30, is destroyed in deep water but not in shallow water, and builds AxeObject instances. Its
 * effect table says which effects reach it, and it supplies the slash conflict resolver at the
 * slash priority.
 */
#nullable enable
using System;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo.Objects.Axe {
    [Register]
    public record AxeInfo : ObjectInfo {
        public override TypeIds              TypeId           => TypeIds.Axe;
        public override Type                 Type             => typeof(AxeObject);
        public override TypeIds[]?           CreatesObjects   => null;
        public override TypeIds[]?           TransformsInto   => null;
        public override ObjectGroup ObjectGroup      => ObjectGroup.Regular;
        public override bool                 IsOccupier       => false;
        public override bool                 IsUsableOnGrid   => false;
        public override bool                 IsDestructible   => true;
        public override int                  MaximumBurnAmount       => 30;
        public override bool                 IsDestroyedInDeepWater  => true;
        public override bool                 IsDestroyedInShallowWater => false;
        public override float                UsePriority      => 3;

        /// <summary>
        /// Slash, Burn, Push and Smack are accepted, and the other five listed effects are refused.
        /// Any Effects value not listed throws, so each new effect needs a case here.
        /// </summary>
        public override bool CanReceiveEffect(Effects effect)
            => effect switch {
                Effects.Slash      => true,
                Effects.Burn       => true,
                Effects.Push       => true,
                Effects.Splash     => false,
                Effects.Feed       => false,
                Effects.HitByProjectile => false,
                Effects.Bounced    => false,
                Effects.Ricocheted => false,
                Effects.Smack      => true,
                _                  => throw new InvalidOperationException(),
            };

        public override GridObject CreateObject()
            => new AxeObject();

        /// <summary>
        /// Builds a new list on each call with one pair: the slash priority and
        /// SlashIntent.ResolveSlash, which cancels every intent in its list that isn't a
        /// SlashIntent.
        /// </summary>
        public override System.Collections.Generic.List<(float, IntentConflictResolver)>? RegisterConflictResolvers() {
            System.Collections.Generic.List<(float, IntentConflictResolver)> results = new System.Collections.Generic.List<(float, IntentConflictResolver)>();

            results.Add((IntentPriorities.Slash, SlashIntent.ResolveSlash));

            return results;
        }
    }
}
