using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects;

namespace BrivoRo.Animo
{
    public partial class GridObject
    {
        /// <summary>
        /// Called when any of the effects are simulated on an object, prettent using this, really only useful for burning
        /// as we do not specify whether it happened or not via intents
        /// </summary>
        /// <param name="effect">The effect used</param>
        /// <param name="source">The source of the effect, for example a fireball's source will be the character that fired the fireball</param>
        /// <param name="outIntents">We will call gridobject.Destroy on turn resolution, that procudes OnDestroyedIntent</param>
        /// <returns>Whether we reacted to the effect or not, note this accounts for other objects like the pot burning contents.</returns>
        public virtual bool OnEffect(Effects effect, GridObject source, List<Intent> outIntents)
        {
            // Types that cannot receive an effect always return false, before any handling.
            if (!Info.CanReceiveEffect(effect))
                return false;

            switch (effect)
            {
                case Effects.Slash:
                    // Slash affects only destructible objects; for others it reports no reaction.
                    if (!Info.IsDestructible) return false;
                    Destroy(outIntents);
                    return true;
                case Effects.Burn:
                    // +2 per hit against −1 decay per step, so the net gain is 1 per step under
                    // constant burning. For example, with a maximum of 4: 2 → 1 → 3 → 2 → 4,
                    // destroyed on the third hit.
                    BurnAmount += 2; // 1 every update step => this burns 2 steps before being destroyed
                    if (BurnAmount < Info.MaximumBurnAmount)
                        return true;

                    Destroy(outIntents);
                    return true;
                case Effects.Push:
                    var push = LeaseIntent<PushIntent>();
                    // The direction points away from the source. If both are in the same cell, the
                    // difference is zero and the result depends on ToUnitDirection.
                    push.PushDirection = (Cell - source.Cell).ToUnitDirection();
                    outIntents.Add(push);
                    return true;
                case Effects.Smack:
                {
                    // Smack behaves exactly like Push, including the push-permission check.
                    return OnEffect(Effects.Push, source, outIntents);
                }
                case Effects.Splash:
                // Splash and unknown effects count as reacted but have no effect.
                default:
                    return true;
            }
        }
    }
}
