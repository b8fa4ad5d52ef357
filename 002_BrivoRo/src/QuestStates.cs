/// <summary>
/// Where a quest stands: Locked until its unlock condition is met, then Active, InProgress while
/// played; the integer drives the quest bubble's animator.
/// </summary>
public enum QuestStates
{
    Locked,
    Active,
    WaitingForPartner,
    InProgress
}
