/*
 * Samples a rectangle of cells around a character, turned with the character, and fills an X by Z
 * by channels array. Child sensors from the config must all be CellSensors; the channel depth is
 * the sum of their Lengths, and each cell's channels are written in child order. GridShape is
 * fixed at construction, so callers size their buffers from it.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Learning.Sensors.Grid
{
    public class GridSensor : Sensor
    {
        public const string Id = "GridSensor";

        public const string XLengthProperty = "XLength";
        public const string ZLengthProperty = "ZLength";

        /// <summary>
        /// Offset subtracted from each array index so the character sits at the middle of the
        /// window.
        /// </summary>
        private readonly Vec3Int _gridCenter;

        public override SensorSpec SensorSpec => SensorSpec.Grid(GridShape.XLength, GridShape.ZLength, GridShape.ChannelsLength);
        public GridSensorShape GridShape { get; }

        private readonly List<CellSensor> _cellSensors = new List<CellSensor>();

        public GridSensor(SensorConfig sensorConfig) : base(sensorConfig)
        {
            // XLength and ZLength are both required; a missing option throws.
            if (!sensorConfig.TryGetIntOption(XLengthProperty, out int xLength))
                throw new Exception("GridSensor requires 'XLength' property");

            if (!sensorConfig.TryGetIntOption(ZLengthProperty, out int zLength))
                throw new Exception("GridSensor requires 'ZLength' property");

            int channelLength = 0;
            // Child order here decides channel order in every cell, so reordering configs changes
            // the meaning of each channel.
            foreach (var subConfig in sensorConfig.ChildSensorConfigs)
            {
                var cellSensor = SensorRegistry.Instance.CreateSensor(subConfig) as CellSensor;
                if (cellSensor == null)
                    throw new Exception("GridSensor child is not 'CellSensor' or not set");

                channelLength += cellSensor.Length;
                _cellSensors.Add(cellSensor);
            }

            GridShape = new GridSensorShape(xLength, zLength, channelLength);
            // Integer division: XLength 5 gives center 2 and offsets -2 to 2; XLength 4 also gives
            // 2, so offsets run -2 to 1 and the window reaches one cell further on the negative
            // side.
            _gridCenter = new Vec3Int(GridShape.XLength / 2, 0, GridShape.ZLength / 2);
        }

        /// <summary>
        /// Fills xzdObservations[x, z, channel] for every cell of the window. Cell (x, z) is the
        /// offset (x, z) minus the center in the character's frame (X to its right, Z forward),
        /// and each child sensor writes its channels after those of the children before it.
        /// </summary>
        public void GetGridObservations(CharacterObject character, float[,,] xzdObservations)
        {
            for (var x = 0; x < GridShape.XLength; x++)
            {
                for (var z = 0; z < GridShape.ZLength; z++)
                {
                    var relativePosition = new Vec3Int(x, 0, z) - _gridCenter;
                    // The Y component of the turned position is dropped; cell sensors work on the
                    // XZ plane.
                    Vec2Int absolutePosition = character.Transform.GetAbsolutePosition(relativePosition).XZ;

                    var currentChannelIndex = 0;
                    foreach (var cellSensor in _cellSensors)
                    {
                        CopyCellObservations(character, cellSensor, absolutePosition, xzdObservations, x, z, currentChannelIndex);
                        // Example: children of Length 10 and 8 fill channels 0 to 9, then 10 to
                        // 17.
                        currentChannelIndex += cellSensor.Length;
                    }
                }
            }
        }

        /// <summary>
        /// Runs once per cell and per child, giving the child a scratch span on the stack so it
        /// never writes past its own channels.
        /// </summary>
        private static void CopyCellObservations(CharacterObject character, CellSensor cellSensor, Vec2Int absolutePosition, float[,,] xzdObservations, int x, int z, int currentChannelIndex)
        {
            Span<float> observations = stackalloc float[cellSensor.Length];
            cellSensor.GetObservations(character, absolutePosition, observations);
            for (var i = 0; i < cellSensor.Length; i++)
                xzdObservations[x, z, currentChannelIndex + i] = observations[i];
        }
    }
}
