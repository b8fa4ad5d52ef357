/*
 * Throws a held small snowball. When the user can release it, the user releases it, and a pooled
 * ArcLaunchIntent is set up as a throw with no bounces, no ricochets, no landing and no catching.
 * That arc is then queued as a child intent. SnowballArc serves as both the success flag and the
 * handle the reward checks read; OnRecycle clears it so a reused intent starts out unsucceeded.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Objects.SmallSnowball
{
    public class ThrowSmallSnowballIntent : HeldUseIntent
    {
        public override float Priority => IntentPriorities.ThrowSmallSnowball;

        public override bool DidSucceed => SnowballArc != null;
        public override GridObject UseTarget => null;
        
        /// <summary>
        /// Static arrays passed to every arc this intent sets up. The throw path has five entries,
        /// and the bounce path is a single zero.
        /// </summary>
        public static readonly int[] SnowballThrowArcHeights = { 1, 1, 1, 1, 0 };
        public static readonly int[] SnowballBounceArc = new int[1];

        public ArcLaunchIntent SnowballArc;
        
        protected override void OnRecycle()
        {
            base.OnRecycle();
            
            SnowballArc = null;
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            outAffectedCells.Add(User.Cell);
        }

        protected override void OnHeldUseExecute(List<Intent> outChildIntents)
        {
            //If we don't have the snowball then we can't throw it!
            if (!User.CanRelease(Source))
                return;
            
            // The release runs before the arc is created, so any intents it queues come before the
            // arc in outChildIntents.
            User.Release(Source, outChildIntents);
            
            SnowballArc = LeaseFromPool<ArcLaunchIntent>(Grid, Source);
            SnowballArc.BounceArcHeights = SnowballBounceArc;
            SnowballArc.ThrowArcHeights = SnowballThrowArcHeights;
            SnowballArc.MaxBounces = 0;
            SnowballArc.MaxRicochets = 0;
            SnowballArc.CanLand = false;
            SnowballArc.CanBeCaught = false;
            SnowballArc.OriginalDirection = User.Direction;
            
            outChildIntents.Add(SnowballArc);
        }
    }
}
