/// <summary>
/// The tabs of the info panel.
/// </summary>
public enum InfoPanelTabs
{
    Quest,
    Topics
}
