/// <summary>
/// The kind of a loaded level.
/// </summary>
public enum LevelTypes
{
    MainIsland,
    QuestIsland,
    AnimationPreview,
    TrainingCloud,
    TrainingSequence
}
