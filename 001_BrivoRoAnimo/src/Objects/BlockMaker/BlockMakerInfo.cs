/*
 * Holds the fixed traits of the block maker item as ObjectInfo overrides. These are the type id
 * and the object class it maps to, how it sits on the grid and in water, its burn limit and use
 * priority, and which effects it accepts. CreateObject is the factory that pairs with Type and
 * returns a new BlockMakerObject each call.
 */
using System;
using Newtonsoft.Json;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Serialization;
using BrivoRo.Animo.Config;

namespace BrivoRo.Animo.Objects.BlockMaker
{
    [Register]
    public record BlockMakerInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.BlockMaker;
        public override Type Type => typeof(BlockMakerObject);
       
        //Necessary for object generation
        public override TypeIds[] CreatesObjects => null;

        //Necessary for object generation
        public override TypeIds[] TransformsInto => null;

        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;

        /// <summary>
        /// CharacterObject.CanWalkThrough rejects only cells holding an occupier, so a block maker
        /// lying on a cell does not stop walking there.
        /// </summary>
        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;

        public override int MaximumBurnAmount => 30;

        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        /// <summary>
        /// GetGridUseTarget in CharacterObject sorts candidates ascending by this value and takes
        /// the first, so a candidate in the same front cell with a value below 3 is chosen over
        /// this one.
        /// </summary>
        public override float UsePriority => 3f;

        public override bool CanReceiveEffect(Effects effect)
        {
            switch (effect)
            {
                case Effects.Slash:
                    return true;
                case Effects.Burn:
                    return true;
                case Effects.Push:
                    return true;
                case Effects.Splash:
                    return false;
                case Effects.Feed:
                    return false;
                case Effects.HitByProjectile:
                    return false;
                case Effects.Bounced:
                    return false;
                case Effects.Ricocheted:
                    return false;
                case Effects.Smack:
                    return true;
                default:
                    // Every Effects value without a case here throws, so a new effect added to the
                    // enum needs a case in this switch.
                    throw new InvalidOperationException();
            }
        }

        public override GridObject CreateObject()
        {
            return new BlockMakerObject();
        }
    }
}
