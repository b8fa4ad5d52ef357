/// <summary>
/// How far the player got through the tutorial; saved as its integer in the common save data.
/// </summary>
public enum TutorialStates
{
    NotPassedFirstLesson,
    NotStarted = NotPassedFirstLesson,
    CompletedIntro,
    CompletedDense,
    CompletedAll
}
