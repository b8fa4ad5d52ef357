/*
 * Intent for a torch being extinguished. It affects only the torch's own cell, and WasExtinguished
 * reports afterwards whether any fire object is still in that cell.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Fire;

namespace BrivoRo.Animo.Objects.Torch;

public class OnExtinguishTorchIntent : Intents.Intent
{
    /// <summary>
    /// Narrows the base Source with a direct cast, which throws InvalidCastException if the source
    /// is not a TorchObject.
    /// </summary>
    public TorchObject Source => (TorchObject) base.Source;

    public override float Priority => Intents.IntentPriorities.ExtinguishTorch;

    /// <summary>
    /// Used for animation reasons, to know if the fire was extinguished.
    /// </summary>
    public bool WasExtinguished => Source.Grid.GetObjectAt(Source.Cell, TypeIds.Fire) == null;

    protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
    {
        outAffectedCells.Add(Source.Cell);
    }

    protected override void OnExecute(List<Intents.Intent> outChildIntents)
    {
   
    }
}
