/*
 * Pushes an object one step along a direction onto the surface of the neighbouring cell. The
 * origin and destination cells are reported as affected. Execution records the starting position
 * and checks that the object can go to the destination surface position. It then tries the move
 * and sets Result to Push or Fail.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Intents
{
    public class PushIntent : Intent
    {
        public enum Results
        {
            Fail, // GridObject was not able to be pushed.
            Push  // GridObject was pushed.
        }

        public override float Priority => IntentPriorities.PushObject;

        public Vec2Int PushDirection { get; set; }

        public Results Result { get; set; }

        public Vec3Int OriginPosition { get; set; }
        protected override void OnRecycle()
        {
            PushDirection = Vec2Int.Zero;
            Result = Results.Fail;
        }

        protected override void OnValidate()
        {
            // Any direction that is not a unit direction is rejected, including the Zero that
            // OnRecycle sets, so each push needs a direction assigned.
            if (!PushDirection.IsUnitDirection)
            {
                throw new InvalidIntentException(this, nameof(PushDirection), "Direction not valid");
            }
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            var newCell = Source.Cell + PushDirection;
            outAffectedCells.Add(Source.Cell);
            outAffectedCells.Add(newCell);
        }

        protected override void OnExecute(List<Intent> outChildIntents)
        {
            OriginPosition = Source.Position;

            var newCell = Source.Cell + PushDirection;

            // The destination height comes from the grid surface of the new cell, so a push can
            // raise or lower the object to that surface.
            var newPosition = Grid.GetSurfacePosition(newCell);
            if (!Source.CanBePushedTo(newPosition))
            {
                Result = Results.Fail;
            }
            else
            {
                var tryMove = Source.TryMove(Source.Transform.WithPosition(newPosition), outChildIntents, null);
                Result = tryMove ? Results.Push : Results.Fail;
            }
        }
    }
}
