/*
 * Holds one agent's settings: its id, current reward functions, the timestamp of its selected
 * checkpoint and its sensor configurations, and builds live sensors from those configurations.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Learning.Sensors;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Data
{
    public class AgentData
    {

        public int Id { get; set; }

        public List<RewardFunction> CurrentRewards { get; set; } = new List<RewardFunction>();
        public long SelectedCheckpointTimestamp { get; set; }

        /// <summary>
        /// Rebuilt on every read from Id and SelectedCheckpointTimestamp, so changing either one
        /// changes the selected id.
        /// </summary>
        public CheckpointId SelectedCheckpointId => new CheckpointId(Id, SelectedCheckpointTimestamp);

        public List<SensorConfig> SensorConfigs;

        /// <summary>
        /// Returns one sensor per configuration, in the same order, each created through the
        /// SensorRegistry singleton; SensorConfigs must not be null.
        /// </summary>
        public Sensor[] ConstructSensors()
        {
            var result = new Sensor[SensorConfigs.Count];

            for (int i = 0; i < SensorConfigs.Count; i++)
                result[i] = SensorRegistry.Instance.CreateSensor(SensorConfigs[i]);

            return result;
        }

        /// <summary>
        /// Only the checkpoint's timestamp is kept; SelectedCheckpointId is then derived from it
        /// together with Id.
        /// </summary>
        public void AddAndSelectCheckpoint(CheckpointData cp)
        {
            SelectedCheckpointTimestamp = cp.Timestamp;
        }

        /// <summary>
        /// Returns the first CompassSensor configuration whose CompassIndex option equals index,
        /// skipping configurations for which TryGetIntOption returns false; null when none match.
        /// </summary>
        public SensorConfig GetCompassSensorConfig(int index)
        {
            foreach (var config in SensorConfigs)
            {
                if (config.SensorId != "CompassSensor")
                    continue;

                if (!config.TryGetIntOption("CompassIndex", out var value, -1))
                    continue;

                if (value == index)
                    return config;
            }

            return null;
        }
    }
}
