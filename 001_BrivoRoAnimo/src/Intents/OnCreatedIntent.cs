/*
 * Marks an object's creation: it reports only the source's own cell as affected, and execution
 * adds no child intents.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Intents
{
  public class OnCreatedIntent : Intent
  {
    public override float Priority => IntentPriorities.OnCreatedIntent;

    protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
    {
      outAffectedCells.Add(Source.Cell);
    }

    protected override void OnExecute(List<Intent> outChildIntents)
    {
    }
  }
}
