namespace BrivoRo.Animo.Rewards
{
    /// <summary>
    /// What a <see cref="RewardTarget"/>'s Id means. Saved as its number, so members keep their
    /// values.
    /// </summary>
    public enum RewardTargetTypes
    {
        Anything = 0,
        ObjectType = 1,
        GroundTargets = 2,
        Characters = 3,
        Block = 4,
        States = 5,
        Heights = 6,
        Nothing = 7,
        Fail = 8,
    }
}
