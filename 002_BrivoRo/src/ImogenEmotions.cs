/// <summary>
/// Imogen's facial emotion, sent to her animator; 0 is Idle.
/// </summary>
public enum ImogenEmotions
{
    Idle
}
