/// <summary>
/// One-shot level editor commands sent by buttons and pointer gestures.
/// </summary>
public enum LevelEditorActions
{
    DeleteSelection,
    RotateSelectionClockwise,
    RotateSelectionCounterClockwise
}
