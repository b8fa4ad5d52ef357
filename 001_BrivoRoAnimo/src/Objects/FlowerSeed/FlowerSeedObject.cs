using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo.Objects.FlowerSeed
{
    /// <summary>
    /// A holdable seed. Using it while held plants a flower sprout.
    /// </summary>
    public class FlowerSeedObject : HoldableObject
    {
        /// <summary>
        /// Is true only for one step if the seed has been sowed this step.
        /// </summary>
        public bool WasPlanted;

        /// <summary>
        /// Cleared at the start of each step so that WasPlanted only ever describes the current
        /// step.
        /// </summary>
        protected override void OnPrepareForStep()
        {
            base.OnPrepareForStep();
            WasPlanted = false;
        }

        public override UseIntent GetUseIntentHeld(Actor user)
        {
            // The seed, not PlantIntent, decides that a FlowerSprout is what grows.
            var plantIntent = LeaseIntent<PlantIntent>(user);
            plantIntent.TargetPlantType = TypeIds.FlowerSprout;
            return plantIntent;
        }
    }
}
