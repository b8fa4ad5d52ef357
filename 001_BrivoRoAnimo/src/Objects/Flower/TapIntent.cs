/*
 * The user taps a Source actor to make it take a tap-specific action. If the heights are within
 * the allowed delta and Source's main intent has not already executed, Source supplies an override
 * intent for this user. That intent replaces Source's main intent and is also emitted as a child
 * intent. ResultIntent holds it, and ResultIntent alone decides DidSucceed.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Flower
{
    public class TapIntent : UseIntent
    {
        public new Actor Source => (Actor) base.Source;
        public override float Priority => IntentPriorities.Tap;

        public Intent ResultIntent { get; private set; }

        public override bool DidSucceed => ResultIntent != null;
        /// <summary>
        /// This is true whether or not the tap produced an intent.
        /// </summary>
        public override bool WillContinueUsing => true;

        protected override void OnRecycle()
        {
            base.OnRecycle();
            ResultIntent = null;
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            outAffectedCells.Add(Source.Cell);
            outAffectedCells.Add(Source.Transform.FrontCell);
        }

        protected override void OnExecute(List<Intent> outChildIntents)
        {
            // Check if the target is above or below us
            if (!MathHelpers.IsValidYDelta(User.Position, Source.Position)) 
                return;

            // Check if the source isn't taken care of already
            if (Source.MainIntent?.IntentState == Intent.States.Executed)
                return;

            // A null result means Source has nothing to do when tapped by this user, and the tap
            // fails.
            var tapIntent = Source.GetTapOverrideIntent(User);
            if (tapIntent == null)
                return;

            Source.OverrideMainIntent(tapIntent);
            outChildIntents.Add(tapIntent);
            // ResultIntent is set only after the override is installed, so DidSucceed implies
            // Source's main intent was replaced.
            ResultIntent = tapIntent;
        }
    }
}
