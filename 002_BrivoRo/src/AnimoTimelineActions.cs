/// <summary>
/// What an AnimoMarker on a timeline asks the game to do when it is reached.
/// </summary>
public enum AnimoTimelineActions
{
    None,
    DeactivateTimeline,
    GoToCredits,
    GoToTitle,
    Tutorial_ActivateAnimo,
    Tutorial_DisableImogenStateForce,
    Tutorial_WaitForAnimoPlacement
}
