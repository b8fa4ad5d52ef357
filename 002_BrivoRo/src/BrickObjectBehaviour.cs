using BrivoRo.Animo.Objects.Brick;

/// <summary>
/// Shows a brick placed from the item bar.
/// </summary>
public class BrickObjectBehaviour : GridObjectBehaviour
{
    public override System.Type SimulationType => typeof(BrickObject);
}
