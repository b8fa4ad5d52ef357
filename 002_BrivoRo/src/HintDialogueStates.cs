/// <summary>
/// State of Imogen's hint portrait, sent to its animator.
/// </summary>
public enum HintDialogueStates
{
    Off,
    Hint,
    PendingCinematic
}
