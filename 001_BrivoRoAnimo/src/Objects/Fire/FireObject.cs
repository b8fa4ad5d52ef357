/*
 * Fire on the grid. It holds the spread timer and intensity that BurnIntent advances each step,
 * exposes its intensity scaled to 0..1 as its observed state, and is put out at once by a splash.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Tools;

#nullable enable

namespace BrivoRo.Animo.Objects.Fire {
    public class FireObject : GridObject {
        [JsonProperty] public int SpreadTimer = 0;

        [JsonProperty] public int Intensity = MaxIntensity;
        public const int SpreadInterval = 15;
        public const int MaxIntensity = 10;
        /// <summary>
        /// Intensity 5 gives 0.5; values below 0 or above 10 clamp to 0 or 1.
        /// </summary>
        public float NormalizedIntensity => (Intensity / (float)MaxIntensity).Clamp(0, 1);

        public override (float, float) StateObservation => (NormalizedIntensity, 0);

        protected override Intent? OnCalculateMainIntent() => this.LeaseIntent<BurnIntent>();

        /// <summary>
        /// A splash zeroes intensity, destroys the fire and returns true without calling the base
        /// handler; every other effect goes to GridObject.OnEffect.
        /// </summary>
        public override bool OnEffect(Effects effect, GridObject source, List<Intent> outIntents) {
            switch (effect) {
                case Effects.Splash:
                    Intensity = 0;
                    Destroy(outIntents);
                    return true;
                default:
                    return base.OnEffect(effect, source, outIntents);
            }
        }
    }
}
