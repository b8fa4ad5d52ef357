using System.Collections.Generic;
using Newtonsoft.Json;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Flower
{
    public class FlowerObject : HoldableObject
    {
        #region Public methods

        /// <summary>
        /// Full wilt countdown, in steps. The normalized delay divides by this value.
        /// </summary>
        public const int MaxWiltDelay = 50;

        [JsonProperty]
        public int StepsBeforeFlowerWilts = 50;
        /// <summary>
        /// Clamped to the range 0 to 1. For example, 25 steps gives 0.5, and a count that has gone
        /// negative gives 0.
        /// </summary>
        public float NormalizedWiltDelay => MathHelpers.Clamp(StepsBeforeFlowerWilts / (float) MaxWiltDelay, 0f, 1f);
        
        public override (float, float) StateObservation => 
            (IsBeingHeld ? 1f : 0f, NormalizedWiltDelay);
        

        #endregion

        #region HoldableObject overrides
        
        /// <summary>
        /// Wilts once the count reaches 0 or below. While it stays there, a wilt intent is produced
        /// every step.
        /// </summary>
        protected override Intent OnCalculateMainIntent() => 
            StepsBeforeFlowerWilts > 0 
                ? null 
                : GetWiltIntent();

        protected override void OnPrepareForStep()
        {
            // Base
            base.OnPrepareForStep();
            
            // Countdown to wilting
            StepsBeforeFlowerWilts--;
        }
        
        private TransformObjectIntent GetWiltIntent()
        {
            var wiltIntent = LeaseIntent<TransformObjectIntent>();
            wiltIntent.TargetType = TypeIds.WiltedFlower;
            return wiltIntent;
        }

        public override void OnOverlapEnded(VoxelGrid grid, List<Intent> outIntents, GridObject overlappingObject)
        {
            base.OnOverlapEnded(grid, outIntents, overlappingObject);

            // If an occupying object stops overlapping the flower away from the flower's position, cause the flower to
            // wilt immediately
            if (IsOnGrid && overlappingObject.Info.IsOccupier &&
                overlappingObject.Position != Position)
                outIntents.Add(GetWiltIntent());
        }

 
        public override UseIntent GetUseIntentHeld(Actor user)
        {
            // Find a character in front of the user
            var cellInFront = Transform.FrontCell;
            var otherCharacter =
                Grid.GetObjectAt<CharacterObject>(cellInFront);

            // If there is another character in front of the user and face to face, give it a flower
            if (otherCharacter?.AreFaceToFace(user) == true)
            {
                var giftIntent = LeaseIntent<GiftIntent>(user);
                
                var otherHeldObject = otherCharacter.HeldObject;
                // A receiver already holding a flower of the same variant makes the gift fail.
                if (otherHeldObject?.TypeId == TypeIds.Flower && otherHeldObject.VariantId == VariantId)
                    giftIntent.WillFail = true;

                return giftIntent;
            }

            // Prefab to tap a flower with another to make a flower seed
            return (UseIntent)otherCharacter?.LeaseIntent<TapIntent>(user) ?? 
                LeaseIntent<MakeFlowerSeedIntent>(user);    // Tap self
        }

        public override bool OnEffect(Effects effect, GridObject source, List<Intent> outIntents)
        {
            if (effect == Effects.Splash)
            {
                // Stops counting to wilt
                StepsBeforeFlowerWilts = MaxWiltDelay;
                return true;
            }

            return base.OnEffect(effect, source, outIntents);
        }

        #endregion
    }
}
