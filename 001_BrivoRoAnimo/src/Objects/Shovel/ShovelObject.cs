/*
 * A holdable shovel: using it while held leases a DestroyBlockIntent, and the shovel remembers
 * where it dug during the current step.
 */
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo.Objects.Shovel
{
    public class ShovelObject : HoldableObject
    {
        /// <summary>
        /// Set by DestroyBlockIntent only after TryRemoveBlockAt succeeds, with Y taken from the
        /// front cell's floor height; reset to null in OnPrepareForStep.
        /// </summary>
        public Vec3Int? DestroyedBlockPosition;

        protected override void OnPrepareForStep()
        {
            base.OnPrepareForStep();
            
            DestroyedBlockPosition = null;
        }
        
        public override UseIntent GetUseIntentHeld(Actor user)
        {
            return LeaseIntent<DestroyBlockIntent>(user);
        }
    }
}
