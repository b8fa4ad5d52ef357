/// <summary>
/// A character's special wait animation for its next waiting turn; sent to its animator, 0 (None)
/// when there is none.
/// </summary>
public enum SpecialWaits
{
    None,
    QuestStart,
    QuestFailed,
    QuestComplete,
    CinematicWait
}
