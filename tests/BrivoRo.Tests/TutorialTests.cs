using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Data;
using System.Reflection;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Unity.UI;
using TMPro;
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TutorialTests
{
    /// <summary>The loading scene's screen, built as the engine loads it; its restart disclaimer's Yes restarts the game.</summary>
    internal static LoadingScreenController LoadingScreen()
    {
        var root = new GameObject("LoadingScreen");
        root.SetActive(false);
        var screen = root.AddComponent<LoadingScreenController>();
        T Add<T>(string name) where T : Component => Child(name).AddComponent<T>();
        GameObject Child(string name, GameObject parent = null)
        {
            var child = new GameObject(name);
            child.transform.SetParent((parent ?? root).transform, false);
            return child;
        }
        screen.BuildInfo = Add<TextMeshProUGUI>("BuildInfo");
        screen.BeginGameButton = Add<Button>("Begin");
        screen.ContinuegameButton = Add<Button>("Continue");
        screen.SkipTutorialButton = Add<Button>("Skip");
        screen.RestartFromBeginningButton = Add<Button>("Restart");
        screen.OptionsButton = Add<Button>("Options");
        screen.CreditsButton = Add<Button>("Credits");
        screen.ExitButton = Add<Button>("Exit");
        screen.DemoButton = Add<Button>("Demo");
        screen.InstallConsent = Child("InstallConsent");
        screen.BadDatabaseNotice = Child("BadDatabaseNotice");
        screen.InstallErrorNotice = Child("InstallErrorNotice");
        screen.DemoDisclaimer = Child("DemoDisclaimer");
        screen.RestartDisclaimer = Child("RestartDisclaimer");
        Child("Yes", screen.RestartDisclaimer).AddComponent<Button>().onClick.AddListener(screen.OnRestartGame);
        screen.InstallationText = Add<TextMeshProUGUI>("InstallationText");
        screen.InstallationBar = Add<Slider>("InstallationBar");
        screen.UICanvasGroup = root.AddComponent<CanvasGroup>();
        screen.DoUpdate = true;
        root.SetActive(true);
        return screen;
    }

    /// <summary>The loading screen on a fresh save.</summary>
    [Fact]
    public void AFreshSaveShowsBegin()
    {
        Game.Reset();
        Game.Boot();
        var screen = LoadingScreen();
        PlayerLoop.RunFrame();
        Assert.True(screen.BeginGameButton.gameObject.activeSelf);
        Assert.False(screen.ContinuegameButton.gameObject.activeSelf);
        Object.DestroyImmediate(screen.gameObject);
    }

    static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);

    /// <summary>A marker of the chapter's timeline, as the engine's director sends it.</summary>
    static void Marker(Scene scene, AnimoTimelineReceiver timeline, AnimoTimelineActions action)
    {
        timeline.OnNotify(default, new AnimoMarker { Action = action }, null);
        scene.Frames(3);
    }

    [Fact]
    public void TheIntroChapterIsSavedAndTheNextGoesOnPastTheCloud()
    {
        var scene = Scene.Load(tutorial: TutorialStates.NotPassedFirstLesson);
        var island = scene.Overworld.IslandController;
        var tutorial = Assert.IsType<TutorialQuestController>(island.QuestController);
        var intro = Field<IntroTutorialChapter>(tutorial, "IntroChapter");
        island.EnableInteraction();
        scene.Frames(2);
        scene.ReadDialogues();
        scene.Frames(2);
        scene.ReadDialogues();

        Marker(scene, Field<AnimoTimelineReceiver>(intro, "FloatInTimeline"), AnimoTimelineActions.Tutorial_WaitForAnimoPlacement);
        var soliloquy = Field<AnimoTimelineReceiver>(intro, "SoliloquyTimeline");
        Marker(scene, soliloquy, AnimoTimelineActions.Tutorial_DisableImogenStateForce);
        Marker(scene, soliloquy, AnimoTimelineActions.Tutorial_ActivateAnimo);
        Marker(scene, soliloquy, AnimoTimelineActions.DeactivateTimeline);
        // The fall-in-water lesson: Pip dragged into the deep water and out again.
        var pip = scene.Level.Grid.GetCharacter(1);
        scene.Drag(scene.Level, pip.Cell, new Vec2Int(5, 5));
        Assert.True(pip.IsInDeepWater);
        scene.ReadDialogues();
        Assert.Contains(AnalyticsService.RecordedEvents, e => e.EventName == "fellInWater" && e.Parameters.Values.Single() is 1);
        scene.Drag(scene.Level, new Vec2Int(5, 5), new Vec2Int(3, 3));
        scene.Frames(3);
        Assert.Equal(TutorialStates.CompletedIntro, CommonSaveData.GetTutorialState());

        scene.Frames(2);
        scene.ReadDialogues();
        scene.Frames(2);
        TutorialPathTests.FirstAttemptThenCloud(scene);
        Assert.Equal(LevelManagerModes.TrainingCloud, scene.LevelManager.Mode);
        Assert.Equal("DenseIntroduceCloud", scene.DialogueManager.CurrentDialogue?.name);

        // Leaving for another island destroys the tutorial, and its flow ends there.
        scene.Open(PrefabLibrary.Instance.MainIsland);
        scene.Frames(3);
        Assert.True(tutorial == null);
    }

    /// <summary>
    /// The hint bubble on Imogen's portrait, the info panel open at another island: a click plays the
    /// story state's hint and highlights its island; the portrait then offers no hint.
    /// </summary>
    [Fact]
    public void TheHintBubbleGivesAHintOnceAndHighlightsItsIsland()
    {
        var scene = Scene.Load();
        scene.UI.ShowPanel(Panels.Info);
        scene.Frames(2);
        var islands = scene.UI.InfoPanel.IslandList;
        Scene.Click(islands.Buttons[^1]);
        Assert.Equal(HintDialogueStates.Hint, scene.Portrait.GetHintState());
        Scene.Click(scene.Portrait.HintBubble);
        scene.Frames(1);
        var hint = Assert.Single(CommonSaveData.GetCurrentStoryState().HintDialogues);
        Assert.Equal(hint.Dialogue, scene.DialogueManager.CurrentDialogue);
        Assert.Equal(hint.TargetIsland, ((InfoPanelIslandButton)islands.SelectedButton).Island);
        scene.ReadDialogues();
        Assert.Equal(HintDialogueStates.Off, scene.Portrait.GetHintState());
    }
}

public class TutorialPathTests
{
    /// <summary>The tutorial island's quest marker.</summary>
    static readonly Vec2Int Marker = new(2, 4);

    /// <summary>Dense's first attempt: Pip dragged onto the marker, the attempt's end read, then the cloud that the chapter opens.</summary>
    internal static void FirstAttemptThenCloud(Scene scene)
    {
        QuestTests.DragPip(scene, Marker);
        scene.Frames(3, 1f);
        scene.Frames(2);
        scene.ReadDialogues();
        scene.Frames(2);
        scene.LevelManager.Anim_OnCloudEnter();
        scene.Frames(3);
    }

    /// <summary>
    /// Play on the training bar; the chapter's dialogues are read until the accuracy it waits for is
    /// reached. Returns the session's checkpoints.
    /// </summary>
    static List<CheckpointData> Train(Scene scene, string accuracyAchieved)
    {
        Scene.Click(scene.Play);
        scene.Frames(2);
        scene.ReadDialogues();
        var session = TrainingSessionManager.Instance.GetSessionOnCloud(0);
        Game.RunUntil(() =>
        {
            scene.Frames(1);
            if (scene.DialogueManager.CurrentDialogue?.name is { } name && name != accuracyAchieved)
                scene.ReadDialogues();
            return scene.DialogueManager.CurrentDialogue != null;
        }, 300);
        var checkpoints = new List<CheckpointData>();
        AnimoSystem.Database.Checkpoints.GetAgentCheckpointsForSession(1, session.Id, checkpoints);
        scene.ReadDialogues();
        return checkpoints;
    }

    /// <summary>
    /// A chapter's last step, back on the island: Pip woken, then dragged onto the quest's marker
    /// for each attempt until the trained Pip completes the quest, or the skip button shows and is
    /// clicked.
    /// </summary>
    static void Reattempt(Scene scene, TutorialStates done)
    {
        scene.LevelManager.Anim_OnOverworldEnter();
        scene.Frames(2);
        scene.ReadDialogues();
        scene.Level.Controller.GetCharacterBehaviour(1).GetComponentInChildren<WakeUpBubble>().Click();
        var skip = ((TutorialQuestController)scene.Overworld.IslandController.QuestController).SkipButton;
        for (var attempt = 0; CommonSaveData.GetTutorialState() != done; attempt++)
        {
            Assert.True(attempt < 8, "The quest neither ends nor offers its skip button");
            if (skip.gameObject.activeSelf)
                scene.ClickInFrame(skip);
            else
                QuestTests.DragPip(scene, Marker);
            for (var step = 0; step < 30 && CommonSaveData.GetTutorialState() != done; step++)
            {
                scene.Frames(1, 1f);
                scene.ReadDialogues();
            }
        }
    }

    [Fact]
    public void TheTutorialPlaysThroughDenseAndFjordToTheWorldMap()
    {
        var scene = Scene.Load(installed: true, tutorial: TutorialStates.CompletedIntro);
        scene.Overworld.IslandController.EnableInteraction();
        for (var i = 0; i < 3; i++)
        {
            scene.Frames(2);
            scene.ReadDialogues();
        }
        // Dense: a first attempt at the quest, then the cloud, where the reward editor shows.
        FirstAttemptThenCloud(scene);
        scene.ReadDialogues();
        Assert.True(scene.TrainingPanel.IsShowing);
        var collect = scene.TrainingPanel.RewardList.RewardElements[0];
        scene.AddReward(collect, "BigPos", "Crystal", "Collect");
        var checkpoints = Train(scene, "DenseAccuracyAchieved");
        // The cloud holds 24 crystals: within 60 checkpoints Pip collects more than 80% of them an
        // episode, and more in its later checkpoints than in its first, as the progress graph reads them.
        Assert.InRange(checkpoints.Count, 1, 60);
        Assert.Contains(checkpoints, it => (float)it.OccurrencesByIndex[0] / it.Episodes.Length / 24 > 0.8f);
        Assert.True(checkpoints[^1].MeanRewardByIndex(0) > checkpoints[0].MeanRewardByIndex(0));
        scene.Frames(2);
        scene.ReadDialogues();
        Reattempt(scene, TutorialStates.CompletedDense);

        // A new session resumes at Fjord, whose introduction was said in the last one: its first
        // attempt at the quest is next.
        scene = scene.Restart();
        var tutorial = (TutorialQuestController)scene.Overworld.IslandController.QuestController;
        scene.Overworld.IslandController.EnableInteraction();
        scene.Frames(2);
        scene.ReadDialogues();
        QuestTests.DragPip(scene, Marker);
        Game.RunUntil(() => { scene.Frames(1, 1f); return scene.DialogueManager.CurrentDialogue != null; });
        Assert.Equal("FjordFirstAttemptEnd", scene.DialogueManager.CurrentDialogue.name);
        scene.ReadDialogues();
        scene.Frames(2);
        scene.LevelManager.Anim_OnCloudEnter();
        scene.Frames(3);
        scene.ReadDialogues();
        // The fjord: the player digs a hole, and a build reminder shows on the cloud; half a minute
        // on, so does the button that builds the fjord for them.
        Scene.Click(scene.UI.ToolBar.ToolButtons.Find(it => it.Tool == LevelEditorTools.Terrain));
        Assert.True(scene.Click(scene.Level, new Vec2Int(1, 4), GridPointerInteraction.MouseButtons.Secondary));
        scene.Frames(31, 1f);
        Assert.False(tutorial.gameObject.activeInHierarchy);
        var shown = tutorial.ReminderCanvas.transform.Cast<Transform>().Where(it => it.gameObject.activeInHierarchy).Select(it => it.name);
        Assert.Equal(new[] { "FjordNotEnoughHolesReminder", "DoItForMeButton" }, shown);
        scene.ClickInFrame(tutorial.DoItForMeButton);
        scene.Frames(2);
        Assert.Equal("FjordSetRewards", scene.DialogueManager.CurrentDialogue?.name);
        for (var i = 0; i < 3; i++)
        {
            scene.Frames(1);
            scene.ReadDialogues();
        }
        // The collect reward is set; the player adds the fear of deep water, the one state offered.
        var fear = scene.TrainingPanel.RewardList.RewardElements[1];
        scene.AddReward(fear, "SmallNeg", "State", "Become");
        Assert.Equal("InDeepWater", fear.TargetButton.GetSelectorInfo(Assert.Single(Enumerable.Range(0, fear.TargetButton.GetSelectorCount()))).Item1);
        scene.Pick(fear.TargetButton, "InDeepWater");
        Train(scene, "FjordAccuracyAchieved");
        Reattempt(scene, TutorialStates.CompletedAll);
        scene.LevelManager.Anim_OnMapEnter();
        scene.Frames(2);
        Assert.Equal(LevelManagerModes.WorldMap, scene.LevelManager.Mode);
    }
}
