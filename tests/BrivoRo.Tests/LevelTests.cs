using System.Linq;
using BrivoRo.Animo;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Dog;
using Xunit;
using static BrivoRo.Animo.Objects.Character.CharacterObject;

public class LevelTests
{
    [Fact]
    public void IslandOpensFromTheData()
    {
        var scene = Scene.Load();
        var level = scene.Level;
        Assert.NotNull(level);
        Assert.Equal(level.Grid.Objects.Count(), level.Controller.ObjectBehaviours.Count);
        scene.Frames(3, 1f);
        Assert.True(level.StepCount >= 2);
    }

    /// <summary>The behaviours animate every result on the player loop; the engine's part is the drop-delay animation event.</summary>
    [Fact]
    public void DogFetchesAThrownBallAndABallRollsDownAStep()
    {
        var scene = Scene.Load();
        var grid = VoxelGrid.CreateFlat(new Vec2Int(9, 9));
        for (var x = 0; x < 3; x++)
            for (var z = 6; z < 9; z++)
                grid.TrySetFloorHeightImmediateAt(new Vec2Int(x, z), 2);
        CharacterObject Add(int id, int x, int z, Directions direction)
        {
            var character = new CharacterObject(id, id) { ForceHeuristicBehaviour = true };
            Assert.True(character.TryAddToGridImmediate(grid, new Vec2Int(x, z), false));
            character.TryRotateImmediate(direction);
            return character;
        }
        var thrower = Add(1, 4, 1, Directions.Forward);
        var kicker = Add(2, 1, 7, Directions.Right);
        var thrown = grid.PlaceOnImmediate<BallObject>(new Vec2Int(4, 1));
        var kicked = grid.PlaceOnImmediate<BallObject>(new Vec2Int(2, 7));
        var dog = grid.PlaceOnImmediate<DogObject>(new Vec2Int(6, 4));
        scene.Level.SetGrid(grid);
        var dogBehaviour = Assert.IsType<DogObjectBehaviour>(scene.Level.Controller.GetObjectBehaviour(dog));
        Assert.IsType<BallObjectBehaviour>(scene.Level.Controller.GetObjectBehaviour(kicked));

        void Step()
        {
            scene.Frames(5, 0.1f);
            foreach (var character in scene.Level.Controller.Characters)
                character.Animation.EndDropDelay();
            dogBehaviour.Animation.EndDropDelay();
            scene.Frames(5, 0.1f);
        }
        thrower.NextAction = Actions.Grab;
        Step();
        thrower.NextAction = kicker.NextAction = Actions.Use;
        Step();
        Assert.Contains(kicked.FindIssuedIntent<BallRollIntent>().Path, point => point.PathPointType == ProjectileIntent.PathPointTypes.Descent);
        Assert.Equal(new Vec3Int(5, 1, 7), kicked.Position);

        var fetched = false;
        for (var i = 0; i < 12 && (!fetched || thrown.Holder != null); i++)
        {
            Step();
            fetched |= thrown.Holder == dog;
        }
        Assert.True(fetched);
        Assert.Null(thrown.Holder);
        Assert.True(thrown.Cell.DistanceTo(thrower.Cell) <= DogObject.BallReturnMaxDistance);
    }
}
