/*
 * Registers the salamander's configuration. It is an occupying actor that can be used on the grid,
 * creates Fire, transforms into a Flamethrower, burns up to 30, and is not destroyed by either
 * depth of water. It accepts Slash, Push, Feed and Smack. SalamanderObject adds no behaviour to
 * GridObject.
 */
using System;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo.Objects.Salamander
{
    [Register]
    public record SalamanderInfo : ObjectInfo
    {
        /// <summary>
        /// These arrays are held in fields, so CreatesObjects and TransformsInto return the same
        /// instance on every read instead of a fresh array.
        /// </summary>
        private readonly TypeIds[] createsObjects = new TypeIds[] { TypeIds.Fire };
        private readonly TypeIds[] transformsInto = new TypeIds[] { TypeIds.Flamethrower };

        public override TypeIds TypeId => TypeIds.Salamander;

        public override Type Type => typeof(SalamanderObject);

        public override TypeIds[]? CreatesObjects => createsObjects;

        public override TypeIds[]? TransformsInto => transformsInto;

        public override ObjectGroup ObjectGroup => ObjectGroup.Actors;

        public override bool IsOccupier => true;

        public override bool IsUsableOnGrid => true;

        public override bool IsDestructible => true;

        public override int MaximumBurnAmount => 30;

        public override bool IsDestroyedInDeepWater => false;

        public override bool IsDestroyedInShallowWater => false;

        public override float UsePriority => 2f;

        public override bool CanReceiveEffect(Effects effect)
        {
            // Burn is refused even though the salamander has a burn amount of 30. Any Effects
            // value not listed throws InvalidOperationException.
            return effect switch
            {
                Effects.Slash => true,
                Effects.Burn => false,
                Effects.Push => true,
				Effects.Splash => false,
                Effects.Feed => true,
				Effects.HitByProjectile => false,
				Effects.Bounced => false,
				Effects.Ricocheted => false,
                Effects.Smack => true,
                _ => throw new InvalidOperationException(),
            };
        }

        public override GridObject CreateObject()
        {
            return new SalamanderObject();
        }
    }


    public class SalamanderObject : GridObject
    {

    }
}
