/*
 * Wraps a GridSensor built from its first child config and turns its three-dimensional output into
 * one flat vector, so grid data can feed a vector input. Each call refills a reused buffer through
 * GridSensor.GetGridObservations, then copies it cell by cell into the span.
 */
using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Learning.Sensors.Vector;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Learning.Sensors.Grid
{
    public class FlattenedGridSensor : VectorSensor
    {
        public const string Id = "FlattenedGridSensor";

        public readonly GridSensor GridSensor;
        private readonly float[,,] _gridSensorObservation;
        public override int Length { get; }

        public FlattenedGridSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {
            // Only ChildSensorConfigs[0] is used; an empty list throws, and a child that is not a
            // GridSensor gets the exception below.
            GridSensor = SensorRegistry.Instance.CreateSensor(sensorConfig.ChildSensorConfigs[0]) as GridSensor;
            if (GridSensor == null)
                throw new Exception("Could not create FlattenedGridSensor's child Grid Sensor");

            var gridShape = GridSensor.GridShape;
            // Allocated once and overwritten on every call, so the sensor holds per-instance
            // scratch state.
            _gridSensorObservation = new float[gridShape.XLength, gridShape.ZLength, gridShape.ChannelsLength];

            // Example: a 5 by 5 grid with 10 channels gives 250 values.
            Length = gridShape.XLength * gridShape.ZLength * gridShape.ChannelsLength;
        }

        public override void GetObservations(CharacterObject character, Span<float> values)
        {
            values.Clear();

            GridSensor.GetGridObservations(character, _gridSensorObservation);

            for (int x = 0; x < _gridSensorObservation.GetLength(0); x++)
            {
                for (int z = 0; z < _gridSensorObservation.GetLength(1); z++)
                {
                    for (int d = 0; d < _gridSensorObservation.GetLength(2); d++)
                    {
                        // Row-major order with channels fastest, matching C# rectangular array
                        // layout; for 5 by 5 by 10, cell x=1, z=2, channel 3 lands at 3 + 2*10 +
                        // 1*5*10 = 73.
                        int valueIndex = d + (z * _gridSensorObservation.GetLength(2)) +
                                         (x * _gridSensorObservation.GetLength(1) * _gridSensorObservation.GetLength(2));
                        values[valueIndex] = _gridSensorObservation[x, z, d];
                    }
                }
            }
        }
    }
}
