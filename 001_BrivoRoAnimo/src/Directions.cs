namespace BrivoRo.Animo
{
    /// <summary>
    /// The four facings in clockwise order. Forward is 0, the value a recycled TurnIntent resets
    /// to.
    /// </summary>
    public enum Directions
    {
        Forward = 0,
        Right = 1,
        Back = 2,
        Left = 3,
    }
}
