namespace BrivoRo.Animo.Unity.UI
{
    /// <summary>
    /// The analytic a link button records before opening its link.
    /// </summary>
    public enum UrlAnalytics
    {
        None,
        Steam,
        Discord
    }
}
