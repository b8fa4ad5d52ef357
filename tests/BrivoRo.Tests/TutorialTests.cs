using System.Reflection;
using BrivoRo.Animo.Numerics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TutorialTests
{
    /// <summary>The loading scene's screen, built as the engine loads it, on a fresh save.</summary>
    [Fact]
    public void AFreshSaveShowsBegin()
    {
        Game.Reset();
        Game.Boot();
        var root = new GameObject("LoadingScreen");
        root.SetActive(false);
        var screen = root.AddComponent<LoadingScreenController>();
        T Add<T>(string name) where T : Component => Child(name).AddComponent<T>();
        GameObject Child(string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(root.transform, false);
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
        screen.InstallationText = Add<TextMeshProUGUI>("InstallationText");
        screen.InstallationBar = Add<Slider>("InstallationBar");
        screen.DoUpdate = true;
        root.SetActive(true);
        PlayerLoop.RunFrame();
        Assert.True(screen.BeginGameButton.gameObject.activeSelf);
        Assert.False(screen.ContinuegameButton.gameObject.activeSelf);
        Object.DestroyImmediate(root);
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
        var scene = Scene.Load(tutorial: true);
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
        scene.Drag(scene.Level, new Vec2Int(5, 5), new Vec2Int(3, 3));
        scene.Frames(3);
        Assert.Equal(TutorialStates.CompletedIntro, CommonSaveData.GetTutorialState());

        scene.Frames(2);
        scene.ReadDialogues();
        scene.Frames(2);
        scene.Drag(scene.Level, pip.Cell, new Vec2Int(2, 4));
        scene.Frames(3, 1f);
        scene.Frames(2);
        scene.ReadDialogues();
        scene.Frames(2);
        scene.LevelManager.Anim_OnCloudEnter();
        scene.Frames(3);
        Assert.Equal(LevelManagerModes.TrainingCloud, scene.LevelManager.Mode);
        Assert.Equal("DenseIntroduceCloud", scene.DialogueManager.CurrentDialogue?.name);

        // Leaving for another island destroys the tutorial, and its flow ends there.
        scene.Open(PrefabLibrary.Instance.MainIsland);
        scene.Frames(3);
        Assert.True(tutorial == null);
    }
}
