/// <summary>
/// QuestResults as sent to the quest bubble's animator, same values, plus FailedQuietly for a fail
/// without the usual show.
/// </summary>
public enum QuestResultAnimations
{
    InProgress,
    Complete,
    Failed,
    Reset,
    FailedQuietly
}
