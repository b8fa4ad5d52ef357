/// <summary>
/// Which height a grid position is drawn at: the raw grid height, the cell's shown floor, or the
/// shown height objects rest on.
/// </summary>
public enum GroundCoordinateTypes
{
    Raw,
    Floor,
    Object
}
