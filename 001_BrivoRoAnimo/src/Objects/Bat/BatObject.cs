/*
 * A held bat, when used, leases a SmackIntent for the user.
 */
using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo.Objects.Bat
{
    public class BatObject : HoldableObject
    {
        public override UseIntent GetUseIntentHeld(Actor user) => LeaseIntent<SmackIntent>(user);
    }
}
