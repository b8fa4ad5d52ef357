/// <summary>
/// The wait animation a snowpal plays on a turn without action; sent to its animator.
/// </summary>
public enum SnowPalWaits
{
    Normal,
    TakeAim,
    Spawn,
    SleepIdle,
    GoToSleep,
    SleepWakeUp
}
