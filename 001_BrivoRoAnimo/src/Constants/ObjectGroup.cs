namespace BrivoRo.Animo.Constants
{
    /// <summary>
    /// Layer an object belongs to in a cell: actors, regular objects, or mediums such as fire and
    /// paint.
    /// </summary>
    public enum ObjectGroup
    {
        Regular,
        Actors,
        Mediums,
    }
}
