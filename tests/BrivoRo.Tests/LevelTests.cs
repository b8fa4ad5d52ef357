/*
 * Loads scenes and checks level behaviour on the player loop. The main island opens from its data
 * and steps only while the overworld plays. A character is sent to a training cloud and woken
 * back. On a hand-built grid, a dog fetches a thrown ball while a kicked ball rolls down from a
 * raised block.
 */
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
    public void MainIslandOpensFromTheDataAndSteps()
    {
        var scene = Scene.Load().Open(PrefabLibrary.Instance.MainIsland);
        var level = scene.Level;
        Assert.Same(PrefabLibrary.Instance.MainIsland, scene.Overworld.CurrentIslandAsset);
        Assert.Same(PrefabLibrary.Instance.GetCharacterAsset(1), PrefabLibrary.Instance.IntroCharacter);
        Assert.Equal(LevelTypes.MainIsland, level.LevelType);
        // One behaviour per grid object, each positioned where the view maps that object's grid
        // position.
        Assert.Equal(level.Grid.Objects.Count(), level.Controller.ObjectBehaviours.Count);
        foreach (var behaviour in level.Controller.ObjectBehaviours)
            Assert.Equal(level.View.GridToWorldPosition(behaviour.GridObject.Position, GroundCoordinateTypes.Object), behaviour.transform.position);

        var steps = level.StepCount;
        // Three frames of 1 f add three steps, so each such frame advances the level by one step.
        scene.Frames(3, 1f);
        Assert.Equal(steps + 3, level.StepCount);
        scene.Overworld.Pause();
        // While paused the same three frames add none, leaving steps + 3; after Play two more
        // frames give steps + 5.
        scene.Frames(3, 1f);
        Assert.Equal(steps + 3, level.StepCount);
        scene.Overworld.Play();
        scene.Frames(2, 1f);
        Assert.Equal(steps + 5, level.StepCount);
    }

    [Fact]
    public void AnimoTravelsToACloudAndWakesBack()
    {
        var scene = Scene.Load();
        var manager = scene.LevelManager;
        manager.OpenWorldMap();
        // The map-enter animation event is raised by hand so the switch to the world map
        // completes.
        manager.Anim_OnMapEnter();
        scene.Frames(1);
        Assert.Equal(LevelManagerModes.WorldMap, manager.Mode);
        Assert.False(scene.Overworld.IsOpen);

        // Cloud 0 is opened and its enter event raised; its grid size is the library's cloud level
        // size taken as XZ.
        manager.OpenCloud(0);
        manager.Anim_OnCloudEnter();
        scene.Frames(1);
        var cloud = scene.Level;
        Assert.Same(scene.TrainingCloud.CloudLevels[0].Level, cloud);
        Assert.Equal(PrefabLibrary.Instance.CloudLevelSize.ToAnimo().XZ, cloud.Grid.Size);

        scene.PickCharacter(1);
        // Placing character 1 on the cloud records cloud index 0 as the second item of its
        // location.
        Assert.True(scene.Click(cloud, new Vec2Int(4, 4)));
        Assert.Equal(0, manager.GetAgentLocation(1).Item2);

        manager.OpenOverworld(PrefabLibrary.Instance.MainIsland);
        manager.Anim_OnOverworldEnter();
        scene.Frames(1);
        Assert.Equal(LevelManagerModes.Overworld, manager.Mode);
        Assert.True(scene.Overworld.IsOpen);
        // Waking the character from the overworld clears that cloud index to null.
        manager.WakeUpCharacter(1);
        scene.Frames(1);
        Assert.Null(manager.GetAgentLocation(1).Item2);
    }

    /// <summary>The behaviours animate every result on the player loop; the engine's part is the drop-delay animation event.</summary>
    [Fact]
    public void DogFetchesAThrownBallAndABallRollsDownAStep()
    {
        var scene = Scene.Load().Open(PrefabLibrary.Instance.MainIsland);
        // A 9 by 9 flat grid whose cells with x 0 to 2 and z 6 to 8 are raised to height 2, giving
        // a step down at x = 3.
        var grid = VoxelGrid.CreateFlat(new Vec2Int(9, 9));
        for (var x = 0; x < 3; x++)
            for (var z = 6; z < 9; z++)
                grid.TrySetFloorHeightImmediateAt(new Vec2Int(x, z), 2);
        // Adds a heuristic-forced character, with its number as both constructor arguments, at a
        // cell and turns it to face the given direction.
        CharacterObject Add(int id, int x, int z, Directions direction)
        {
            var character = new CharacterObject(id, id) { ForceHeuristicBehaviour = true };
            Assert.True(character.TryAddToGridImmediate(grid, new Vec2Int(x, z), false));
            character.TryRotateImmediate(direction);
            return character;
        }
        var thrower = Add(1, 4, 1, Directions.Forward);
        var kicker = Add(2, 1, 7, Directions.Right);
        // The thrown ball shares the thrower's cell; the kicked ball lies one cell right of the
        // kicker, still on the raised block.
        var thrown = grid.PlaceOnImmediate<BallObject>(new Vec2Int(4, 1));
        var kicked = grid.PlaceOnImmediate<BallObject>(new Vec2Int(2, 7));
        var dog = grid.PlaceOnImmediate<DogObject>(new Vec2Int(6, 4));
        // SetGrid puts the hand-built grid into the open level, which then has a behaviour of the
        // expected type for the dog and the ball.
        scene.Level.SetGrid(grid);
        var dogBehaviour = Assert.IsType<DogObjectBehaviour>(scene.Level.Controller.GetObjectBehaviour(dog));
        Assert.IsType<BallObjectBehaviour>(scene.Level.Controller.GetObjectBehaviour(kicked));

        // One step is five 0.1 frames, then the drop-delay animation event ended on every
        // character and on the dog, then five more frames.
        void Step()
        {
            scene.Frames(5, 0.1f);
            foreach (var character in scene.Level.Controller.Characters)
                character.Animation.EndDropDelay();
            dogBehaviour.Animation.EndDropDelay();
            scene.Frames(5, 0.1f);
        }
        // The thrower grabs first; in the next step it throws while the kicker kicks.
        thrower.NextAction = Actions.Grab;
        Step();
        thrower.NextAction = kicker.NextAction = Actions.Use;
        Step();
        // The roll's path includes a descent point as the ball comes off the step, and it comes to
        // rest at (5, 1, 7).
        Assert.Contains(kicked.FindIssuedIntent<BallRollIntent>().Path, point => point.PathPointType == ProjectileIntent.PathPointTypes.Descent);
        Assert.Equal(new Vec3Int(5, 1, 7), kicked.Position);

        var fetched = false;
        // Up to 12 steps run until the dog has held the ball and then let it go.
        for (var i = 0; i < 12 && (!fetched || thrown.Holder != null); i++)
        {
            Step();
            fetched |= thrown.Holder == dog;
        }
        Assert.True(fetched);
        Assert.Null(thrown.Holder);
        // The returned ball lies within BallReturnMaxDistance of the thrower.
        Assert.True(thrown.Cell.DistanceTo(thrower.Cell) <= DogObject.BallReturnMaxDistance);
    }
}
