/*
 * Holds three character intents. FlinchIntent and OnCharacterStateChangedIntent change nothing
 * when executed and only mark their source cell. The state change intent carries NewState for
 * reward checks to read, and NewState is reset to None on recycle. HugCharacterIntent succeeds
 * when the used character is within one unit of the user. If that character is stunned, the hug
 * also un-stuns it and emits the resulting state change as a child intent.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Objects.Character
{
    public class FlinchIntent : Intent
    {
        public override float Priority => IntentPriorities.Talk;

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            outAffectedCells.Add(Source.Cell);
        }

        protected override void OnExecute(List<Intent> outChildIntents)
        {
        }
    }


    public class HugCharacterIntent : UseIntent
    {
        private CharacterObject _huggedCharacter;
        public override float Priority => IntentPriorities.Hug;
        public override bool DidSucceed => _huggedCharacter != null;

        protected override void OnRecycle()
        {
            base.OnRecycle();
            _huggedCharacter = null;
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            outAffectedCells.Add(User.Cell);
            outAffectedCells.Add(Source.Cell);
        }

        protected override void OnExecute(List<Intent> outChildIntents)
        {
            // The cast requires the source to be a CharacterObject; any other source throws
            // InvalidCastException.
            var targetCharacter = (CharacterObject) Source;
            // Squared distance is used, so one unit along an axis gives 1 and is accepted. A
            // diagonal neighbour at (1,0,1) gives 2 and is rejected.
            if ((targetCharacter.Position - User.Position).SqrMagnitude > 1) //character needs tobe neighboringToTheUser
                return;

            _huggedCharacter = targetCharacter;
            // A hug on a character that is not stunned still counts as a success; only a stunned
            // target also gets un-stunned.
            if (targetCharacter.State != CharacterObject.States.Stunned)
                return;

            // UnStun leaves the out value null when nothing changed, so only a real state change
            // is emitted.
            _huggedCharacter.UnStun(out var unStunedIntent);
            if (unStunedIntent != null)
                outChildIntents.Add(unStunedIntent);
        }
    }

    public class OnCharacterStateChangedIntent : Intent
    {
        public CharacterObject.States NewState = CharacterObject.States.None;
        public override float Priority => IntentPriorities.OnCharacterStateChanged;

        protected override void OnRecycle()
        {
            base.OnRecycle();
            NewState = CharacterObject.States.None;
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            outAffectedCells.Add(Source.Cell);
        }

        protected override void OnExecute(List<Intent> outChildIntents)
        {
        }
    }
}
