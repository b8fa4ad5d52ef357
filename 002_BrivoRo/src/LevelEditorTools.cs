/// <summary>
/// The level editor's tools; None when no tool is selected.
/// </summary>
public enum LevelEditorTools
{
    None,
    Select,
    Terrain,
    Item,
    Character
}
