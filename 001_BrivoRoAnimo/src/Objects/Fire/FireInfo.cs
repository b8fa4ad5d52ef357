/*
 * Describes fire as a medium. It does not occupy its cell, cannot be used on the grid, is
 * destroyed by deep or shallow water, and has a maximum burn amount of zero. It accepts splash,
 * push and projectile hits but rejects Burn, so BurnIntent never treats one fire as fuel for
 * another when spreading or setting intensity. CreateObject builds a FireObject.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Intents.ConflictResolvers;
using BrivoRo.Animo.Tools;

#nullable enable

namespace BrivoRo.Animo.Objects.Fire {
    [Register]
    public record FireInfo : ObjectInfo {
        public override TypeIds TypeId => TypeIds.Fire;
        public override System.Type Type => typeof(FireObject);

        public override TypeIds[]? CreatesObjects => null;
        public override TypeIds[]? TransformsInto => null;
        public override ObjectGroup ObjectGroup => ObjectGroup.Mediums;
        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 0;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => true;
        public override float UsePriority => 4;

        /// <summary>
        /// Unlisted Effects values throw, so every new effect must be placed in one of the two
        /// arms.
        /// </summary>
        public override bool CanReceiveEffect(Effects effect) {
            return effect switch {
                Effects.Splash or Effects.Push or Effects.HitByProjectile => true,
                Effects.Slash or Effects.Burn or Effects.Ricocheted or Effects.Bounced or Effects.Feed or Effects.Smack => false,
                _ => ThrowHelper.ThrowInvalidOperationException<bool>()
            };
        }

        public override GridObject CreateObject() => new FireObject();

        /// <summary>
        /// Pairs the Burn priority used by BurnIntent with ExecuteAllConflictResolver.Resolve, so
        /// overlapping burn intents are handled by that resolver.
        /// </summary>
        public override List<(float priority, IntentConflictResolver resolver)> RegisterConflictResolvers() {
            return new List<(float priority, IntentConflictResolver resolver)> {
                (IntentPriorities.Burn, ExecuteAllConflictResolver.Resolve)
            };
        }
    }
}
