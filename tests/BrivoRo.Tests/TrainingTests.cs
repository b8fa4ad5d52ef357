/*
 * These xUnit tests boot an installed game and put character 1 alone on a one-cell grid. They then
 * drive the training session manager until the database records a checkpoint for the session. The
 * tests check the saved checkpoint and model file, and that the trained model's chosen actions
 * step the real grid the same way they step a copied twin. They also check that the manager
 * refuses a busy cloud, an agent already in training and a shut-down system. Each test boots
 * first, because the helpers read the manager and database singletons.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using Training;
using Xunit;
using static BrivoRo.Animo.Objects.Character.CharacterObject;

public class TrainingTests
{
    /// <summary>Character 1 alone on a one-cell grid, so it can never walk forward, with the agent record the game makes for it.</summary>
    static (CharacterObject, AnimoAgent) EdgeAgent()
    {
        var character = TestWorld.AddCharacter(TestWorld.Flat(1), 0, 0);
        return (character, new AnimoAgent(character));
    }

    static LevelData LevelOf(CharacterObject character) => new LevelData { Id = "Edge", SavedGrid = character.Grid };

    static TrainingSession TrainUntilCheckpoint(CharacterObject character, int cloud)
    {
        var manager = TrainingSessionManager.Instance;
        // Waiting on the creation task ensures the session is registered on the cloud before it is
        // looked up.
        Game.Wait(manager.CreateSession(LevelOf(character), cloud));
        var session = manager.GetSessionOnCloud(cloud);
        // This polls until at least one checkpoint for this session is stored, so callers can read
        // a checkpoint and a model.
        Game.RunUntil(() => AnimoSystem.Database.Checkpoints.GetSessionCheckpoints(session.Id, null) > 0);
        return session;
    }

    /// <summary>The trainer's stand-in measures each checkpoint's model on the level: standing still pays on a one-cell grid.</summary>
    [Fact]
    public void SessionYieldsAMeasuredCheckpointAndModelAndStopEndsTheTrainer()
    {
        Game.BootInstalled();
        var (character, _) = EdgeAgent();
        var db = AnimoSystem.Database;
        var agentData = db.Agents.Get(1);
        // On a one-cell grid, standing still always happens, so this positive reward is the one
        // the trainer can measure; Update writes it back before the session starts.
        agentData.CurrentRewards.Add(new RewardFunction { RewardAmount = RewardAmounts.Pos, Reward = MovementRewards.StandingStill });
        db.Agents.Update(agentData);

        var session = TrainUntilCheckpoint(character, 2);

        var checkpoint = db.Checkpoints.Get(db.Agents.Get(1).SelectedCheckpointId);
        Assert.Equal(session.Id, checkpoint.TrainingSessionId);
        Assert.True(checkpoint.EpisodeCount > 0);
        // Index 0 is the first reward in the agent's list, here standing still.
        Assert.True(checkpoint.OccurrencesByIndex[0] > 0);
        Assert.True(File.Exists(db.Paths.GetAgentModelFilePath(1)));
        Game.Wait(session.Stop());
        Assert.Equal(TrainingSession.States.Stopped, session.State);
        // Files are counted only after the manager releases cloud 2; an unchanged count 2.5
        // seconds later shows nothing is still writing to the session folder.
        Game.RunUntil(() => TrainingSessionManager.Instance.GetSessionOnCloud(2) == null);
        var folder = RuntimeTrainerInstaller.GetSessionDirectory(session.Id);
        var files = Directory.GetFiles(folder).Length;
        Thread.Sleep(2500);
        Assert.Equal(files, Directory.GetFiles(folder).Length);
    }

    /// <summary>Level.EvaluateNetworks' path: the manager's model decides through the agent, the grid steps.</summary>
    [Fact]
    public void TrainedModelPicksAnUnmaskedActionThatTheCharacterDoes()
    {
        Game.BootInstalled();
        var (character, agent) = EdgeAgent();
        Game.Wait(TrainUntilCheckpoint(character, 0).Stop());
        var model = AnimoSystem.ModelManager.GetAgentModel(1);
        Assert.NotNull(model);

        for (var step = 0; step < 50; step++)
        {
            // The twin is copied before the step, so it starts from the same state as the real
            // grid.
            var twin = character.Grid.Copy().Characters.Single();
            model.Decide(agent);
            // A true mask entry marks an action as blocked; Forward is blocked because there is no
            // cell ahead.
            Assert.True(agent.DiscreteActionMasks[(int)Actions.Forward]);
            Assert.False(agent.DiscreteActionMasks[(int)agent.CharacterAction]);

            character.NextAction = agent.CharacterAction;
            character.Grid.SimulationRunner.Simulate();

            TestWorld.Act(twin, agent.CharacterAction);
            Assert.Equal((twin.Cell, twin.Direction, twin.HeldObject?.TypeId), (character.Cell, character.Direction, character.HeldObject?.TypeId));
        }
    }

    [Fact]
    public void SessionManagerRefusesBusyCloudTrainingAgentAndUnstartedSystem()
    {
        Game.BootInstalled();
        var (character, _) = EdgeAgent();
        var manager = TrainingSessionManager.Instance;
        // A trainer that cannot start leaves the cloud and its agent free for the next start.
        PlatformUtility.ScriptsDirectory = Game.Folder("no-trainer");
        Assert.ThrowsAny<Exception>(() => Game.Wait(manager.CreateSession(LevelOf(character), 0)));
        PlatformUtility.ScriptsDirectory = Game.StandInScripts;
        TrainUntilCheckpoint(character, 0);

        Refused("Cloud already in session.", manager.CreateSession(LevelOf(character), 0));
        // Cloud 1 is free, but agent 1 is still training on cloud 0.
        Refused("Agent already Training", manager.CreateSession(LevelOf(character), 1));
        Game.Shutdown();
        Refused("System Not Started", manager.CreateSession(LevelOf(character), 0));
    }

    /// <summary>
    /// Assert.Throws requires exactly InvalidOperationException, not a subclass, and the message
    /// must match word for word.
    /// </summary>
    static void Refused(string message, System.Threading.Tasks.Task task) =>
        Assert.Equal(message, Assert.Throws<InvalidOperationException>(() => Game.Wait(task)).Message);
}
