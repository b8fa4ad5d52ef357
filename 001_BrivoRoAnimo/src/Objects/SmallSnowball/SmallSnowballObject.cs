/*
 * A holdable snowball: using it while held leases a ThrowSmallSnowballIntent, and a Splash effect
 * destroys it at once. Every other effect goes to the base handler.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo.Objects.SmallSnowball
{
    public class SmallSnowballObject : HoldableObject
    {
        public override UseIntent GetUseIntentHeld(Actor user)
        {
            return LeaseIntent<ThrowSmallSnowballIntent>(user);
        }
        
        public override bool OnEffect(Effects effect, GridObject source, List<Intent> outIntents)
        {
            switch (effect)
            {
                case Effects.Splash:
                    Destroy(outIntents);
                    return true;
                default: return base.OnEffect(effect, source, outIntents);
            }
        }
    }
}
