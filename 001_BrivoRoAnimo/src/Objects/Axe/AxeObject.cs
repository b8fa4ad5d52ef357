/*
 * A holdable axe whose held use leases a SlashIntent for the user. Before each step it clears its
 * recorded hit object type and hit character id back to null.
 */
#nullable enable
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Axe {
    using System;

    public class AxeObject : HoldableObject {
        public Type? HitObjectType { get; private set; }
        public int? HitCharacterId { get; private set; }

        protected override void OnPrepareForStep() {
            base.OnPrepareForStep();

            HitObjectType = null;
            HitCharacterId = null;
        }

        public override UseIntent? GetUseIntentHeld(Actor user) => LeaseIntent<SlashIntent>(user);
    }
}
