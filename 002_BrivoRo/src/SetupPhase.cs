/// <summary>
/// Progress of the trainer install run by RuntimeTrainerInstaller.
/// </summary>
public enum SetupPhase
{
    None,
    Installing,
    Done,
    Failed
}
