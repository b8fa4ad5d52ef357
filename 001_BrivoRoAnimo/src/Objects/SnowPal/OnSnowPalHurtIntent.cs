/*
 * A terminal-priority intent marking that a snow pal was hurt; it affects only its source's cell,
 * and executing it does nothing and adds no child intents.
 */
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using System.Collections.Generic;

namespace BrivoRo.Animo.Objects.SnowPal
{
    public class OnSnowPalHurtIntent : Intent
    {
        public override float Priority => IntentPriorities.TerminalPriority;

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        => outAffectedCells.Add(Source.Cell);

        protected override void OnExecute(List<Intent> outChildIntents)
        {
        }
    }
}
