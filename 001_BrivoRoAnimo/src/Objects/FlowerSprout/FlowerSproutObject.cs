/*
 * A splash on a sprout queues a transform into a Flower and reports the effect as handled. Every
 * other effect is left to the base GridObject handling.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo.Objects.FlowerSprout
{
    public class FlowerSproutObject : GridObject
    {
        public override bool OnEffect(Effects effect, GridObject source, List<Intent> outIntents)
        {
            switch (effect)
            {
                // Make flower grow
                case Effects.Splash:
                    // The transform is only queued in outIntents here; the sprout changes when
                    // that intent executes.
                    var intent = LeaseIntent<TransformObjectIntent>();
                    intent.TargetType = TypeIds.Flower;
                    outIntents.Add(intent);
                    return true;
                default:
                    return base.OnEffect(effect, source, outIntents);
            }
        }
    }
}
