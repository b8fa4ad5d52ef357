/*
 * A snowball heap on the grid: a character using it gets a leased GrabSnowballIntent, and a Splash
 * effect destroys the heap while other effects go to the base handler.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Objects.SnowballHeap
{
    public class SnowballHeapObject : GridObject
    {
        /// <summary>
        /// Each use leases a fresh intent for this character. Repeated uses keep producing grab
        /// attempts, since the heap keeps no count.
        /// </summary>
        protected override UseIntent OnGridUse(CharacterObject user)
        {
            return LeaseIntent<GrabSnowballIntent>(user);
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
