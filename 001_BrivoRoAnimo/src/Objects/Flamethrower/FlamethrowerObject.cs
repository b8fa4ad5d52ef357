using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Objects.Flamethrower
{
    public class FlamethrowerObject : HoldableObject
    {
        /// <summary>
        /// The position where the fire ends when sprayed in the last step.
        /// Null means, the flame has not been fired yet in the current step.
        /// </summary>
        public Vec3Int? EndPosition;
        
        protected override void OnPrepareForStep()
        {
            // EndPosition is reset each step, so a value left from an earlier spray is never read
            // as this step's.
            base.OnPrepareForStep();

            EndPosition = null;
        }

        /// <summary>
        /// Using a held flamethrower always produces a SprayFireIntent.
        /// </summary>
        public override UseIntent GetUseIntentHeld(Actor user) => LeaseIntent<SprayFireIntent>(user);
    }
}
