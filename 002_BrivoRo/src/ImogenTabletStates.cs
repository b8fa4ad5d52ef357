/// <summary>
/// What Imogen does with her tablet, sent to her animator.
/// </summary>
public enum ImogenTabletStates
{
    Backs,
    Reading
}
