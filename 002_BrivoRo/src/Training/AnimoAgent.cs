/*
 * Adapts a character into an agent for the MicroMLAgents interface. The constructor loads the
 * character's AgentData from the database, creating and saving default sensor configurations if
 * none exist. From that data it builds the sensors, their observation specs, a discrete action
 * spec and a reward evaluator. During training, WriteObservation refreshes the action masks and
 * flattens one sensor's readings into the writer, CharacterAction maps the model's chosen index
 * back to a character action, and Update pushes the current rewards and re-syncs compass sensors
 * with the stored config. Two extension classes flatten 3D grid arrays and translate sensor specs
 * into observation specs.
 */
namespace Training
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BrivoRo.Animo;
    using BrivoRo.Animo.Constants;
    using BrivoRo.Animo.Data;
    using BrivoRo.Animo.Data.Database;
    using BrivoRo.Animo.Learning;
    using BrivoRo.Animo.Objects.Character;
    using BrivoRo.Animo.Learning.Sensors;
    using BrivoRo.Animo.Learning.Sensors.Attention;
    using BrivoRo.Animo.Learning.Sensors.Grid;
    using BrivoRo.Animo.Learning.Sensors.Vector;
    using BrivoRo.Animo.Rewards;
    using BrivoRo.Animo.Tools;
    using BrivoRo.MicroMLAgents;
    using BrivoRo.MicroMLAgents.Actuators;
    using BrivoRo.MicroMLAgents.Sensors;
    using UnityEngine;

    /// <summary>
    /// An Animo agent for MicroMLA. The data it collects is sent to python, which
    /// then determines the action.
    /// </summary>
    public class AnimoAgent : IAgent
    {
        private CharacterObject _character;

        /// <summary>
        /// One flag per Actions value, all false at first; ApplyActionMask rewrites them at each
        /// WriteObservation call.
        /// </summary>
        private bool[] _discreteActionMasks;

        private Sensor[] _sensors;

        /// <summary>
        /// Index-aligned with _sensors: entry i describes the shape that sensor i writes.
        /// </summary>
        private ObservationSpec[] _sensorObservationSpecs;
        private ActionSpec _actionSpec;

        public CharacterObject Character => _character;

        public Sensor[] Sensors => _sensors;

        public ObservationSpec[] SensorObservationSpecs => _sensorObservationSpecs;

        public ActionSpec ActionSpec => _actionSpec;

        public List<float> Memory => _memory;

        private List<float> _memory;

        public ActionBuffers ActionBuffer { get; set; }

        public bool[] DiscreteActionMasks => _discreteActionMasks;

        public AgentData AgentData { get; }
        public RewardEvaluator RewardEvaluator { get; }

        public AnimoAgent(CharacterObject character)
        {
            // Zero means an unset id and is rejected before any database access.
            var charId = character.CharacterId;
            if (charId == 0) throw new Exception("Unset character id");
            var  agents = AnimoSystem.Database.Agents;
            var agentData = agents.Get(charId);
            if (agentData == null)
            {
                agentData = new AgentData
                {
                    Id = charId,
                    SensorConfigs = DefaultAnimoSensorConfigs.GetDefaultSensorConfigs(charId),
                };

                // New data is saved before the sensors are built from it, so later lookups by id
                // find the same configs.
                agents.Update(agentData);
            }
            AgentData = agentData;
            // The array length equals the number of Actions values, matching the single branch
            // size in _actionSpec.
            _discreteActionMasks = EnumUtils<CharacterObject.Actions>.Values.Select(it => false).ToArray();
            _character = character;
            _sensors = agentData.ConstructSensors();

            // One discrete branch whose size is the count of Actions values; CharacterAction reads
            // only this branch.
            _actionSpec =
                ActionSpec.MakeDiscrete(Enum.GetValues(typeof(CharacterObject.Actions)).Length);

            _memory = new List<float>();
            _sensorObservationSpecs = new ObservationSpec[_sensors.Length];
            for (var i = 0; i < _sensors.Length; i++)
            {
                _sensorObservationSpecs[i] = _sensors[i].SensorSpec.ToObservationSpec();
            }

            // Starts with the rewards current at construction; Update replaces them each time it
            // runs.
            RewardEvaluator = new RewardEvaluator(agentData.Id, agentData.CurrentRewards);
        }

        /// <summary>
        /// Adds the rewards evaluator to simulation before training at the start of each simulation.
        /// </summary>
        /// <param name="simulationRunner"></param>
        public void SubscribeEvaluatorToSimulationRunner(SimulationRunner simulationRunner)
        {
            // Pair with UnsubscribeEvaluatorFromSimulationRunner; otherwise the evaluator stays in
            // the runner's observers after the simulation.
            simulationRunner.observers.Add(RewardEvaluator);
        }

        /// <summary>
        /// Removes the rewards evaluator from simulation after each training simulation.
        /// </summary>
        /// <param name="simulationRunner"></param>
        public void UnsubscribeEvaluatorFromSimulationRunner(SimulationRunner simulationRunner)
        {
            simulationRunner.observers.Remove(RewardEvaluator);
        }

        /// <summary>
        /// The action calculated by the model
        /// </summary>
        public CharacterObject.Actions CharacterAction
        {
            get
            {
                // Reads the single discrete branch that the action spec defines.
                var actionIndex = ActionBuffer.DiscreteActions[0];
                // Indices 0 to 6 are cast directly; any other value falls back to the enum's
                // default value.
                return actionIndex is >= 0 and <= 6 ? (CharacterObject.Actions)actionIndex : default;
            }
        }

        /// <summary>
        /// Returns the number of floats written for the sensor. Masks are refreshed first so they
        /// match the character's current state. The sensor's runtime type selects the layout, and
        /// an unrecognised sensor type throws.
        /// </summary>
        public int WriteObservation(ObservationWriter writer, int sensorIndex)
        {
            CharacterActionMask.ApplyActionMask(_character, _discreteActionMasks);

            var sensor = _sensors[sensorIndex];

            switch(sensor)
            {
                case VectorSensor vectorSensor:
                    float[] vectorObs = new float[vectorSensor.Length];
                    vectorSensor.GetObservations(_character, vectorObs);
                    writer.AddList(vectorObs);
                    return vectorObs.Length;
                case AttentionSensor attentionSensor:
                    var attentionShape = sensor.SensorSpec.AttentionShape;
                    var attentionObs = new float[attentionShape.MaxNumObjects, attentionShape.NumValuesPerObject];
                    attentionSensor.GetAttentionObservations(_character, attentionObs);
                    for (var i = 0; i < attentionShape.MaxNumObjects; ++i)
                    {
                        for (var j = 0; j < attentionShape.NumValuesPerObject; ++j)
                        {
                            // Row-major flattening: with 5 values per object, object 2 value 3
                            // lands at 2*5+3 = 13. The count returned is MaxNumObjects times
                            // NumValuesPerObject, for example 4*5 = 20.
                            writer[i * attentionShape.NumValuesPerObject + j] = attentionObs[i, j];
                        }
                    }

                    return attentionShape.MaxNumObjects * attentionShape.NumValuesPerObject;
                case GridSensor gridSensor:
                    var whdShape = gridSensor.GridShape;
                    // Allocated as X by Z by channels, the order that Write3DArray reads as width,
                    // height and channels.
                    var whdObs = new float[whdShape.XLength, whdShape.ZLength, whdShape.ChannelsLength];
                    gridSensor.GetGridObservations(_character, whdObs);
                    writer.Write3DArray(whdObs);
                    // Length of a multidimensional array is its total element count, X*Z*channels.
                    return whdObs.Length;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sensor));
            }
        }

        public void BeforeStep()
        {
            // Counts are reset before each step so they cover only that step.
            RewardEvaluator.ClearExecutionCounts();
        }

        public void Update()
        {
            RewardEvaluator.SetRewards(AgentData.CurrentRewards);
            // Runs after the rewards are replaced, because compass targets follow the reward
            // configuration.
            SyncCompassesWithAgentData();
        }

        /// <summary>
        /// When rewards change at runtime, we need to update the configuration of compass sensors to track the compassable object
        /// specified by the new reward.
        /// </summary>
        public void SyncCompassesWithAgentData()
        {
            // Traverse all compass sensors, checking if agent data's sensor config compass options match sensors, and if not, update them.
            var compassSensors = from sensor in _sensors where sensor is BrivoRo.Animo.Learning.Sensors.Vector.CompassSensor select (CompassSensor)sensor;
            // Each compass sensor is matched to its stored config by the sensor id it reports.
            foreach (var compassSensor in compassSensors)
            {
                var (
                        sensorId,
                        sensorTyped,
                        sensorTypedVariantId,
                        sensorTypedVariantIgnored
                    ) = compassSensor.GetCompassParameters();

                var config = AgentData.GetCompassSensorConfig(sensorId);
                if (config == null)
                {
                    Debug.LogError($"Compass with {sensorId} not found in {AgentData}");
                    // Returns from the whole method, so compass sensors after this one are not
                    // synced in this call.
                    return;
                }
                // The defaults apply when an option is absent: type -1, variant 0 and
                // ignore-variant true. A type of -1 is treated as invalid below.
                config.TryGetIntOption("CompassTypeId", out var configTypedId, -1);
                config.TryGetIntOption("CompassVariantId", out var configTypedVariantId, 0);
                config.TryGetBoolOption("IgnoreCompassVariantId", out var configTypedVariantIgnored, true);

                if (configTypedId == -1)
                {
                    Debug.LogError("Invalid compass typeId property");
                    return;
                }

                var configTyped = (TypeIds)configTypedId;

                // The compass is rebuilt only when the type, the variant id or the ignore flag
                // differs, so unchanged compasses are left alone.
                if (sensorTyped != configTyped ||
                    sensorTypedVariantIgnored != configTypedVariantIgnored ||
                    sensorTypedVariantId != configTypedVariantId)
                {
                    compassSensor.UpdateCompass(configTyped, configTypedVariantId, configTypedVariantIgnored);
                }
            }
        }
    }

    /// <summary>
    /// Writes grid observations built as X by Z by channels arrays into the writer.
    /// </summary>
    public static class ObservationWriterExtensions
    {
        /// <summary>
        /// Converts WHD observations from different sensors into a "flattened" format expected by the ObservationWriter.
        ///
        /// This is done by placing channels on the innermost dimension, then depth, then height in the outermost loop
        /// </summary>
        /// <param name="observationWriter"></param>
        /// <param name="whdObservation"></param>
        public static void Write3DArray(this ObservationWriter observationWriter, float[,,] whdObservation)
        {
            // Dimension 0 is taken as width and dimension 1 as height, matching the X and Z order
            // used when grid arrays are allocated.
            var width = whdObservation.GetLength(0);
            var height = whdObservation.GetLength(1);
            var channels = whdObservation.GetLength(2);

            for (var h = 0; h < height; h++)
            {
                for (var d = 0; d < width; d++)
                {
                    for (var c = 0; c < channels; c++)
                    {
                        // The writer is indexed with the same (width, height, channel) triple as
                        // the array, so the writer places each value and the loop order only
                        // affects the order of visits.
                        observationWriter[d, h, c] = whdObservation[d, h, c];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Utilities for converting Animo specs into MicroMLA specs.
    /// </summary>
    public static class SensorSpecExtensions
    {
        /// <summary>Converts a `SensorSpec` to an `ObservationSpec` object.</summary>
        ///
        /// <param name="sensorSpec">Sensor specification.</param>
        ///
        /// <returns>
        /// An `ObservationSpec`.
        /// </returns>
        ///
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// Thrown when one or more arguments are outside the required range.
        /// </exception>
        public static ObservationSpec ToObservationSpec(this SensorSpec sensorSpec)
        {
            // The Grid case maps Z to height and X to width, the same mapping Write3DArray uses.
            // The Attention case becomes a variable-length spec of MaxNumObjects by
            // NumValuesPerObject.
            switch (sensorSpec.SensorType)
            {
                case SensorTypes.Vector:
                    return ObservationSpec.Vector(numElements: sensorSpec.VectorLength);
                case SensorTypes.Grid:
                    return ObservationSpec.Visual(observationHeight: sensorSpec.GridShape.ZLength,
                        observationWidth: sensorSpec.GridShape.XLength,
                        numChannels: sensorSpec.GridShape.ChannelsLength);
                case SensorTypes.Attention:
                    return ObservationSpec.VariableLength(numObjects: sensorSpec.AttentionShape.MaxNumObjects,
                        objectSize: sensorSpec.AttentionShape.NumValuesPerObject);
                default:
                    // Unknown sensor types throw, just as WriteObservation does for unknown sensor
                    // classes.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
