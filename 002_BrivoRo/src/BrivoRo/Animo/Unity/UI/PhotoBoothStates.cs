namespace BrivoRo.Animo.Unity.UI
{
    /// <summary>
    /// Which panel the photo booth character poses for, sent to its animator.
    /// </summary>
    public enum PhotoBoothStates
    {
        None,
        Status,
        NaturePanel,
        CosmeticsPanel,
        ProgressPanel
    }
}
