namespace BrivoRo.Animo.Learning.Sensors
{
    /// <summary>
    /// The kind of output a sensor reports in its SensorSpec.
    /// </summary>
    public enum SensorTypes
    {
        Vector = 0,
        Grid = 1,
        Attention = 2,
    }
}
