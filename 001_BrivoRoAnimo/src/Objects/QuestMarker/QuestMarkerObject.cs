using System;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo.Objects.QuestMarker
{
    /// <summary>
    /// Registered description of the quest marker: hidden from perception, not occupying,
    /// indestructible and immune to every effect.
    /// </summary>
    [Register]
    public record QuestMarkerInfo : ObjectInfo
    {


        public override TypeIds TypeId => TypeIds.QuestMarker;

        public override Type Type => typeof(QuestMarkerObject);

        public override TypeIds[]? CreatesObjects => null;

        public override TypeIds[]? TransformsInto => null;

        public override ObjectGroup ObjectGroup => ObjectGroup.Mediums;

        //No Perception!
        public override bool IsPerceivable => false;
        public override bool IsOccupier => false;

        public override bool IsUsableOnGrid => false;

        public override bool IsDestructible => false;

        public override int MaximumBurnAmount => 0;

        public override bool IsDestroyedInDeepWater => false;

        public override bool IsDestroyedInShallowWater => false;

        public override float UsePriority => 3;

        public override bool CanReceiveEffect(Effects effect)
        {
            // Every effect is refused, so nothing can burn, push or splash the marker.
            return false;
        }
        public override GridObject CreateObject()
        {
            return new QuestMarkerObject();
        }

        /// <summary>
        /// Characters are allowed to overlap with questmarker, so that 
        /// a character can pass through a questmarker. We don't care about 
        /// any other Object being inside a questmarker
        /// </summary>
        public override bool CanOverlap(TypeIds b)
        {
            // Only characters may share the marker's cell. Every other type is refused.
            return b == TypeIds.Character;
        }
    }

    public class QuestMarkerObject : GridObject
    {
        //Does nothing, but can be inherited from other objects
    }
}
