/*
 * Plays the character panel and settings menu through their buttons and fields, then restarts the
 * scene to check that names, hats, music volume and unlocks persist in CommonSaveData or on the
 * FMOD bus. The helpers bundle the clicks and frame waits that one player action needs, and the
 * waits give the UI time to react before each assertion. The last test checks that buttons and
 * handlers record their analytics events, including the clear-save and restart flows on the
 * loading screen.
 */
using System.Linq;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;
using BrivoRo.Animo.Unity.UI;
using FMODUnity;
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>The character panel and the settings menu, played through their buttons; what a player sets outlasts a restart.</summary>
public class SettingsTests
{
    /// <summary>What a click on an Animo's box in the character bar does, then its character panel.</summary>
    static void ShowCharacter(Scene scene, int id)
    {
        scene.PickCharacter(id);
        scene.UI.ShowPanel(Panels.Character);
        scene.Frames(3);
    }

    /// <summary>The player types a name and the input field ends its edit.</summary>
    static void Rename(Scene scene, string name)
    {
        // Setting text from code does not raise onEndEdit, so the test invokes it the way the
        // field does when an edit ends.
        Scene.Click(scene.NameField.EditButton);
        scene.NameField.TextField.text = name;
        scene.NameField.TextField.onEndEdit.Invoke(name);
        scene.Frames(2);
    }

    [Fact]
    public void ARenameIsKeptAndAnEmptyNameIsRefused()
    {
        var scene = Scene.Load(installed: true);
        ShowCharacter(scene, 1);
        Assert.Equal("Pip", scene.NameField.TextField.text);
        Rename(scene, "Biscuit");
        // The empty name must be refused, so the field goes back to the earlier name.
        Rename(scene, "");
        Assert.Equal("Biscuit", scene.NameField.TextField.text);

        scene.Restart();
        // After the restart the name is read from save data, not from the panel.
        Assert.Equal("Biscuit", CommonSaveData.GetCharacterName(1));
    }

    [Fact]
    public void ACosmeticChosenForTwoCharactersIsKeptForEach()
    {
        var scene = Scene.Load(installed: true);
        // The hat has to be unlocked first, or no box would offer it.
        CommonSaveData.SetCosmeticUnlocked("PlantATreeHat", true);
        void Choose(int character, string cosmetic)
        {
            ShowCharacter(scene, character);
            Scene.Click(scene.CosmeticsTab);
            scene.Frames(3);
            // Single throws unless exactly one box carries that cosmetic.
            Scene.Click(scene.HatCarousel.CosmeticBoxes.Single(box => box.CharacterCosmetic?.CosmeticId == cosmetic));
            scene.Frames(1);
        }
        Choose(1, "PlantATreeHat");
        Choose(2, "NoHat");
        // A locked box chooses nothing.
        Scene.Click(scene.HatCarousel.CosmeticBoxes.First(box => box.CharacterCosmetic == null));

        // Each character keeps its own hat, and the click on the locked box changed neither.
        scene.Restart();
        Assert.Equal(("PlantATreeHat", "NoHat"), (CommonSaveData.GetCosmeticData(1).HatId, CommonSaveData.GetCosmeticData(2).HatId));
    }

    [Fact]
    public void TheCompassPickerShowsEachAnimoWithItsPicture()
    {
        var scene = Scene.Load(installed: true);
        ShowCharacter(scene, 1);
        Scene.Click(scene.Compass);
        scene.Frames(2);
        // Only the first count buttons are checked, one for each unlocked character variant.
        var animo = scene.UI.UnlockedCharacterVariants.Count;
        Assert.True(animo > 0);
        Assert.All(scene.Popup.Buttons.Take(animo), button => Assert.NotNull(button.SelectionImage.sprite));
    }

    [Fact]
    public void TheMusicVolumeIsKept()
    {
        var scene = Scene.Load(installed: true);
        // Setting the slider's value alone must reach the FMOD bus the slider names.
        scene.MusicSlider.Slider.value = 0.25f;
        RuntimeManager.GetBus(scene.MusicSlider.BusName).getVolume(out var volume);
        Assert.Equal(0.25f, volume);

        // Restart returns a new scene, so the slider read below has to come from it.
        scene = scene.Restart();
        RuntimeManager.GetBus(scene.MusicSlider.BusName).getVolume(out volume);
        Assert.Equal(0.25f, volume);
        Assert.Equal(0.25f, scene.MusicSlider.Slider.value);
    }

    [Fact]
    public void ClearSaveDataClearsAndQuitsOnItsThirdClick()
    {
        var scene = Scene.Load(installed: true);
        // A stored checkpoint gives the progress tab one session panel that the clear can remove.
        AnimoSystem.Database.Checkpoints.Update(new AgentCheckpointAccumulator().OnCheckpointCreated(System.DateTime.UtcNow.Ticks, 1, "Session", new()));
        ShowCharacter(scene, 1);
        Scene.Click(scene.ProgressTab);
        scene.Frames(3);
        int Sessions() => scene.Progress.SessionPanelContainer.GetComponentsInChildren<AnimoSessionPanel>().Length;
        Assert.Equal(1, Sessions());

        Scene.Click(scene.ClearSaveData);
        Scene.Click(scene.ClearSaveData);
        scene.Frames(1);
        // Two clicks clear nothing and request no quit; only the third click does both.
        Assert.Equal(1, Sessions());
        Assert.False(Application.QuitRequested);
        Scene.Click(scene.ClearSaveData);
        scene.Frames(3);
        Assert.Equal(0, Sessions());
        Assert.True(Application.QuitRequested);
    }

    [Fact]
    public void ShiftAUnlocksEverything()
    {
        // Loaded without installed: true, so character 2 starts locked.
        var scene = Scene.Load();
        Assert.False(CommonSaveData.IsCharacterUnlocked(2));
        // Shift and A held together unlock characters and items alike, such as the dog's first
        // variant.
        Keyboard.current.shiftKey.Press();
        Keyboard.current.aKey.Press();
        scene.Frames(1);
        Assert.True(CommonSaveData.IsCharacterUnlocked(2));
        Assert.True(CommonSaveData.IsItemUnlocked(new ItemVariantId(TypeIds.Dog, 0)));
    }

    [Fact]
    public void ButtonsAndHandlersRecordTheirOwnEvents()
    {
        var scene = QuestTests.OnQuestIslandWithPip();
        void Records(System.Action play, params string[] events)
        {
            // Only events recorded after this count are compared, so events from earlier steps
            // can't satisfy the check.
            var from = AnalyticsService.RecordedEvents.Count;
            play();
            // Subset passes when every expected name is among the new events; extra events are
            // allowed.
            Assert.Subset(AnalyticsService.RecordedEvents.Skip(from).Select(e => e.EventName).ToHashSet(), events.ToHashSet());
        }
        Records(() => QuestTests.DragPip(scene, new Vec2Int(0, 0)), "questProgressReset");
        Records(() => Scene.Click(scene.DiscordButton), "discordPressed");
        Records(() => Scene.Click(scene.UI.CloudButton), "cloudButtonPressed");
        scene.LevelManager.Anim_OnCloudEnter();
        // Entering a level changes what the cloud button records, from cloudButtonPressed to
        // backToCloudButtonPressed.
        Assert.True(scene.Click(scene.TrainingCloud.CloudLevels[0].Level, new Vec2Int(0, 0)));
        Records(() => Scene.Click(scene.UI.CloudButton), "backToCloudButtonPressed");
        Records(() => Scene.Click(scene.UI.ReturnToIslandButton), "exitCloudButtonPressed");
        Records(() => Scene.Click(scene.UI.MapButton), "worldMapButtonPressed");
        // As in the test above, the clear fires only on the third click.
        Records(() => { for (var i = 0; i < 3; i++) Scene.Click(scene.ClearSaveData); }, "clearProgressPressed", "dataCleared");

        var screen = TutorialTests.LoadingScreen();
        Records(() => Scene.Click(screen.BeginGameButton), "beginPressed");
        Records(() => Scene.Click(screen.SkipTutorialButton), "skipTutorialPressed");
        // This opens the disclaimer whose button triggers the reset.
        Scene.Click(screen.RestartFromBeginningButton);
        Records(() => Scene.Click(screen.RestartDisclaimer.GetComponentInChildren<Button>()), "resetPressed", "dataCleared");
        // The loading screen is destroyed so it does not outlive the test.
        Object.DestroyImmediate(screen.gameObject);
    }
}
