/*
 * Steps small flat grids one action at a time through TestWorld and checks the simulation's rules:
 * walking and turning, holding, throwing and catching, tools acting on the cell in front, objects
 * that grow or transform, and how blocked or contested walks resolve. Most tests set one
 * NextAction and run one Simulate. Tests with several actors set every action first, so that a
 * single step resolves them together. Facing Forward moves along +z and Right along +x, which
 * fixes the cells asserted throughout.
 */
using System.Linq;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.Fire;
using BrivoRo.Animo.Objects.Flamethrower;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.Bat;
using BrivoRo.Animo.Objects.Dog;
using BrivoRo.Animo.Objects.Flower;
using BrivoRo.Animo.Objects.FlowerSeed;
using BrivoRo.Animo.Objects.FlowerSprout;
using BrivoRo.Animo.Objects.LargeSnowball;
using BrivoRo.Animo.Objects.Obstacle;
using BrivoRo.Animo.Objects.Shovel;
using BrivoRo.Animo.Objects.SnowPal;
using BrivoRo.Animo.Objects.WaterGun;
using Xunit;
using static BrivoRo.Animo.Objects.Character.CharacterObject;
using static TestWorld;

public class SimulationTests
{
    [Fact]
    public void CharacterWalksForwardAndTurns()
    {
        var grid = Flat();
        var c = AddCharacter(grid, 3, 3);

        Act(c, Actions.Forward);
        // A new character faces Forward, and Forward moves along +z: (3, 3) to (3, 4).
        Assert.Equal(new Vec2Int(3, 4), c.Cell);
        Act(c, Actions.TurnRight);
        Assert.Equal(Directions.Right, c.Direction);
        Act(c, Actions.Forward);
        Assert.Equal(new Vec2Int(4, 4), c.Cell);
        // From Right, TurnAround gives Left, and TurnLeft then gives Back, all without moving.
        Act(c, Actions.TurnAround);
        Assert.Equal(Directions.Left, c.Direction);
        Act(c, Actions.TurnLeft);
        Assert.Equal(Directions.Back, c.Direction);
        Assert.Equal(new Vec2Int(4, 4), c.Cell);
    }

    [Fact]
    public void GrabbedBallIsThrownFiveCellsAhead()
    {
        // Size 10 keeps the landing cell (2, 6), five ahead of (2, 1), on the grid.
        var grid = Flat(10);
        var c = AddCharacter(grid, 2, 1);
        var ball = Hold<BallObject>(c);
        // A held ball stays off the grid until it is thrown.
        Assert.False(ball.IsOnGrid);

        Act(c, Actions.Use);

        Assert.Null(c.HeldObject);
        Assert.True(ball.IsOnGrid);
        Assert.Equal(new Vec2Int(2, 6), ball.Cell);
    }

    [Fact]
    public void ThrownBallIsCaughtByCharacterFacingIt()
    {
        var grid = Flat(10);
        var thrower = AddCharacter(grid, 2, 1, id: 1);
        var catcher = AddCharacter(grid, 2, 5, id: 2);
        // The catcher is turned Back to face the thrower four cells away, inside the five-cell
        // flight, so it catches the ball before it lands.
        catcher.TryRotateImmediate(Directions.Back);
        var ball = Hold<BallObject>(thrower);

        Act(thrower, Actions.Use);

        Assert.Same(ball, catcher.HeldObject);
        Assert.False(ball.IsOnGrid);
    }

    [Fact]
    public void GrabWhileHoldingDropsItemOnTheCell()
    {
        var grid = Flat();
        var c = AddCharacter(grid, 3, 3);
        var axe = Hold<AxeObject>(c);

        // Grab while holding drops the axe on the character's own cell.
        Act(c, Actions.Grab);

        Assert.Null(c.HeldObject);
        Assert.Null(axe.Holder);
        Assert.Same(axe, grid.GetObjectAt<AxeObject>(c.Cell));
    }

    [Fact]
    public void UsingLargeSnowballPushesItAway()
    {
        var grid = Flat();
        var c = AddCharacter(grid, 3, 3);
        var snowball = Place<LargeSnowballObject>(grid, 3, 4);

        // Use moves the large snowball in front by one cell, from (3, 4) to (3, 5), while the
        // character stays.
        Act(c, Actions.Use);

        Assert.Equal(new Vec2Int(3, 5), snowball.Cell);
        Assert.Equal(new Vec2Int(3, 3), c.Cell);
    }

    [Fact]
    public void SnowballPushedOntoAnotherBecomesSnowPal()
    {
        var grid = Flat();
        var c = AddCharacter(grid, 3, 3);
        var first = Place<LargeSnowballObject>(grid, 3, 4);
        var second = Place<LargeSnowballObject>(grid, 3, 5);

        // The first snowball is pushed into the second; both go, and a snow pal appears on the
        // second one's cell.
        Act(c, Actions.Use);

        Assert.True(first.WasDestroyedOrTransformed);
        Assert.True(second.WasDestroyedOrTransformed);
        Assert.NotNull(grid.GetObjectAt<SnowPalObject>(new Vec2Int(3, 5)));
    }

    [Fact]
    public void AxeSlashStunsCharacterInFrontWhichThenCannotAct()
    {
        var grid = Flat();
        var attacker = AddCharacter(grid, 3, 3, id: 1);
        var victim = AddCharacter(grid, 3, 4, id: 2);
        Hold<AxeObject>(attacker);

        Act(attacker, Actions.Use);
        Assert.True(victim.IsStunned);

        // A stunned character's Forward neither moves it nor leaves a main intent.
        Act(victim, Actions.Forward);
        Assert.Equal(new Vec2Int(3, 4), victim.Cell);
        Assert.Null(victim.MainIntent);
    }

    [Fact]
    public void ShovelDigsFrontBlockDownToGroundOnly()
    {
        var grid = Flat();
        var c = AddCharacter(grid, 3, 3);
        var shovel = Hold<ShovelObject>(c);
        var front = new Vec2Int(3, 4);

        // The first use digs the front cell from height 1 to 0 and records the destroyed block at
        // y 1. The second empties the cell to null, and a third leaves it empty.
        Act(c, Actions.Use);
        Assert.Equal(0, grid.GetFloorHeight(front));
        Assert.Equal(front.WithY(1), shovel.DestroyedBlockPosition);
        Act(c, Actions.Use);
        Assert.Null(grid.GetFloorHeight(front));
        Act(c, Actions.Use);
        Assert.Null(grid.GetFloorHeight(front));
    }

    [Fact]
    public void FlamethrowerFireIsPutOutByWaterGun()
    {
        var grid = Flat();
        var c = AddCharacter(grid, 3, 3);
        var flamethrower = Hold<FlamethrowerObject>(c);

        // The flamethrower sets the cell in front, (3, 4), on fire.
        Act(c, Actions.Use);
        var fire = grid.GetObjectAt<FireObject>(new Vec2Int(3, 4));
        Assert.NotNull(fire);

        Hold<WaterGunObject>(c); // a swap: the flamethrower is left on the cell
        Assert.Same(flamethrower, grid.GetObjectAt<FlamethrowerObject>(c.Cell));
        // The water gun then puts that fire out.
        Act(c, Actions.Use);
        Assert.True(fire.WasDestroyedOrTransformed);
        Assert.Null(grid.GetObjectAt<FireObject>(new Vec2Int(3, 4)));
    }

    [Fact]
    public void FlowerIsGivenToAFacingCharacterThatHasNoneLikeIt()
    {
        var grid = Flat();
        var giver = AddCharacter(grid, 3, 3);
        var receiver = AddCharacter(grid, 3, 4, 2);
        // The receiver starts facing Forward, away from the giver, so it turns around to face it.
        Act(receiver, Actions.TurnAround);
        var flower = Hold<FlowerObject>(giver);

        Act(giver, Actions.Use);
        Assert.Same(flower, receiver.HeldObject);
        Assert.True(giver.FindCausedIntent<GiftIntent>(grid).DidSucceed);

        var second = Hold<FlowerObject>(giver);
        // The receiver already holds a flower, so the second gift fails and the giver keeps it.
        Act(giver, Actions.Use);
        Assert.Same(second, giver.HeldObject);
        Assert.False(giver.FindCausedIntent<GiftIntent>(grid).DidSucceed);
    }

    [Fact]
    public void SeedIsPlantedAndWateredSproutBecomesFlower()
    {
        var grid = Flat();
        var c = AddCharacter(grid, 3, 3);
        var seed = Hold<FlowerSeedObject>(c);
        var front = new Vec2Int(3, 4);

        // Use plants the seed in the front cell, leaving the hands empty and turning the seed into
        // a sprout.
        Act(c, Actions.Use);
        Assert.Null(c.HeldObject);
        Assert.True(seed.WasDestroyedOrTransformed);
        Assert.True(seed.WasPlanted);
        var sprout = grid.GetObjectAt<FlowerSproutObject>(front);
        Assert.NotNull(sprout);

        Hold<WaterGunObject>(c);
        // Watering the sprout turns it into a flower on the same cell.
        Act(c, Actions.Use);
        Assert.True(sprout.WasDestroyedOrTransformed);
        Assert.NotNull(grid.GetObjectAt<FlowerObject>(front));
    }

    [Theory]
    [InlineData("edge")]
    [InlineData("cliff")]
    [InlineData("occupier")]
    public void BlockedWalkFailsAndCharacterStays(string blocker)
    {
        var grid = Flat();
        // For "edge" the character starts at z 6, the last row of a 7-cell grid, so its front cell
        // (3, 7) is off the grid.
        var c = AddCharacter(grid, 3, blocker == "edge" ? 6 : 3);
        var front = c.Transform.FrontCell;
        // For "cliff" the front floor is raised to height 3.
        if (blocker == "cliff") Assert.True(grid.TrySetFloorHeightImmediateAt(front, 3));
        if (blocker == "occupier") Place<ObstacleObject>(grid, front.X, front.Z);
        // Position, not just Cell, is compared, so no partial move may remain.
        var start = c.Position;

        Act(c, Actions.Forward);

        Assert.True(c.DidWalkFail);
        Assert.Equal(start, c.Position);
    }

    [Fact]
    public void WalksIntoSameCellCancelButAQueueFollowsItsLeader()
    {
        var grid = Flat();
        var a = AddCharacter(grid, 3, 2, id: 1);
        var b = AddCharacter(grid, 3, 4, id: 2);
        // a at (3, 2) faces +z and b at (3, 4) faces Back, so both target (3, 3) in the same step
        // and both walks are cancelled.
        b.TryRotateImmediate(Directions.Back);
        a.NextAction = b.NextAction = Actions.Forward;
        grid.SimulationRunner.Simulate();
        Assert.Equal(new Vec2Int(3, 2), a.Cell);
        Assert.Equal(new Vec2Int(3, 4), b.Cell);

        // Now a stands behind b and both face +z: b leaves (3, 4) as a enters it, so the queue
        // moves as one.
        a.TryMoveImmediate(new Vec2Int(3, 3));
        b.TryRotateImmediate(Directions.Forward);
        a.NextAction = b.NextAction = Actions.Forward;
        grid.SimulationRunner.Simulate();
        Assert.Equal(new Vec2Int(3, 4), a.Cell);
        Assert.Equal(new Vec2Int(3, 5), b.Cell);
    }

    [Fact]
    public void CharacterInDeepWaterKeepsItsActionPending()
    {
        var grid = VoxelGrid.CreateFlat(new Vec2Int(7, 7), floorLine: 1, waterLine: 1);
        var c = AddCharacter(grid, 3, 3);
        // Lowering (3, 4) to 0 under a water line of 1 makes it deep water.
        Assert.True(grid.TrySetFloorHeightImmediateAt(new Vec2Int(3, 4), 0));

        Act(c, Actions.Forward);
        Assert.True(c.IsInDeepWater);

        // In deep water the next Forward starts no intent and stays pending in NextAction.
        Act(c, Actions.Forward);
        Assert.Equal(new Vec2Int(3, 4), c.Cell);
        Assert.Null(c.MainIntent);
        Assert.Equal(Actions.Forward, c.NextAction);
    }

    [Fact]
    public void CanPlaceRefusesSharedOrMissingCells()
    {
        var grid = Flat();
        var c = AddCharacter(grid, 3, 3);
        // From here on a ball shares the character's cell.
        Place<BallObject>(grid, 3, 3);

        // Neither an obstacle nor a second ball fits that cell, and x 7 lies past the last index,
        // 6.
        Assert.Null(grid.PlaceOnImmediate<ObstacleObject>(c.Cell));
        Assert.Null(grid.PlaceOnImmediate<BallObject>(c.Cell));
        Assert.False(grid.CanPlace(TypeIds.Ball, new Vec2Int(7, 3)));
        // A large snowball may be placed on a cell that holds one, the same stacking that makes a
        // snow pal.
        Assert.True(grid.CanPlace(TypeIds.LargeSnowball, Place<LargeSnowballObject>(grid, 1, 1).Cell));
    }

    [Fact]
    public void SlashingADogLeavesTheStepWhole()
    {
        var grid = Flat();
        var c = AddCharacter(grid, 3, 3);
        Hold<AxeObject>(c);
        var dog = Place<DogObject>(grid, 3, 4);
        // The dog's first action is Wait, so it is still in front when the slash lands.
        dog.firstActionOverride = DogObject.Actions.Wait;

        // TestWorld turns any logged core error into an exception, so the step must also complete
        // without one.
        Act(c, Actions.Use);

        Assert.True(dog.WasDestroyedOrTransformed);
    }

    [Fact]
    public void ThirdSmackBreaksSnowPalIntoSnowballs()
    {
        var grid = Flat();
        var c = AddCharacter(grid, 3, 3);
        Hold<BatObject>(c);
        var snowPal = Place<SnowPalObject>(grid, 3, 4);
        // One hit short of MaxHits, so this smack is the last one.
        snowPal.HitCount = SnowPalObject.MaxHits - 1;

        Act(c, Actions.Use);

        Assert.True(snowPal.WasDestroyedOrTransformed);
        // The broken snow pal leaves exactly two large snowballs.
        Assert.Equal(2, grid.ObjectsOnGrid.OfType<LargeSnowballObject>().Count());
    }

    [Fact]
    public void AttackingSnowPalHeadsForTheCharacterInReach()
    {
        // Size 16 lets one character sit far away at (14, 14) while the other is near the snow
        // pal, at (4, 5).
        var grid = Flat(16);
        AddCharacter(grid, 14, 14);
        AddCharacter(grid, 4, 5, 2);
        var snowPal = Place<SnowPalObject>(grid, 2, 2);
        snowPal.State = SnowPalObject.States.Attack;

        // After two steps the snow pal must hold something and still be in Attack.
        grid.SimulationRunner.Simulate();
        grid.SimulationRunner.Simulate();

        Assert.NotNull(snowPal.HeldObject);
        Assert.Equal(SnowPalObject.States.Attack, snowPal.State);
    }

    [Fact]
    public void TiredSnowPalLeavesAnOccupiedCellToNap()
    {
        var grid = Flat();
        var ball = Place<BallObject>(grid, 3, 3);
        // The snow pal starts on the ball's cell, so it has to move off before it naps.
        var snowPal = Place<SnowPalObject>(grid, 3, 3);
        snowPal.State = SnowPalObject.States.TiredSleep;

        // Up to four steps, stopping as soon as it sleeps.
        for (var i = 0; i < 4 && !snowPal.IsSleeping; i++)
            grid.SimulationRunner.Simulate();

        Assert.True(snowPal.IsSleeping);
        Assert.NotEqual(ball.Cell, snowPal.Cell);
    }
}
