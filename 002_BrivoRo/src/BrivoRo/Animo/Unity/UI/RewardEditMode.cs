namespace BrivoRo.Animo.Unity.UI
{
    /// <summary>
    /// How reward lists and buttons are shown: per button (None, Locked, Edit) and per training
    /// panel (Hidden, ConfigRewards, TrainingRewards); the integer drives their animators.
    /// </summary>
    public enum RewardEditMode
    {
        None,
        Locked,
        Edit,
        Hidden,
        ConfigRewards,
        TrainingRewards
    }
}
