/// <summary>
/// A character's per-turn action as sent to its animator's CharacterAction parameter.
/// </summary>
public enum CharacterActions
{
    WaitOrObstacle,
    MovedY,
    RotateY,
    TurnedInPlace,
    Grab,
    FailedGrab,
    UseToNothing,
    UseOnObject,
    UseToDirection,
    TapFlower,
    Catching,
    HurtByIntent
}
