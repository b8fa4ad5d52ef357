/*
 * On a flat grid, a character forced onto the ChopTreesWithAxe heuristic must get past a row of
 * three obstacles to reach the axe, hold it and destroy the sprout.
 */
using BrivoRo.Animo.HeuristicAI;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.Obstacle;
using BrivoRo.Animo.Objects.TreeSprout;
using Xunit;
using static TestWorld;

public class HeuristicTests
{
    [Fact]
    public void TreeChopperFetchesAxeAroundWallAndChopsSprout()
    {
        var grid = Flat(8);
        var c = AddCharacter(grid, 1, 1);
        for (var x = 0; x < 3; x++) Place<ObstacleObject>(grid, x, 3);
        var axe = Place<AxeObject>(grid, 1, 5);
        var sprout = Place<TreeSproutObject>(grid, 6, 2);
        c.ForceHeuristicBehaviour = true;
        c.HeuristicBehaviour = HeuristicBehaviours.ChopTreesWithAxe;
        c.NextAction = null;

        // Stops early once the sprout is gone; 40 simulation steps are the limit.
        for (var step = 0; step < 40 && !sprout.WasDestroyedOrTransformed; step++)
            grid.SimulationRunner.Simulate();

        Assert.Same(axe, c.HeldObject);
        Assert.True(sprout.WasDestroyedOrTransformed);
    }
}
