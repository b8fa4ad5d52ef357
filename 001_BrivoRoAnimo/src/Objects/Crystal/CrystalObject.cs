/*
 * Turns a character stepping onto a crystal into a CollectCrystalIntent.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo.Objects.Crystal
{
    public class CrystalObject : GridObject
    {
        public override void OnOverlapStarted(VoxelGrid grid, List<Intent> outIntents, GridObject overlappingObject)
        {
            // Only characters can trigger the action
            if (overlappingObject.TypeId != TypeIds.Character)
                return;
            
            // Each overlap start by a character leases one new intent and names that character as
            // its collector, while other object types add nothing.
            CollectCrystalIntent newIntent = LeaseIntent<CollectCrystalIntent>(grid);
            newIntent.Collector = overlappingObject;
            outIntents.Add(newIntent);
        }
    }
}
