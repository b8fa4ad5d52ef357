using BrivoRo.MicroMLAgents.Actuators;
using BrivoRo.MicroMLAgents.Sensors;

namespace BrivoRo.MicroMLAgents
{
    /// <summary>
    /// What a model runner needs from an agent: its observations, one sensor at a time, its
    /// discrete action masks, and a place to put the decided actions.
    /// </summary>
    public interface IAgent
    {
        /// <summary>
        /// Set by the model runner on every decision.
        /// </summary>
        ActionBuffers ActionBuffer { get; set; }

        /// <summary>
        /// One entry for each choice of every discrete branch, in branch order; true means the
        /// choice may not be taken.
        /// </summary>
        bool[] DiscreteActionMasks { get; }

        /// <summary>
        /// Writes the observation of the sensor at sensorIndex and returns how many values it wrote.
        /// </summary>
        int WriteObservation(ObservationWriter writer, int sensorIndex);
    }
}
