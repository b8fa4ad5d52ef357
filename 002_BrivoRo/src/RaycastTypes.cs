/// <summary>
/// What a level editor tool's pointer ray looks for: a grid tile or an object.
/// </summary>
public enum RaycastTypes
{
    Tile,
    Object
}
