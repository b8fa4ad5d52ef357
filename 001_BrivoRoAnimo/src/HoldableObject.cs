/*
 * Base for grid objects an Actor can hold, where holding means the object's Container is that
 * Actor. Grab and release bookkeeping runs through GrabbedBy and ReleasedBy, with OnGrabbed and
 * OnReleased as hooks for subclasses. Transformation and destruction are routed so that a held
 * object is released first.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo
{
    public abstract class HoldableObject : GridObject
    {
        public abstract UseIntent GetUseIntentHeld(Actor user);
        public Actor Holder => this.Container as Actor;
        public bool IsBeingHeld => this.Holder != null;

        public virtual float GrabPriority => 1;

        // Returns true if the object can be grabbed. 
        public virtual bool CanBeGrabbed(Actor source) => true;
        // Returns true if the object can be released. 
        public virtual bool CanBeReleased() => true;

        // Called after the object is grabbed, all Actor specific logic should be handled here 
        protected virtual void OnGrabbed(List<Intent> outGrabIntents) { }

        // Called after the object is released, all Actor specific logic should be handled here 
        protected virtual void OnReleased(Actor actor, List<Intent> outReleaseIntents) { }

        /// <summary>
        /// Reports 1 in the first value while held and 0 otherwise; the second value is always 0.
        /// </summary>
        public override (float, float) StateObservation => (this.IsBeingHeld ? 1 : 0, 0);

        public override GridObject TransformInto(TypeIds typeIds, List<Intent> outIntents)
        {
            // Handle the case where the object is inside of another OBJECT not the actor
            if (!this.IsBeingHeld)
                return base.TransformInto(typeIds, outIntents);

            Actor actor = this.Holder;

            // If the holder will not let go, no transformation happens and null is returned.
            if (!actor.CanRelease(this))
                return null;

            actor.Release(this, outIntents);

            GridObject other = base.TransformInto(typeIds, outIntents);

            // The replacement is re-grabbed only if it is holdable and the actor accepts it.
            // Otherwise a ForceDropIntent naming it is queued, or null is returned when the actor
            // has no grid.
            if (other is not HoldableObject holdable || !actor.CanGrab(holdable, true))
            {
                if (actor.Grid == null)
                    return null;
                Intents.ForceDropIntent forceDrop = Intents.Intent.LeaseFromPool<ForceDropIntent>(actor.Grid, actor);
                forceDrop.OverrideObject = other;
                outIntents.Add(forceDrop);
                return other;
            }

            actor.Grab(holdable, outIntents);
            return other;
        }

        internal void GrabbedBy(Actor actor, List<Intent> outGrabIntents)
        {
            // Expects the actor to be set as holder already and to report this object as its held
            // object before the hook runs.
            if (this.Holder != actor)
                throw new System.Exception("Held object still held by other");
            if (actor.HeldObject != this)
                throw new System.Exception("They don't want it.");
            Container = actor;
            OnGrabbed(outGrabIntents);
        }

        internal void ReleasedBy(Actor actor, List<Intent> outReleaseIntents)
        {
            // Expects both sides to be cleared already. The object then takes the actor's
            // transform, so it lands where the actor stands.
            if (this.Holder != null)
                throw new System.Exception("Bro this ain't theirs");
            if (actor.HeldObject != null)
                throw new System.Exception("You gotta get them to let go first.");
            Container = null;
            Transform = actor.Transform;
            OnReleased(actor, outReleaseIntents);
        }

        public override void OnDestroyed(VoxelGrid originGrid, List<Intent> outIntents)
        {
            base.OnDestroyed(originGrid, outIntents);
            this.Holder?.Release(this, outIntents);
        }

        public override void Destroy(List<Intent> outIntents, VoxelGrid originGrid = null)
        {
            if (this.Grid == null && originGrid == null)
            {
                // With no grid of its own and none passed in, the holder's grid, if there is one,
                // serves as the origin.
                originGrid = Holder?.Grid;
            }

            base.Destroy(outIntents, originGrid);
        }
    }
    
}
