/*
 * Describes a sensor's output as a kind (vector, attention or grid) plus a three-part shape, and
 * serializes only those two fields to JSON through opt-in members. Factory methods fill the shape
 * in a fixed layout per kind, and the typed accessors read it back, throwing when the kind does
 * not match.
 */
using Newtonsoft.Json;
using System;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Learning.Sensors
{

    [JsonObject(MemberSerialization.OptIn)]
    public struct SensorSpec
    {
        [JsonProperty] public Vec3Int Shape { get; set; }
        [JsonProperty] public SensorTypes SensorType { get; set; }

        public static SensorSpec Vector(int length)
        {
            // Vector length sits in X; Y and Z stay 0.
            return new SensorSpec { Shape = new Vec3Int(length, 0, 0), SensorType = SensorTypes.Vector };
        }

        public static SensorSpec Attention(int maxNumObjects, int numValuesPerObject)
        {
            // X holds the object count, Y the values per object, and Z stays 0.
            return new SensorSpec
            {
                Shape = new Vec3Int(maxNumObjects, numValuesPerObject, 0),
                SensorType = SensorTypes.Attention
            };
        }

        /// <summary>
        /// GridSensor passes XLength, ZLength and channels, so for grids Shape.Y holds the Z
        /// extent, not a height.
        /// </summary>
        public static SensorSpec Grid(int width, int height, int depth)
        {
            return new SensorSpec { Shape = new Vec3Int(width, height, depth), SensorType = SensorTypes.Grid };
        }

        /// <summary>
        /// Called by the offset overloads in CellSensor and VectorSensor, so only vector specs may
        /// use them.
        /// </summary>
        public int VectorLength => SensorType == SensorTypes.Vector ? Shape.X : throw new Exception("Requested vector length from non-vector sensor");

        public AttentionSensorShape AttentionShape => SensorType == SensorTypes.Attention ? new AttentionSensorShape(Shape.X, Shape.Y) : throw new Exception("Requested object attention shape from non object attention sensor");
        public GridSensorShape GridShape => SensorType == SensorTypes.Grid ? new GridSensorShape(Shape.X, Shape.Y, Shape.Z) : throw new Exception("Requested grid shape from non-grid sensor");
    }
    /// <summary>
    /// Plain value holder read by GridSensor and FlattenedGridSensor to size loops and buffers.
    /// </summary>
    public struct GridSensorShape
    {
        public readonly int XLength;
        public readonly int ZLength;
        public readonly int ChannelsLength;
        public GridSensorShape(int xLength, int zLength, int channelsLength)
        {
            XLength = xLength;
            ZLength = zLength;
            ChannelsLength = channelsLength;
        }
    }
    public struct AttentionSensorShape
    {
        public readonly int MaxNumObjects;
        public readonly int NumValuesPerObject;
        public AttentionSensorShape(int maxNumObjects, int numValuesPerObject)
        {
            MaxNumObjects = maxNumObjects;
            NumValuesPerObject = numValuesPerObject;
        }
    }
}
