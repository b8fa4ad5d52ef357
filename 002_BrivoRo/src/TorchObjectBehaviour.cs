/*
 * Copies the simulation torch's lit flag and fire object into public fields every frame, after the
 * base update.
 */
using System;
using BrivoRo.Animo.Objects.Fire;
using BrivoRo.Animo.Objects.Torch;

public class TorchObjectBehaviour : GridObjectBehaviour
{
    public bool IsLit;
    public FireObject Fire;

    public override Type SimulationType => typeof(TorchObject);

    public TorchObject Torch => (TorchObject)GridObject;

    protected override void Update()
    {
        base.Update();

        IsLit = Torch.IsLit;
        Fire = Torch.Fire;
    }
}
