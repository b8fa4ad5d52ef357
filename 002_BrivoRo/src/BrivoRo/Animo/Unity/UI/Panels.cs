namespace BrivoRo.Animo.Unity.UI
{
    /// <summary>
    /// The main UI panels; None when no panel is open.
    /// </summary>
    public enum Panels
    {
        None,
        Character,
        Item,
        Info,
        Settings,
        Award
    }
}
