namespace BrivoRo.Animo.Unity.UI
{
    /// <summary>
    /// The tabs of the character panel.
    /// </summary>
    public enum CharacterPanelTabs
    {
        Nature,
        Cosmetics,
        Progress
    }
}
