using System.Collections.Generic;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.DestructibleProp;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Rewards;
using Xunit;
using static BrivoRo.Animo.Objects.Character.CharacterObject;
using static TestWorld;

public class RewardTests
{
    private static RewardEvaluator Observe(BrivoRo.Animo.VoxelGrid grid, int characterId, RewardFunction function)
    {
        var evaluator = new RewardEvaluator(characterId, new List<RewardFunction> { function });
        grid.SimulationRunner.observers.Add(evaluator);
        return evaluator;
    }

    private static float StepReward(RewardEvaluator evaluator, BrivoRo.Animo.Objects.Character.CharacterObject c, Actions action)
    {
        evaluator.ClearExecutionCounts();
        Act(c, action);
        return evaluator.GetTotalRewardThisStep();
    }

    [Fact]
    public void CollectingCrystalPaysTheRewardAmount()
    {
        var grid = Flat();
        var c = AddCharacter(grid, 3, 3);
        Place<CrystalObject>(grid, 3, 4);
        var function = new RewardFunction
        {
            RewardAmount = RewardAmounts.BigPos,
            Reward = RewardRegistry.Instance.Get("CrystalRewards").Get("Collect"),
        };
        var evaluator = Observe(grid, c.CharacterId, function);

        Assert.Equal(0, StepReward(evaluator, c, Actions.Wait));
        Assert.Equal(5, StepReward(evaluator, c, Actions.Forward));
    }

    [Fact]
    public void TargetedRewardNeedsItsTargetAndChecksIt()
    {
        var grid = Flat();
        var c = AddCharacter(grid, 3, 3);
        Place<BallObject>(grid, 3, 6);
        var function = new RewardFunction
        {
            RewardAmount = RewardAmounts.Neg,
            Reward = RewardRegistry.Instance.Get("MovementRewards").Get("MoveTowards"),
        };
        var evaluator = Observe(grid, c.CharacterId, function);

        Assert.False(function.IsValid);
        Assert.Equal(0, StepReward(evaluator, c, Actions.Forward));

        function.Target = RewardTarget.ObjectType(TypeIds.Ball);
        Assert.Equal(-1, StepReward(evaluator, c, Actions.Forward));
        StepReward(evaluator, c, Actions.TurnAround);
        Assert.Equal(0, StepReward(evaluator, c, Actions.Forward));
    }

    [Fact]
    public void UsingAToolOnABareCellPaysItsNothingTarget()
    {
        Assert.Equal(1, UseOnBareCell<BrivoRo.Animo.Objects.PaintBrush.BluePaintBrushObject>("BluePaintBrushRewards", "PaintUnder"));
        Assert.Equal(1, UseOnBareCell<BrivoRo.Animo.Objects.WaterGun.WaterGunObject>("WaterGunRewards", "SprayedWater"));
        Assert.Equal(1, UseOnBareCell<BrivoRo.Animo.Objects.Flamethrower.FlamethrowerObject>("FlamethrowerRewards", "SprayedFire"));

        static float UseOnBareCell<T>(string category, string reward) where T : BrivoRo.Animo.HoldableObject
        {
            var grid = Flat();
            var c = AddCharacter(grid, 3, 3);
            Hold<T>(c);
            var evaluator = Observe(grid, c.CharacterId, new RewardFunction
            {
                RewardAmount = RewardAmounts.Pos,
                Reward = RewardRegistry.Instance.Get(category).Get(reward),
                Target = RewardTarget.Nothing(),
            });
            return StepReward(evaluator, c, Actions.Use);
        }
    }

    [Fact]
    public void AfterStepRewardPaysOnEveryStepWhileItHolds()
    {
        var grid = Flat();
        var c = AddCharacter(grid, 3, 3);
        Place<BallObject>(grid, 3, 4);
        var evaluator = Observe(grid, c.CharacterId, new RewardFunction
        {
            RewardAmount = RewardAmounts.Pos,
            Reward = RewardRegistry.Instance.Get("MovementRewards").Get("StandOn"),
            Target = RewardTarget.ObjectType(TypeIds.Ball),
        });

        Assert.Equal(0, StepReward(evaluator, c, Actions.Wait));
        Assert.Equal(1, StepReward(evaluator, c, Actions.Forward));
        Assert.Equal(1, StepReward(evaluator, c, Actions.Wait));
    }

    [Fact]
    public void SlashingAPropPaysTheDestroyReward()
    {
        var grid = Flat();
        var c = AddCharacter(grid, 3, 3);
        Hold<BrivoRo.Animo.Objects.Axe.AxeObject>(c);
        Place<DestructiblePropObject>(grid, 3, 4);
        var evaluator = Observe(grid, c.CharacterId, new RewardFunction
        {
            RewardAmount = RewardAmounts.BigPos,
            Reward = RewardRegistry.Instance.Get("ActionRewards").Get("CharacterDestroyedSomething"),
            Target = RewardTarget.Anything(),
        });

        Assert.Equal(5, StepReward(evaluator, c, Actions.Use));
    }

    [Fact]
    public void RewardTargetingTheFirstCharacterPays()
    {
        var grid = Flat();
        var c = AddCharacter(grid, 3, 1, id: 2);
        AddCharacter(grid, 3, 5, id: 1);
        var evaluator = Observe(grid, c.CharacterId, new RewardFunction
        {
            RewardAmount = RewardAmounts.Pos,
            Reward = RewardRegistry.Instance.Get("MovementRewards").Get("MoveTowards"),
            Target = RewardTarget.Character(1),
        });

        Assert.Equal(1, StepReward(evaluator, c, Actions.Forward));
    }
}
