/*
 * Drives training on cloud 0 through its UI: placing Pip, editing its reward list, starting and
 * stopping a session, then reading the progress tab and resetting the brain. OnCloud and
 * PutPipOnTheCloud build the scene each test starts from. BeginTraining clicks Play and waits
 * until TrainingSessionManager reports the cloud's session as Training, and a second Play click
 * stops it. SavedRewards opens a separate AnimoDatabase on the same paths, so its checks see what
 * was persisted rather than the live copy.
 */
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Data.Database;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Unity.UI;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>The training screens, played through their buttons on the first cloud.</summary>
public class TrainingScreenTests
{
    static Scene OnCloud()
    {
        var scene = Scene.Load(installed: true);
        // The cloud's enter-animation callback is called directly, then two frames let the panel
        // appear.
        scene.LevelManager.OpenCloud(0);
        scene.LevelManager.Anim_OnCloudEnter();
        scene.Frames(2);
        return scene;
    }

    static void PutPipOnTheCloud(Scene scene)
    {
        scene.PickCharacter(1);
        // Click returns whether Pip was placed on cell (4, 4).
        Assert.True(scene.Click(scene.Level, new Vec2Int(4, 4)));
        scene.Frames(2);
    }

    static List<RewardFunction> SavedRewards()
    {
        var onDisk = new AnimoDatabase(AnimoSystem.Database.Paths);
        onDisk.Initialize();
        return onDisk.Agents.Get(1).CurrentRewards;
    }

    static TrainingSession BeginTraining(Scene scene)
    {
        scene.Frames(1);
        // Play must show no warning here; with one, as the first test shows, a click starts no
        // session.
        Assert.Null(scene.Play.WarningText);
        Scene.Click(scene.Play);
        Game.RunUntil(() => TrainingSessionManager.Instance.GetSessionOnCloud(0)?.State == TrainingSession.States.Training);
        return TrainingSessionManager.Instance.GetSessionOnCloud(0);
    }

    [Fact]
    public void RewardsAreEditedThroughTheirButtonsAndTheTrainingBarBeginsOnceValid()
    {
        var scene = OnCloud();
        Assert.Equal("No Animo!", scene.Play.WarningText);
        // With no Animo on the cloud, Play starts nothing.
        Scene.Click(scene.Play);
        scene.Frames(1);
        Assert.Null(TrainingSessionManager.Instance.GetSessionOnCloud(0));

        PutPipOnTheCloud(scene);
        Assert.Equal(RewardEditMode.ConfigRewards, scene.TrainingPanel.Mode);
        Assert.Equal("Pip doesn't have any Rewards!", scene.Play.WarningText);
        var element = scene.TrainingPanel.RewardList.RewardElements[0];
        // A reward with an amount and a category but no target is invalid.
        scene.AddReward(element, "BigPos", "Movement", "StepOn");
        Assert.Equal("Pip has invalid rewards!", scene.Play.WarningText);

        // A pointer over an option previews it; a press outside the picker cancels it.
        Scene.Click(element.TargetButton);
        scene.Frames(1);
        // Hovering the first option previews Anything on the element, while the live database
        // still has no target.
        scene.Popup.Buttons[0].OnPointerEnter(null);
        scene.Frames(1);
        Assert.Equal(RewardTarget.Anything(), element.PreviewReward.Target);
        Assert.Null(AnimoSystem.Database.Agents.Get(1).CurrentRewards[0].Target);
        scene.Popup.Buttons[0].OnPointerExit(null);
        // A mouse press outside the popup cancels it, clearing the preview and saving nothing.
        Mouse.current.press.Press();
        scene.Frames(2);
        Assert.Null(element.PreviewReward.Target);
        Assert.Null(SavedRewards()[0].Target);

        scene.Pick(element.TargetButton, "Anything");
        // Single fails unless exactly one reward was saved.
        var saved = SavedRewards().Single();
        Assert.Equal((RewardAmounts.BigPos, MovementRewards.StepOn, RewardTarget.Anything()), (saved.RewardAmount, saved.Reward, saved.Target));
        Assert.Null(scene.Play.WarningText);

        var second = scene.TrainingPanel.RewardList.RewardElements[1];
        // An empty second reward makes the list invalid; removing it leaves a null slot in the
        // saved list and clears the warning.
        Scene.Click(second.AddButton);
        scene.Frames(1);
        Assert.Equal("Pip has invalid rewards!", scene.Play.WarningText);
        Scene.Click(second.RemoveButton);
        scene.Frames(1);
        Assert.Null(SavedRewards()[1]);
        Assert.Null(scene.Play.WarningText);

        BeginTraining(scene);
        scene.Frames(1);
        // Once training has begun, the panel switches to TrainingRewards mode.
        Assert.Equal(RewardEditMode.TrainingRewards, scene.TrainingPanel.Mode);
    }

    /// <summary>Pip on the cloud with a reward it earns as it moves, trained for two checkpoints; its progress tab open.</summary>
    static void TrainPipAndOpenItsProgress(Scene scene)
    {
        PutPipOnTheCloud(scene);
        var agent = AnimoSystem.Database.Agents.Get(1);
        // The reward is written straight into the database, skipping the picker, so that training
        // can start.
        agent.CurrentRewards.Add(new RewardFunction { RewardAmount = RewardAmounts.BigPos, Reward = MovementRewards.StepOn, Target = RewardTarget.Anything() });
        AnimoSystem.Database.Agents.Update(agent);
        var session = BeginTraining(scene);
        // The test waits for at least two checkpoints, then clicks Play again to stop the session.
        Game.RunUntil(() => AnimoSystem.Database.Checkpoints.GetAgentCheckpointsForSession(1, session.Id) >= 2);
        Scene.Click(scene.Play);
        Game.RunUntil(() => TrainingSessionManager.Instance.GetSessionOnCloud(0) == null);

        scene.PickCharacter(1);
        scene.UI.ShowPanel(Panels.Character);
        Scene.Click(scene.ProgressTab);
        scene.Frames(4);
    }

    [Fact]
    public void TheProgressTabShowsAMeasuredSession()
    {
        var scene = OnCloud();
        TrainPipAndOpenItsProgress(scene);
        var panel = Assert.Single(scene.Progress.SessionPanelContainer.GetComponentsInChildren<AnimoSessionPanel>());
        // The measured session lasted at least a second, with a step count and a graph maximum
        // above zero.
        Assert.True(panel.SessionLengthSecs >= 1);
        Assert.True(int.Parse(panel.StepCountText.text) > 0);
        Assert.True(panel.TrainingGraph.MaxY > 0);
    }

    [Fact]
    public void ResetBrainForgetsTheModelForTheNextStart()
    {
        var scene = OnCloud();
        TrainPipAndOpenItsProgress(scene);
        Assert.NotNull(AnimoSystem.ModelManager.GetAgentModel(1));
        // A confirmation left open while Pip begins training again resets nothing.
        Scene.Click(scene.ResetBrain);
        BeginTraining(scene);
        scene.PickCharacter(1);
        Scene.Click(scene.ResetBrain.YesSureButton);
        scene.Frames(1);
        // Answered during training, the reset keeps the model.
        Assert.NotNull(AnimoSystem.ModelManager.GetAgentModel(1));
        Scene.Click(scene.Play);
        Game.RunUntil(() => TrainingSessionManager.Instance.GetSessionOnCloud(0) == null);
        scene.PickCharacter(1);

        Scene.Click(scene.ResetBrain);
        Scene.Click(scene.ResetBrain.YesSureButton);
        scene.Frames(1);
        // With training stopped, the reset sets the selected checkpoint to 0, and after a restart
        // no model is loaded.
        Assert.Equal(0, AnimoSystem.Database.Agents.Get(1).SelectedCheckpointTimestamp);

        scene.Restart();
        Assert.Equal(0, AnimoSystem.Database.Agents.Get(1).SelectedCheckpointTimestamp);
        Assert.Null(AnimoSystem.ModelManager.GetAgentModel(1));
    }
}
