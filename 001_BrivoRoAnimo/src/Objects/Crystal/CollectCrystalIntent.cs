/*
 * Models a character picking up a crystal. The intent's source is the crystal, Collector records
 * which object stepped on it, and executing the intent destroys the crystal. The crystal's cell is
 * reported as the only affected cell, and the collector is reported as a secondary causer
 * alongside the base causers.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;

namespace BrivoRo.Animo.Objects.Crystal
{
    /// <summary>
    /// An action for the occupation of a <see cref="CrystalObject"/>.
    /// </summary>
    public class CollectCrystalIntent : Intent
    {
        // --------------------------------------------------
        // MEMBERS
        // --------------------------------------------------
        
        public GridObject Collector;
        
        // --------------------------------------------------
        // PROPERTIES
        // --------------------------------------------------
        
        public new CrystalObject Source => (CrystalObject)base.Source;
        
        public override float Priority => IntentPriorities.CollectCrystal;

        // --------------------------------------------------
        // FUNCTIONS
        // --------------------------------------------------

        protected override void OnRecycle()
        {
            base.OnRecycle();
            // Clears the collector so a recycled intent cannot carry the previous pickup's object
            // into its next use.
            Collector = null;
        }

        protected override void AddSecondaryCausers(HashSet<GridObject> outCausers)
        {
            base.AddSecondaryCausers(outCausers);
            outCausers.Add(Collector);
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
            => outAffectedCells.Add(Source.Cell);

        /// <summary>
        /// Any follow-up intents produced by the destruction go into outChildIntents, the list
        /// handed in by the caller.
        /// </summary>
        protected override void OnExecute(List<Intent> outChildIntents)
            => Source.Destroy(outChildIntents, null);
    }
}
