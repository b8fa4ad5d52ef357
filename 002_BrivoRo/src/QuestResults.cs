/// <summary>
/// Outcome of the last quest attempt; QuestResultAnimations repeats these values.
/// </summary>
public enum QuestResults
{
    InProgress,
    Complete,
    Failed,
    Reset
}
