/*
 * Round-trips grids through ToJson and FromJson and checks that the loaded grid is a new, working
 * copy. The link between a character and its held item must be rebuilt in both directions and
 * registered in the new grid, and floor heights, holes and ground material must survive.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.Character;
using Xunit;
using static BrivoRo.Animo.Objects.Character.CharacterObject;
using static TestWorld;

public class SerializationTests
{
    [Fact]
    public void JsonRoundTripKeepsHeldItemLinkedToItsHolder()
    {
        var grid = Flat();
        // Id 4 rather than the default 1 shows that ids are read back and not reassigned.
        var c = AddCharacter(grid, 3, 3, id: 4);
        var axe = Hold<AxeObject>(c);

        var loaded = VoxelGrid.FromJson(grid.ToJson());

        var loadedCharacter = loaded.GetCharacter(4);
        Assert.NotSame(c, loadedCharacter);
        Assert.Equal(new Vec2Int(3, 3), loadedCharacter.Cell);
        var loadedAxe = Assert.IsType<AxeObject>(loadedCharacter.HeldObject);
        Assert.Equal(axe.InstanceId, loadedAxe.InstanceId);
        Assert.Same(loadedCharacter, loadedAxe.Holder);
        // The loaded axe must be reachable by id through the new grid and must point at that grid,
        // not at the saved one.
        Assert.Same(loadedAxe, loaded.GetObjectById(axe.InstanceId));
        Assert.Same(loaded, loadedAxe.Grid);

        // the loaded grid steps: the axe can be dropped there
        Act(loadedCharacter, Actions.Grab);
        Assert.Same(loadedAxe, loaded.GetObjectAt<AxeObject>(new Vec2Int(3, 3)));
    }

    [Fact]
    public void JsonRoundTripKeepsTerrain()
    {
        // A 5 by 4 size would catch swapped axes; with these floor and water lines the ground
        // reads back as ShallowWater at (0, 0).
        var grid = VoxelGrid.CreateFlat(new Vec2Int(5, 4), floorLine: 1, waterLine: 1);
        grid.TrySetFloorHeightImmediateAt(new Vec2Int(1, 2), 4);
        // A null height leaves a hole, which must come back as null and not as 0.
        grid.TrySetFloorHeightImmediateAt(new Vec2Int(2, 3), null);

        var loaded = VoxelGrid.FromJson(grid.ToJson());

        Assert.Equal(new Vec2Int(5, 4), loaded.Size);
        Assert.Equal(4, loaded.GetFloorHeight(new Vec2Int(1, 2)));
        Assert.Null(loaded.GetFloorHeight(new Vec2Int(2, 3)));
        Assert.Equal(BrivoRo.Animo.Constants.GroundMaterials.ShallowWater, loaded.GetGroundMaterialAt(new Vec2Int(0, 0)));
    }
}
