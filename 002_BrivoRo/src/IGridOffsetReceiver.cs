/// <summary>
/// Hears when an animator state carrying a GridOffsetSMB is entered or left.
/// </summary>
public interface IGridOffsetReceiver
{
    void EnterSMB(GridOffsetSMB smb);
    void ExitSMB(GridOffsetSMB smb);
}
