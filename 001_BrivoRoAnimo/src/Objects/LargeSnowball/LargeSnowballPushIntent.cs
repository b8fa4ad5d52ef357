/*
 * Carries out a character's use of a large snowball by adding a child PushIntent that pushes the
 * snowball away from the user. The intent reports success from that child's result.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Objects.LargeSnowball
{
	public class LargeSnowballPushIntent : UseIntent {
        #region Intent overrides

        public override float Priority => IntentPriorities.PushLargeSnowball;
        
        /// <summary>
        /// Reads PushIntent, which is set only in OnExecute, so this is meaningful only after
        /// execution.
        /// </summary>
        public override bool DidSucceed => PushIntent.Result == Intents.PushIntent.Results.Push; 
        #endregion
        
        #region Public methods

        public PushIntent PushIntent { get; private set; }

        #endregion

        #region Intent overrides

        /// <summary>
        /// Clearing the reference on recycle keeps a pooled intent from carrying over a previous
        /// push.
        /// </summary>
        protected override void OnRecycle()
        {
            // Base
            base.OnRecycle();
            
            // Reset
            PushIntent = null;
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            // Executed on these cells
            outAffectedCells.Add(User.Cell);
            outAffectedCells.Add(Source.Cell);
        }

        protected override void OnExecute(List<Intent> outChildIntents)
        {
            // Add a push intent as a child
            PushIntent = LeaseFromPool<PushIntent>(Grid, Source);
            // Example: user at (2,3) and snowball at (3,3) give a difference of (1,0), so the push
            // points along +X, away from the user.
            PushIntent.PushDirection =
                (Source.Cell - User.Cell).ToUnitDirection(); // Push away from user
            outChildIntents.Add(PushIntent);
        }

        #endregion
    }
}
