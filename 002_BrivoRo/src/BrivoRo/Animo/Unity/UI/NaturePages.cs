namespace BrivoRo.Animo.Unity.UI
{
    /// <summary>
    /// The pages of the nature tab; the integer drives the tab's animator, so the order follows its
    /// states.
    /// </summary>
    public enum NaturePages
    {
        None,
        Vision,
        Actions,
        Network
    }
}
