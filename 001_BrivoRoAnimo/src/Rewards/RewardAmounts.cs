namespace BrivoRo.Animo.Rewards
{
    /// <summary>
    /// The size of a reward: <c>(int)</c> of a member is the reward's scale. None (0) gives no
    /// reward, and members above it reward while members below it punish. Saved as its number.
    /// </summary>
    public enum RewardAmounts
    {
        XBigNeg = -100,
        BigNeg = -50,
        XSmallNeg = -10,
        SmallNeg = -5,
        Neg = -1,
        None = 0,
        Pos = 1,
        BigPos = 5,
        XBigPos = 10,
        Enormous = 50,
        Maximum = 100,
    }
}
