/*
 * A ball used where it lies on the grid leases a KickBallIntent for the user; a ball used while
 * held leases a ThrowBallIntent instead.
 */
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Intents.ConflictResolvers;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Objects.Ball
{
    public class BallObject : HoldableObject
    {
        protected override UseIntent OnGridUse(CharacterObject user) => LeaseIntent<KickBallIntent>(user);
        
        public override UseIntent GetUseIntentHeld(Actor user) => LeaseIntent<ThrowBallIntent>(user);
    }
}
