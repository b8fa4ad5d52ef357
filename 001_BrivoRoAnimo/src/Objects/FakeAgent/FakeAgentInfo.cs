/*
 * Describes the FakeAgent type: an actor that occupies its cell and is usable on the grid, but is
 * neither perceivable nor destructible. It accepts slashes, burns, pushes, projectile hits and
 * smacks, and rejects splash, feed, ricochet and bounce. CreateObject returns a FakeAgentObject,
 * which logs an error once it is added to a grid.
 */
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents.ConflictResolvers;
using BrivoRo.Animo.Tools;

#nullable enable

namespace BrivoRo.Animo.Objects.FakeAgent {
    [Register]
    public record FakeAgentInfo : ObjectInfo {
        public override TypeIds TypeId => TypeIds.FakeAgent;
        public override System.Type Type => typeof(FakeAgentObject);

        public override TypeIds[]? CreatesObjects => null;
        public override TypeIds[]? TransformsInto => null;
        public override ObjectGroup ObjectGroup => ObjectGroup.Actors;
        public override bool IsPerceivable => false;
        public override bool IsOccupier => true;
        public override bool IsUsableOnGrid => true;
        public override bool IsDestructible => false;
        public override int MaximumBurnAmount => 30;
        public override bool IsDestroyedInDeepWater => false;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 1;

        /// <summary>
        /// Unlisted Effects values throw through ThrowHelper, so every new effect must be placed in
        /// one of the two arms.
        /// </summary>
        public override bool CanReceiveEffect(Effects effect) {
            return effect switch {
                Effects.Splash or Effects.Feed or Effects.Ricocheted or Effects.Bounced => false,
                Effects.Slash or Effects.Burn or Effects.Push or Effects.HitByProjectile or Effects.Smack => true,
                _ => ThrowHelper.ThrowInvalidOperationException<bool>()
            };
        }

        public override GridObject CreateObject() => new FakeAgentObject();
    }
}
