/*
 * Plays the quest island through a Scene. OnQuestIslandWithPip reads the intro, runs a step and
 * places character 1 at (1, 1). DragPip then drags that character onto cells where quests start,
 * and the tests check quest states, results, attempt counts, cosmetics, story states and the
 * ending cinematic, both live and after a restart. Other tests check that a one-time dialogue does
 * not repeat, that the world map ignores a locked island's diorama and opens an unlocked one, and
 * what the info panel lists.
 */
using BrivoRo.Animo;
using System.Linq;
using BrivoRo.Animo.Numerics;
using TMPro;
using Unity.Services.Analytics;
using UnityEngine;
using Xunit;

/// <summary>The quest island from the data, played with the Animo dragged between its markers.</summary>
public class QuestTests
{
    /// <summary>The island's intro read and a step run, Pip put on the island beside the markers.</summary>
    internal static Scene OnQuestIslandWithPip()
    {
        var scene = Scene.Load(installed: true).Open(PrefabLibrary.Instance.GetIsland("QuestIsland"));
        // One frame after enabling interaction starts the intro; it is read to the end before a
        // one-second step runs.
        scene.Overworld.IslandController.EnableInteraction();
        scene.Frames(1);
        scene.ReadDialogues();
        scene.Frames(2, 1f);
        scene.PickCharacter(1);
        // Placement must succeed, because later drags start from this cell.
        Assert.True(scene.Click(scene.Level, new Vec2Int(1, 1)));
        return scene;
    }

    /// <summary>Drags Pip, with the pointer over it, to another cell.</summary>
    internal static void DragPip(Scene scene, Vec2Int to)
    {
        var pip = scene.Level.Controller.GetCharacterBehaviour(1);
        scene.Drag(scene.Level, pip.GridObject.Cell, to, pip);
    }

    /// <summary>
    /// Looks up a quest's behaviour by name on the current island controller.
    /// </summary>
    static QuestBehaviour Quest(Scene scene, string name) => scene.Overworld.IslandController.GetQuestBehaviour(name);

    [Fact]
    public void QuestsRecordTheirRunsAndTheStoryAdvances()
    {
        var scene = OnQuestIslandWithPip();
        var story = PrefabLibrary.Instance.StoryStates;
        // The story starts at its first state.
        Assert.Same(story[0], CommonSaveData.GetCurrentStoryState());

        // Dragging onto (0, 4) leaves LockedTree Locked, and the checks after the restart show it
        // counted no attempt.
        DragPip(scene, new Vec2Int(0, 4));
        Assert.Equal(QuestStates.Locked, Quest(scene, "LockedTree").State);

        // At (0, 0) PlantATree starts; one second later it is Complete and the story has moved to
        // its second state.
        DragPip(scene, new Vec2Int(0, 0));
        Assert.Equal(QuestStates.InProgress, Quest(scene, "PlantATree").State);
        scene.Frames(1, 1f);
        Assert.Equal(QuestResults.Complete, Quest(scene, "PlantATree").Result);
        Assert.Same(story[1], CommonSaveData.GetCurrentStoryState());
        scene.ReadDialogues();

        DragPip(scene, new Vec2Int(0, 2));
        var avoidFlowers = (CollectCrystalsAvoidFlowersQuestBehaviour)Quest(scene, "AvoidFlowers");
        Assert.Equal(QuestStates.InProgress, avoidFlowers.State);
        // Destroying one of the quest's flowers fails AvoidFlowers after one frame.
        avoidFlowers.ActualFlowers[0].DestroyImmediate();
        scene.Frames(1);
        Assert.Equal(QuestResults.Failed, avoidFlowers.Result);

        // The story's cinematic plays now; its timeline's last marker ends it.
        Assert.True(Cinematic.IsInCinematic);
        // The receiver is handed a DeactivateTimeline marker directly; one frame later the story
        // is in its third state.
        var timeline = Object.FindObjectOfType<Cinematic>().GetComponentInChildren<AnimoTimelineReceiver>();
        timeline.OnNotify(default, new AnimoMarker { Action = AnimoTimelineActions.DeactivateTimeline }, null);
        scene.Frames(1);
        Assert.Same(story[2], CommonSaveData.GetCurrentStoryState());

        scene.Restart();
        // After the restart the attempts read PlantATree 1, AvoidFlowers 1, LockedTree 0, and only
        // the completed quest's hat is unlocked.
        Assert.Equal((1, 1, 0), (CommonSaveData.GetQuestAttempts("PlantATree"), CommonSaveData.GetQuestAttempts("AvoidFlowers"), CommonSaveData.GetQuestAttempts("LockedTree")));
        Assert.True(CommonSaveData.HasQuestBeenCompleted("PlantATree"));
        Assert.False(CommonSaveData.HasQuestBeenCompleted("AvoidFlowers"));
        Assert.True(CommonSaveData.IsCosmeticUnlocked("PlantATreeHat"));
        Assert.False(CommonSaveData.IsCosmeticUnlocked("AvoidFlowersHat"));
        // The ending cinematic counts as watched, and the third story state survived the restart.
        Assert.True(CommonSaveData.HasCinematicBeenWatched("EndingCinematic"));
        Assert.Same(story[2], CommonSaveData.GetCurrentStoryState());
    }

    [Fact]
    public void AQuestThatResetsItsIslandCountsOneAttemptAStart()
    {
        var scene = OnQuestIslandWithPip();
        // The first drag onto (2, 0) counts one ResetTree attempt. Pip is dragged back to (1, 1)
        // and then onto (2, 0) again, which counts a second attempt.
        DragPip(scene, new Vec2Int(2, 0));
        Assert.Equal(1, CommonSaveData.GetQuestAttempts("ResetTree"));
        scene.Frames(2, 1f);
        DragPip(scene, new Vec2Int(1, 1));
        scene.Frames(2, 1f);
        DragPip(scene, new Vec2Int(2, 0));
        Assert.Equal(2, CommonSaveData.GetQuestAttempts("ResetTree"));
    }

    [Fact]
    public void AOneTimeDialogueIsRecordedAndNotRepeated()
    {
        var scene = Scene.Load(installed: true).Open(PrefabLibrary.Instance.GetIsland("QuestIsland"));
        var intro = scene.Overworld.IslandController.IslandAsset.IntroDialogue;
        scene.Overworld.IslandController.EnableInteraction();
        scene.Frames(1);
        Assert.Same(intro, scene.DialogueManager.CurrentDialogue);
        scene.ReadDialogues();

        // After a restart the dialogue id is stored as said, and triggering the same dialogue
        // again leaves no current dialogue.
        scene = scene.Restart();
        Assert.True(CommonSaveData.HasSaidDialogue(intro.DialogueId));
        scene.DialogueManager.TriggerDialogue(intro);
        Assert.Null(scene.DialogueManager.CurrentDialogue);
    }

    [Fact]
    public void TheWorldMapIgnoresALockedIslandsDioramaAndOpensAnUnlockedOne()
    {
        var scene = Scene.Load();
        // The map button is clicked and the map-enter event raised by hand.
        Scene.Click(scene.UI.MapButton);
        scene.LevelManager.Anim_OnMapEnter();
        scene.Frames(1);
        // Analytics event count so far; clicking the locked island's diorama must add none.
        var events = AnalyticsService.RecordedEvents.Count;

        scene.Click(scene.Dioramas.Single(diorama => diorama.Island.name == "FootballIsland"));
        Assert.Equal(events, AnalyticsService.RecordedEvents.Count);

        var island = PrefabLibrary.Instance.GetIsland("QuestIsland");
        scene.Click(scene.Dioramas.Single(diorama => diorama.Island == island));
        // The unlocked island logs a dioramaClicked event whose single parameter is "QuestIsland".
        Assert.Contains(AnalyticsService.RecordedEvents.Skip(events), e => e.EventName == "dioramaClicked" && e.Parameters.Values.Single() is "QuestIsland");
        scene.LevelManager.Anim_OnOverworldEnter();
        scene.Frames(1);
        Assert.Same(island, scene.Overworld.CurrentIslandAsset);
    }

    [Fact]
    public void TheInfoPanelNamesTheIslandsAndQuestsAndListsTheTopicsTheStoryHasReached()
    {
        var scene = Scene.Load();
        Scene.Click(scene.UI.InfoPanelButton);
        scene.Frames(2);
        var info = scene.UI.InfoPanel;
        // The panel opens on its Quest tab with Quest Island selected and "Plant a tree." as its
        // first quest.
        Assert.Equal(InfoPanelTabs.Quest, info.Tab);
        Assert.Equal("Quest Island", ((InfoPanelIslandButton)info.IslandList.SelectedButton).Text.text);
        Assert.Equal("Plant a tree.", info.QuestListPage.QuestElements[0].GetComponentInChildren<TextMeshProUGUI>().text);

        Scene.Click(scene.TopicsTab);
        scene.Frames(2);
        Assert.True(info.TopicList.IsShowing && info.TopicView.activeSelf && !info.QuestListPage.IsShowing);
        // Only the first topic button shows, since it is the only topic the story has reached.
        Assert.Equal(new[] { true, false }, info.TopicList.Buttons.Select(button => button.IsShowing));
        Assert.True(info.InfoPages[0].gameObject.activeSelf);
    }
}
