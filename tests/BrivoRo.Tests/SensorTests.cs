/*
 * Checks that sensors built by SensorRegistry from configs fill buffers of exactly the size their
 * SensorSpec reports, and that the ball shows up in the expected slot. Vector sensors write into a
 * flat float array, the grid sensor into an X by Z by channel array centred on the character, and
 * the attention sensor into one row per perceived object. Every test starts from a character at
 * (3, 3) facing +z with a ball at (3, 6).
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Learning.Sensors;
using BrivoRo.Animo.Learning.Sensors.Attention;
using BrivoRo.Animo.Learning.Sensors.Grid;
using BrivoRo.Animo.Learning.Sensors.Vector;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.Character;
using Xunit;
using static TestWorld;

/// <summary>
/// Sensors built from configs as 002 writes them, read the way AnimoAgent.WriteObservation reads
/// them. A ball lies three cells ahead of the character.
/// </summary>
public class SensorTests
{
    /// <summary>
    /// 12 + 12 + 8 + 1 = 33, the index of that channel among the 70 channels of one cell.
    /// </summary>
    private const int HoldableChannel = 12 + 12 + 8 + 1; // terrain, actor, medium, then "is holdable" of the floor object

    /// <summary>
    /// Five per-cell child sensors whose channels together make up the 70 per cell asserted below.
    /// </summary>
    private static List<SensorConfig> CellSensors() => new()
    {
        new SensorConfig { SensorId = "TerrainAtCellSensor" },
        new SensorConfig { SensorId = "ActorAtCellSensor" },
        new SensorConfig { SensorId = "MediumAtCellSensor" },
        new SensorConfig { SensorId = "ObjectOnFloorAtCellSensor", ["SensesRegularObjectGroups"] = true, ["SensorObservationEncoding"] = 1 },
        new SensorConfig { SensorId = "HeldObjectAtCellSensor", ["SensorObservationEncoding"] = 1 },
    };

    private static CharacterObject CharacterWithBallAhead()
    {
        var grid = Flat();
        Place<BallObject>(grid, 3, 6);
        return AddCharacter(grid, 3, 3);
    }

    [Fact]
    public void DefaultVectorSensorsFillTheirSpecLength()
    {
        var c = CharacterWithBallAhead();
        var obs = new List<float[]>();
        foreach (var config in SensorRegistry.GetDefaultSensorConfigs(TypeIds.Ball, TypeIds.Crystal))
        {
            // The cast throws if a default config builds anything but a vector sensor.
            var sensor = (VectorSensor)SensorRegistry.Instance.CreateSensor(config);
            obs.Add(new float[sensor.SensorSpec.VectorLength]);
            // obs[^1] is the array just added, sized from the sensor's own spec.
            sensor.GetObservations(c, obs[^1]);
        }

        // The ball three cells away shows up as 0.3 in the third value.
        Assert.Equal(new[] { 0f, 1f, 0.3f, 0f }, obs[0]); // compass to the ball
        Assert.Equal(new float[4], obs[1]); // no crystal
        Assert.Equal(7 * 7 * 70, obs[2].Length);
        // The third sensor flattens a 7 by 7 window by x, then z, then channel, so window x 3, z 6
        // is 3 * 7 * 70 + 6 * 70 + 33 = 1923. With the character at the window centre (3, 3), z 6
        // is three cells ahead, where the ball lies.
        Assert.Equal(1, obs[2][HoldableChannel + 6 * 70 + 3 * 7 * 70]); // window cell x 3, z 6
    }

    [Fact]
    public void GridSensorFillsItsSpecShapeAroundTheCharacter()
    {
        var c = CharacterWithBallAhead();
        var sensor = (GridSensor)SensorRegistry.Instance.CreateSensor(new SensorConfig
        {
            SensorId = "GridSensor", ["XLength"] = 15, ["ZLength"] = 15, ChildSensorConfigs = CellSensors(),
        });
        var shape = sensor.SensorSpec.GridShape;
        Assert.Equal((15, 15, 70), (shape.XLength, shape.ZLength, shape.ChannelsLength));

        var obs = new float[shape.XLength, shape.ZLength, shape.ChannelsLength];
        sensor.GetGridObservations(c, obs);

        // In a 15 by 15 window the character sits at [7, 7], so the ball three cells ahead is at
        // [7, 10].
        Assert.Equal(1, obs[7, 10, HoldableChannel]);
        // Window cell [0, 0] maps to world cell (-4, -4), outside the 7 by 7 grid, while [7, 7] is
        // the character's own cell.
        Assert.Equal(1, obs[0, 0, 0]); // off the grid counts as forbidden
        Assert.Equal(0, obs[7, 7, 0]);
    }

    [Fact]
    public void AttentionSensorFillsOneRowPerPerceivedObject()
    {
        var c = CharacterWithBallAhead();
        var sensor = (AttentionSensor)SensorRegistry.Instance.CreateSensor(new SensorConfig
        {
            SensorId = "AttentionSensor", ["MaxNumEntities"] = 10,
            ChildSensorConfigs = { new SensorConfig { SensorId = "ObjectTypeAndLocationAttentionSensor", ["SensorObservationEncoding"] = 1 } },
        });
        var shape = sensor.SensorSpec.AttentionShape;
        // Each row holds 17 + 2 + 1 + 10 = 30 values.
        Assert.Equal((10, 17 + 2 + 1 + 10), (shape.MaxNumObjects, shape.NumValuesPerObject));

        var obs = new float[shape.MaxNumObjects, shape.NumValuesPerObject];
        sensor.GetAttentionObservations(c, obs);

        Assert.Equal(1, obs[0, 1]); // the ball is holdable
        // Index 25 lies in the last ten values, which start at 20; the third argument compares to
        // five decimal places.
        Assert.Equal(0.3f, obs[0, 20 + 5], 5); // and three cells away
        // A zero holdable flag in row 1 shows no second holdable object was written.
        Assert.Equal(0, obs[1, 1]);
    }
}
