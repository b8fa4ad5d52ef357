/*
 * Reports a use that acted on nothing, ranked at the use-failed priority; it affects only the
 * source's cell and executes nothing.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Intents
{
  public class OnUseNothingIntent : Intent
  {
    public override float Priority => IntentPriorities.UseFailed;

    protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
    {
      outAffectedCells.Add(this.Source.Cell);
    }

    protected override void OnExecute(List<Intent> outChildIntents) { }
  }
}
