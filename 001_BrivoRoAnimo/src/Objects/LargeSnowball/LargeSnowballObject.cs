/*
 * Makes a large snowball that a character pushes by using it on the grid. When a move would put it
 * on a cell holding another large snowball, both are destroyed and a snow pal is placed on that
 * cell.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.SnowPal;

namespace BrivoRo.Animo.Objects.LargeSnowball
{
    public class LargeSnowballObject : GridObject
    {
        #region GridObject overrides

        protected override UseIntent OnGridUse(CharacterObject user)
        {
            // The push intent does the moving; this only leases it for the user.
            return LeaseIntent<LargeSnowballPushIntent>(user);
        }

        public override bool TryMove(GridTransform target, List<Intent> outIntents, GroundMaterials? originGroundMaterial = null)
        {
            // Get object at new position
            var otherObject = Grid.GetObjectAt(target.Cell, TypeIds.LargeSnowball);
            // Comparing with this lets a move that finds only this snowball go ahead as a plain
            // move.
            if (otherObject == null || otherObject == this) // Move if nothing is there
                return base.TryMove(target, outIntents, originGroundMaterial);

            // Otherwise, turn this object into a snow pal, and destroy the other object
            otherObject.Destroy(outIntents);
            // The cell and Grid are read before this snowball's Destroy call and used afterwards
            // to place the snow pal.
            var position = otherObject.Transform.Cell;
            var grid = Grid;
            Destroy(outIntents);
            // The snow pal goes on the other snowball's cell, not on the target transform, and is
            // flagged as made by snowballs this turn.
            var snowPalObject = new SnowPalObject() { WasCreatedBySnowballsThisTurn = true };
            snowPalObject.TryAddToGrid(grid, position, true, outIntents);

            // True reports the move as handled even though this snowball is gone.
            return true;
        }

        #endregion
    }
}
