/// <summary>
/// The kind of an island asset; each maps to the LevelTypes value of the same name.
/// </summary>
public enum IslandTypes
{
    MainIsland,
    QuestIsland,
    AnimationPreview
}
