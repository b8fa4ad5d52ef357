using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo
{
    /// <summary>
    /// Entity that can <see cref="Grab"/> and <see cref="Release"/> holdable objects
    /// Most subject to change out of all objects in code.
    /// </summary>
    public abstract class Actor : GridObject
    {
        /// <summary>
        /// Objects a reference to the object this entity was holding before its last step. This is so we know whether picking up or releasing
        /// was intended w/ <see cref="DidGrabFail"/> and <see cref="DidDropFail"/>
        /// </summary>
        public HoldableObject LastTurnHeldObject;

        /// <summary>
        /// Override to signal whether walking is blocked.
        /// </summary>
        /// <returns></returns>
        public abstract bool CanWalkForward();

        /// <summary>
        /// The object that this entity is currently holding.
        /// </summary>
        [JsonProperty]
        private SubObjectField<HoldableObject> HeldSubObject { get; }

        /// <summary>
        /// Whether last step's grab action failed.
        /// </summary>
        public bool DidGrabFail => MainIntent is GrabIntent grab && grab.Result == GrabIntent.Results.GrabFail;

        /// <summary>
        /// Whether last step's drop action failed.
        /// </summary>
        public bool DidDropFail => MainIntent is GrabIntent grab && grab.Result == GrabIntent.Results.DropFail;

        /// <summary>
        /// Whether this actor is currently holding an object.
        /// </summary>
        public override (float, float) StateObservation => (HeldObject == null ? 0 : 1, 0);

        /// <summary>
        /// This actors <see cref="HeldObject"/> if they are holding one.
        /// </summary>
        public HoldableObject HeldObject => HeldSubObject.Value;

        /// <summary>
        /// Every actor owns a held-object slot from construction, so HeldSubObject is never null
        /// and HeldObject only reports whether the slot is empty.
        /// </summary>
        protected Actor()
        {
            HeldSubObject = new SubObjectField<HoldableObject>(this);
        }


        /// <summary>
        /// Exposing the held slot here makes the held object part of the sub-object tree, so it is
        /// prepared, given main intents and listed recursively along with this actor.
        /// </summary>
        public override void GetSubObjects(List<SubObjectField> outObjects)
        {
            base.GetSubObjects(outObjects);
            outObjects.Add(HeldSubObject);
        }

        protected override void OnPrepareForStep()
        {
            // Captured before the base step preparation runs, so DidGrabFail and DidDropFail can
            // be compared against what was held when the previous step ended.
            LastTurnHeldObject = HeldObject;
            base.OnPrepareForStep();

            // A held object must never outlive its own destruction or transformation; finding one
            // here means a release was skipped somewhere, and the step is stopped rather than
            // carried on.
            if (HeldObject?.WasDestroyedOrTransformed ?? false) throw new Exception("Holding Destroyed object");
        }
        public override void OnDestroyed(VoxelGrid originGrid, List<Intent> outIntents)
        {
            base.OnDestroyed(originGrid, outIntents);

            // Leased on the origin grid because by now the actor has already been removed, so the
            // grid-less LeaseIntent overload would throw.
            outIntents.Add(LeaseIntent<ForceDropIntent>(originGrid));
        }

        /// <summary>
        /// Can this actor release the current object?
        /// </summary>
        /// <returns>Whether this actor can release their <see cref="HeldObject"/></returns>
        public virtual bool CanRelease(HoldableObject holdableObject)
        {
            // The held object is checked rather than the argument, so the answer depends only on
            // the current hold.
            if (HeldObject == null) return false;
            // The held object's Holder must point back at this actor; if the two sides of the link
            // disagree, release is refused.
            if (HeldObject.Holder != this) return false;
            if (!HeldObject.CanBeReleased()) return false;
            return true;
        }

        /// <summary>
        /// Default behavior: turn to face the actor that tapped us.
        /// </summary>
        /// <param name="actor">Actor that hit us</param>
        /// <returns>Turn to intent from other actor</returns>
        public virtual Intent GetTapOverrideIntent(Actor actor)
        {
            // The tapping actor's position is taken relative to this transform, and only the
            // horizontal XZ part is used to pick the new facing.
            Vec2Int relativeVec = Transform.GetRelativePosition(actor.Transform.Position).XZ;
            TurnIntent intent = LeaseIntent<TurnIntent>();
            intent.Direction = (Directions)relativeVec;
            return intent;
        }

        protected virtual void OnGrabObject(HoldableObject holdableObject, List<Intent> outIntents) { }

        protected virtual void OnReleaseObject(HoldableObject holdableObject, List<Intent> outIntents) { }

        /// <summary>
        /// Can this actor grab the current object?
        /// </summary>
        /// <param name="ignoreAlreadyHeld">Ignore the fact that this object is already held. Used for <see cref="ForceDropIntent"/></param>
        /// <returns></returns>
        public virtual bool CanGrab(HoldableObject holdableObject, bool ignoreAlreadyHeld = false)
        {
            // Ignoring the already-held state still asks the object itself, so a force drop can
            // hand an item straight to another actor without an intermediate release.
            if (holdableObject == null) return false;
            if (ignoreAlreadyHeld) return holdableObject.CanBeGrabbed(this);
            // An actor holds at most one object at a time.
            if (HeldObject != null) return false;
            if (holdableObject.Holder != null) return false;
            if (!holdableObject.CanBeGrabbed(this)) return false;

            return true;
        }

        /// <summary>
        /// Tells the actor to start holding <see cref="holdableObject"/>.
        /// </summary>
        /// <param name="holdableObject">The object to start holding, must not already be held, and cannot be on a grid.</param>
        /// <exception cref="Exception">The object must not be held by anything and off of the grid to be a valid target.</exception>
        public void Grab(HoldableObject holdableObject, List<Intent> outIntents)
        {
            // Grab is the committing step and throws instead of returning false; check CanGrab
            // first and remove the object from the grid before calling.
            if (holdableObject.Holder != null) throw new Exception("Bro this ain't mine");
            if (holdableObject.IsOnGrid) throw new Exception("Can't grab object that is on grid, Remove from grid first");

            // The slot is filled before GrabbedBy runs, so the object's callbacks already see this
            // actor holding it.
            HeldSubObject.Value = holdableObject;
            holdableObject.GrabbedBy(this, outIntents);
            OnGrabObject(holdableObject, outIntents);
        }


        protected virtual void OnRelease(HoldableObject holdableObject, List<Intent> outIntents) { }

        /// <summary>
        /// Releases the current object that the actor is holding.
        /// </summary>
        /// <param name="objectToRelease">The currently held object.</param>
        /// <exception cref="Exception">The object must be held by this actor to release.</exception>
        public void Release(HoldableObject objectToRelease, List<Intent> outIntents)
        {
            // Both ends of the hold link must agree before the slot is cleared.
            if (objectToRelease.Holder != this || HeldObject != objectToRelease) throw new Exception("Bro this ain't mine.");

            // The slot is cleared before ReleasedBy runs, mirroring the order used in Grab.
            HeldSubObject.Value = null;
            objectToRelease.ReleasedBy(this, outIntents);
            OnReleaseObject(objectToRelease, outIntents);
        }
    }
}
