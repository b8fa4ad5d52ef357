namespace BrivoRo.Animo.Constants
{
    /// <summary>
    /// Variant ids of ObstacleObject; the value is the object's VariantId.
    /// </summary>
    public enum ObstacleVariants
    {
        Bush = 0,
        Cactus = 1,
        LowWall = 2,
        Rock1 = 3,
        HighWall = 4,
        SunBush = 5,
        Bush2 = 6,
        Rock2 = 7,
    }
}
