/// <summary>
/// What the level manager shows; the integer drives the LevelManager animator's Mode.
/// </summary>
public enum LevelManagerModes
{
    Overworld,
    TrainingCloud,
    MultiCloud,
    WorldMap
}
