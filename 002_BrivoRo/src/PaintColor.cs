/// <summary>
/// The paint a brush carries; each maps to its own brush simulation type.
/// </summary>
public enum PaintColor
{
    Blue,
    Red
}
