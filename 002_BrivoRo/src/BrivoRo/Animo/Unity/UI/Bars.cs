namespace BrivoRo.Animo.Unity.UI
{
    /// <summary>
    /// The UI's tool bars; None shows neither.
    /// </summary>
    public enum Bars
    {
        None,
        Character,
        Item
    }
}
