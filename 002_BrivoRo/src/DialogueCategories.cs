/// <summary>
/// Where a dialogue belongs; picks the folder its localisation terms live under.
/// </summary>
public enum DialogueCategories
{
    Island,
    Quest,
    Tutorial,
    Cinematic,
    Incidental,
    StoryState,
    Items,
    Unused
}
