using System.Collections.Generic;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Fire;

namespace BrivoRo.Animo.Objects.Torch;

public class OnLightTorchIntent : Intents.Intent
{
    public TorchObject Source => (TorchObject)base.Source;

    /// <summary>
    /// Set one higher than the extinguish intent's -2.
    /// </summary>
    public override float Priority => Intents.IntentPriorities.LightTorch;

    /// <summary>
    /// Used for animation reasons, to know if the torch was lit or just stayed lit.
    /// </summary>
    public bool WasLit => Fire is { WasDestroyedOrTransformed: false } && Fire.Position == Source.Position;

    /// <summary>
    /// This gets populated by <see cref="TorchObject"/>, providing the fire that ignited it.
    /// </summary>
    /// Using this would ideally more elegant with a constructor param.
    /// But intents are pooled, and can be used any number of times.
    /// So I have this which is populated later.
    public FireObject Fire { get; set; }

    protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
    {
        outAffectedCells.Add(Source.Cell);
    }

    protected override void OnRecycle()
    {
        base.OnRecycle();
        // Intents are pooled and reused, so the fire must be cleared here or a reused intent would
        // report a previous fire through WasLit.
        Fire = null;
    }

    /// <summary>
    /// Nothing executes here. Callers read the result through WasLit, which is only true once Fire
    /// is set, not destroyed or transformed, and at the torch's position.
    /// </summary>
    protected override void OnExecute(List<Intents.Intent> outChildIntents)
    {

    }
}
