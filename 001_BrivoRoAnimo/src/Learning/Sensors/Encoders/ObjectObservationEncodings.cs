namespace BrivoRo.Animo.Learning.Sensors.Encoders
{
    /// <summary>
    /// How ObservationEncoder writes an object's type. Sensor configs store these as integers
    /// (e.g. "SensorObservationEncoding" = 1 is Properties), so the values must not change.
    /// </summary>
    public enum ObjectObservationEncodings
    {
        /// <summary>One slot per type id.</summary>
        OneHot = 0,
        /// <summary>The property flags of the object's info.</summary>
        Properties = 1,
        /// <summary>The type id in base 2, one value per bit.</summary>
        Binary = 2,
        /// <summary>The type id in base 3, one value per digit, as -1, 0 or 1.</summary>
        Ternary = 3,
    }
}
