/*
 * Executing this intent builds a new object of the chosen type through its registry entry and has
 * the source actor grab it, collecting any intents the grab produces. Validation rejects the None
 * type and any type not marked grabbable, and recycling resets the type so a reused instance
 * starts empty.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Serialization;
using BrivoRo.Animo.Tools;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Config;

namespace BrivoRo.Animo.Objects.SnowPal
{
    public class CreateHeldObjectIntent : Intent
    {

        public TypeIds TypeId;

        public override float Priority => IntentPriorities.CreateHeldObject;
        public new Actor Source => (Actor)base.Source;

        protected override void OnValidate()
        {
            base.OnValidate();
            if (TypeId == TypeIds.None)
                throw new Exception("Attempting to create `none` held object");
            if (!ObjectRegistry.GetInfo(TypeId).IsGrabbable)
                throw new Exception("Attempting to create `non-holdable` held object");
        }

        protected override void OnRecycle()
        {
            base.OnRecycle();
            TypeId = TypeIds.None;
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
            => outAffectedCells.Add(Source.Cell);

        protected override void OnExecute(List<Intent> outChildIntents)
        {
            var objectTypeInfo = ObjectRegistry.GetInfo(TypeId);
            // The cast throws if the built object is not a HoldableObject; the null check below
            // catches only a factory that returns null.
            var holdable = (HoldableObject)objectTypeInfo.CreateObject();

            if (holdable == null)
                throw new Exception("Holdable object is misconfigured");

            Source.Grab(holdable, outChildIntents);
        }
    }
}
