/*
 * Describes dog grid objects for the object registry. It reports the type id, the runtime class
 * DogObject, and flags for grouping, occupancy, destruction and burning, along with which effects
 * a dog accepts. CreateObject builds a fresh DogObject. RegisterConflictResolvers pairs two dog
 * intent priorities with the same walk resolver from DogMoveIntent.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Intents.ConflictResolvers;
using BrivoRo.Animo.Tools;

#nullable enable

namespace BrivoRo.Animo.Objects.Dog {
    [Register]
    public record DogInfo : ObjectInfo {
        /// <summary>
        /// Filled once in the constructor and returned by CreatesObjects as the same array instance
        /// on every read, so all callers share it.
        /// </summary>
        private readonly TypeIds[] createsObjects;

        public override TypeIds TypeId => TypeIds.Dog;
        public override System.Type Type => typeof(DogObject);

        public override TypeIds[]? CreatesObjects => createsObjects;
        public override TypeIds[]? TransformsInto => null;
        public override ObjectGroup ObjectGroup => ObjectGroup.Actors;
        public override bool IsOccupier => true;
        public override bool IsUsableOnGrid => true;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 30;
        public override bool IsDestroyedInDeepWater => false;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 2;

        /// <summary>
        /// Any Effects value missing from both arms throws, so a new effect has to be added to this
        /// switch before a dog can meet it.
        /// </summary>
        public override bool CanReceiveEffect(Effects effect) {
            return effect switch {
                Effects.Slash or Effects.Feed or Effects.Burn or Effects.Push or Effects.HitByProjectile or Effects.Smack => true,
                Effects.Splash or Effects.Ricocheted or Effects.Bounced => false,
                _ => ThrowHelper.ThrowInvalidOperationException<bool>()
            };
        }

        public override GridObject CreateObject() => new DogObject();

        /// <summary>
        /// Both entries use ResolveDogWalk, so conflicts at either the DogAction1 or the DogAction2
        /// priority are settled by the same walk logic.
        /// </summary>
        public override List<(float priority, IntentConflictResolver resolver)> RegisterConflictResolvers() {
            return new List<(float priority, IntentConflictResolver resolver)> {
                (IntentPriorities.DogAction1, DogMoveIntent.ResolveDogWalk),
                (IntentPriorities.DogAction2, DogMoveIntent.ResolveDogWalk),
            };
        }

        public DogInfo() {
            createsObjects = new[] { TypeIds.SmallSnowball, TypeIds.Ball };
        }
    }
}
