/// <summary>
/// Boot progress of AnimoSystem, from Uninitialized to Complete, or one of the failure states.
/// </summary>
public enum AnimoSystemStates
{
    Uninitialized,
    BadDatabase,
    InitializingAnalytics,
    Uninstalled,
    Installing,
    FailedInitialization,
    Complete
}
