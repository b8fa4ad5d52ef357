namespace BrivoRo.Animo.Unity.UI
{
    /// <summary>
    /// How reward lists and buttons are shown: hidden, editable while the Animo is not training,
    /// or locked to the rewards it trains with; the integer drives their animators.
    /// </summary>
    public enum RewardEditMode
    {
        Hidden,
        ConfigRewards,
        TrainingRewards
    }
}
