/*
 * Gives every paint grid object its shared behaviour. A Splash effect destroys the paint. When a
 * paint object finishes moving onto a cell, any other paint object already in that cell is
 * destroyed, while the one that moved survives. The red and blue subclasses add nothing of their
 * own.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Paint
{
    public abstract class PaintObject : GridObject
    {
        public override bool OnEffect(Effects effect, GridObject? source, List<Intent> outIntents)
        {
            switch (effect)
            {
                case Effects.Splash:
                    // Splash is handled here and reported as handled; every other effect goes to
                    // the base class.
                    Destroy(outIntents);
                    return true;
            }

            return base.OnEffect(effect, source, outIntents);
        }

        protected override void OnMoved(VoxelGrid grid, GridTransform? originTransform, GroundMaterials? originGroundMaterial, List<Intent> outIntents)
        {
            base.OnMoved(grid, originTransform, originGroundMaterial, outIntents);

            // If the object is not on a grid after the base move handling, there is no cell to
            // check.
            if (!IsOnGrid)
                return;
            //If another paint pot moves into this cell, destroy this one

            using (var pooledObjects = Grid.GetObjectsAt(Cell).GetPooledCopy())
            {
                // Loops over a copy of the cell's objects rather than the cell's own collection.
                foreach (GridObject otherObject in pooledObjects.List)
                {
                    // Skipping itself keeps the paint that moved in and removes only the paint
                    // that was already there.
                    if (otherObject == this)
                        continue;

                    if (otherObject is PaintObject)
                        otherObject.Destroy(outIntents);
                }
            }

        }
    }

    public class RedPaintObject : PaintObject { }

    public class BluePaintObject : PaintObject { }
}
