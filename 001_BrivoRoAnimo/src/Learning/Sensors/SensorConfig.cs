using System.Collections.Generic;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Learning.Sensors
{
    /// <summary>
    /// Describes one sensor: which sensor to build (SensorId, the sensor class's Id), its named
    /// int and bool properties, and the configs of its child sensors.
    /// </summary>
    public class SensorConfig
    {
        /// <summary>
        /// A single int or bool value; only the one that was set is written to Json.
        /// </summary>
        public struct SensorProperty
        {
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int? IntValue;
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool? BoolValue;

            public static implicit operator SensorProperty(int value) => new SensorProperty { IntValue = value };
            public static implicit operator SensorProperty(bool value) => new SensorProperty { BoolValue = value };
        }

        public string SensorId { get; set; }
        public string SensorName { get; set; }

        public Dictionary<string, SensorProperty> Properties { get; set; } = new Dictionary<string, SensorProperty>();
        public List<SensorConfig> ChildSensorConfigs { get; set; } = new List<SensorConfig>();

        public SensorProperty this[string propertyName]
        {
            get => Properties[propertyName];
            set => Properties[propertyName] = value;
        }

        /// <summary>
        /// False, with value set to defaultValue, when the property is missing or not an int.
        /// </summary>
        public bool TryGetIntOption(string propertyName, out int value, int defaultValue = 0)
        {
            if (Properties.TryGetValue(propertyName, out var property) && property.IntValue.HasValue)
            {
                value = property.IntValue.Value;
                return true;
            }

            value = defaultValue;
            return false;
        }

        /// <summary>
        /// False, with value set to defaultValue, when the property is missing or not a bool.
        /// </summary>
        public bool TryGetBoolOption(string propertyName, out bool value, bool defaultValue = false)
        {
            if (Properties.TryGetValue(propertyName, out var property) && property.BoolValue.HasValue)
            {
                value = property.BoolValue.Value;
                return true;
            }

            value = defaultValue;
            return false;
        }
    }
}
