namespace BrivoRo.Animo.Learning.Sensors
{
    /// <summary>
    /// Base of all sensors. A sensor is built by SensorRegistry from its config and reports the
    /// shape of its output through SensorSpec.
    /// </summary>
    public abstract class Sensor
    {
        public SensorConfig Config { get; }

        public abstract SensorSpec SensorSpec { get; }

        protected Sensor(SensorConfig sensorConfig)
        {
            Config = sensorConfig;
        }
    }
}
