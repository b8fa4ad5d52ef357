namespace BrivoRo.Animo.Constants
{
    /// <summary>
    /// Material of a cell's ground. The storage reports only None, ShallowWater and DeepWater;
    /// cells outside the grid report DeepWater (value 2), the same as a cell without floor.
    /// </summary>
    public enum GroundMaterials
    {
        None = 0,
        ShallowWater = 1,
        DeepWater = 2,
        Water = 3,
        Lava = 4,
        Wall = 5,
        InvalidCell = 6,
    }
}
