using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Flower
{
    /// <summary>
    /// Hands the held object to the actor in the front cell. If that actor already holds something
    /// it can release, the two objects are swapped. Result records Fail, Give or Exchange.
    /// </summary>
    public class GiftIntent : HeldUseIntent
    {
        public new HoldableObject Source => base.Source;
        public override float Priority => IntentPriorities.GiftFlower;
        public override bool DidSucceed => Receiver != null;
        public override GridObject UseTarget => Receiver;

        public Actor Receiver { get; private set; }
        public TapIntent TapIntent { get; private set; }
        public Results Result { get; private set; }
        public bool WillFail { get; set; }

        /// <summary>
        /// Intents are pooled and reused, so every per-execution field goes back to its default
        /// here, with Result back to Fail.
        /// </summary>
        protected override void OnRecycle()
        {
            base.OnRecycle();
            Receiver = null;
            TapIntent = null;
            Result = Results.Fail;
            WillFail = false;
        }

        /// <summary>
        /// Objects move between the user's cell and the front cell, so both are marked as affected.
        /// </summary>
        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            outAffectedCells.Add(User.Transform.FrontCell);
            outAffectedCells.Add(User.Cell);
        }

        protected override void OnHeldUseExecute(List<Intent> outChildIntents)
        {
            if (Source.Holder == null || Source.Holder.HeldObject != Source)
            {
                // Flower is no longer held!
                Result = Results.Fail;
                return;
            }
            
            // Search the front cell for a character
            var targetActor = Grid.GetObjectAt<Actor>(User.Transform.FrontCell);
            if (targetActor == null)
            {
                Result = Results.Fail;
                return;
            }

            // Check if the target is above or below us
            var targetPos = targetActor.Position;
            var userPos = User.Position;
            if (!MathHelpers.IsValidYDelta(targetPos, userPos))
            {
                Result = Results.Fail;
                return;
            }

            // Check if the target is facing us
            if (!targetActor.AreFaceToFace(User))
            {
                Result = Results.Fail;
                return;
            }

            // WillFail turns an otherwise valid gift into a failure and makes the receiver flinch
            // instead.
            if (WillFail)
            {
                targetActor.OverrideMainIntent(targetActor.LeaseIntent<FlinchIntent>());
                Result = Results.Fail;
                return;
            }

            // Check if the target is holding an object and remove it if needed.
            var existingHeldObject = targetActor.HeldObject;
            if (existingHeldObject != null)
            {
                // Check if the target can let go of the object
                var existingHeldObjectCanRelease = targetActor.CanRelease(existingHeldObject);
                // The user must be able to take the receiver's object from an adjacent cell, or
                // the swap could not finish. Both checks run before anything is released, so a
                // failure leaves both actors holding what they had.
                if (!existingHeldObjectCanRelease || !User.CanGrab(existingHeldObject, ignoreAlreadyHeld: true))
                {
                    Result = Results.Fail;
                    return;
                }

                targetActor.Release(existingHeldObject, outChildIntents);
            }

            // Transfer our object to the target
            Receiver = targetActor;
            User.Release(Source, outChildIntents);
            // The user releases Source first so that it has no holder when the receiver grabs it.
            targetActor.Grab(Source, outChildIntents);

            // Give them time to enjoy their gift
            targetActor.OverrideMainIntent(LeaseFromPool<WaitIntent>(Grid, targetActor));

            // Add intents to swap the object back if we had one
            if (existingHeldObject != null)
            {
                // This happens only after Source was given away, so the user's hands are already
                // free for the returned object.
                User.Grab(existingHeldObject, outChildIntents);
                Result = Results.Exchange;
            }
            else
            {
                // Otherwise just leave it
                Result = Results.Give;
            }
        }
        
        public enum Results
        {
            Fail,
            Give,
            Exchange
        }
    }
}
