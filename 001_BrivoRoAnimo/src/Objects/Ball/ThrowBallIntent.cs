/*
 * Throws a held ball forward in an arc. When the holding character can release the ball, it
 * releases it and leases an ArcLaunchIntent that starts in the user's facing direction with the
 * height arrays below. The arc is allowed to land and to be caught, and is limited to three
 * bounces and two ricochets.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Ball
{
    public class ThrowBallIntent : HeldUseIntent
    {
        /// <summary>
        /// Passed to every throw's arc intent as its ThrowArcHeights and BounceArcHeights.
        /// </summary>
        public static readonly int[] Arc = new[] { 2, 3, 2, 1, 0 };
        public static readonly int[] BounceArc = new[] { 1, 0 };

        public override float Priority => IntentPriorities.ThrowBall;
        new public BallObject Source => (BallObject)base.Source;
        public override bool DidSucceed => ArcIntent != null;
        public ArcLaunchIntent ArcIntent { get; private set; }
        /// <summary>
        /// There is no use target, since the throw follows a direction and not an object.
        /// </summary>
        public override GridObject UseTarget => null;


        protected override void OnRecycle() => ArcIntent = null;

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            // Marks the user's cell and the cell in front of the user.
            outAffectedCells.Add(User.Cell);
            outAffectedCells.Add(User.Transform.FrontCell);
        }

        protected override void OnHeldUseExecute(List<Intent> outChildIntents)
        {
            // If the release is refused, nothing is leased, ArcIntent stays null and DidSucceed is
            // false.
            if (!User.CanRelease(Source)) return;
            User.Release(Source, outChildIntents);

            ArcIntent = LeaseFromPool<ArcLaunchIntent>(User.Grid, Source);
            ArcIntent.OriginalDirection = (Vec2Int)User.Direction;
            ArcIntent.ThrowArcHeights = Arc;
            ArcIntent.BounceArcHeights = BounceArc;
            ArcIntent.CanLand = true;
            ArcIntent.CanBeCaught = true;
            ArcIntent.MaxBounces = 3;
            ArcIntent.MaxRicochets = 2;
            outChildIntents.Add(ArcIntent);
        }
    }
}
