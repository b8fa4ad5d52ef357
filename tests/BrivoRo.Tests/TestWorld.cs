using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using Xunit;
using static BrivoRo.Animo.Objects.Character.CharacterObject;

// The core keeps static state (intent pools, the walk resolver's cost table, one Random), as the
// game steps grids on one thread; so do the tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Builds grids the way the game does and steps them.</summary>
internal static class TestWorld
{
    /// <summary>The core logs and swallows exceptions from intents; make them fail the test.</summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void FailOnCoreErrors() => BrivoRo.Animo.Tools.AnimoLogger.RegisterLogger((message, type) =>
    {
        if (type >= BrivoRo.Animo.Tools.AnimoLogger.LogType.Error)
            throw new System.InvalidOperationException($"Core logged {type}: {message}");
    });

    public static VoxelGrid Flat(int size = 7) => VoxelGrid.CreateFlat(new Vec2Int(size, size));

    public static CharacterObject AddCharacter(VoxelGrid grid, int x, int z, int id = 1)
    {
        var character = new CharacterObject(id, 0);
        Assert.True(character.TryAddToGridImmediate(grid, new Vec2Int(x, z), false));
        return character;
    }

    public static T Place<T>(VoxelGrid grid, int x, int z) where T : GridObject
    {
        var obj = grid.PlaceOnImmediate<T>(new Vec2Int(x, z));
        Assert.NotNull(obj);
        return obj;
    }

    public static void Act(CharacterObject character, Actions action)
    {
        character.NextAction = action;
        character.Grid.SimulationRunner.Simulate();
    }

    /// <summary>Puts a new item under the character and lets it grab it.</summary>
    public static T Hold<T>(CharacterObject character) where T : HoldableObject
    {
        var item = Place<T>(character.Grid, character.Cell.X, character.Cell.Z);
        Act(character, Actions.Grab);
        Assert.Same(item, character.HeldObject);
        return item;
    }
}
