/*
 * Intent for a character that idles this step: it reports only its source cell as affected, runs
 * at Talk priority, and executing it changes nothing.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Objects.Character
{
    public class WaitIntent : Intent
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
}
