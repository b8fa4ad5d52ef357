/*
 * Drives the level editor and the unlock flow through loaded scenes. EditorTests uses the terrain,
 * item, character and select tools on the main island, then restarts and reopens it to check that
 * the edits were saved. UnlockTests, on the cave island, discovers a highlighted item and wakes a
 * husk. It checks the save data for both, live and after a restart.
 */
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Crystal;
using Xunit;
using static GridPointerInteraction;

public class EditorTests
{
    [Fact]
    public void ToolsEditTheIslandAndTheEditsAreSaved()
    {
        var scene = Scene.Load(installed: true).Open(PrefabLibrary.Instance.MainIsland);
        var editor = scene.Editor;
        var level = scene.Level;
        var grid = level.Grid;
        // Pausing the overworld keeps the level from stepping while the tools change the grid.
        scene.Overworld.Pause();
        // Character 1's cell, used below as an occupied cell where placement must fail and as the
        // target of a removal.
        var pip = grid.GetCharacter(1).Cell;

        editor.SetTool(LevelEditorTools.Terrain);
        var hill = new Vec2Int(1, 1);
        // Six primary clicks bring the floor up to MaxLevelHeight; one secondary click then lowers
        // it to MaxLevelHeight - 1.
        for (var i = 0; i < 6; i++)
            Assert.True(scene.Click(level, hill));
        Assert.Equal(editor.MaxLevelHeight, grid.GetFloorHeight(hill));
        Assert.True(scene.Click(level, hill, MouseButtons.Secondary));
        Assert.Equal(editor.MaxLevelHeight - 1, grid.GetFloorHeight(hill));

        editor.SetTool(LevelEditorTools.Item);
        // The item tool starts with Brick variant 0 in its current slot.
        Assert.Equal(new ItemVariantId(TypeIds.Brick, 0), editor.ItemTool.ItemToPlace);
        // Placing an item on the cell occupied by character 1 is refused.
        Assert.False(scene.Click(level, pip));
        // Slot 1 is selected and given a Crystal, so the next two clicks each place one crystal.
        editor.ItemTool.ItemIndex = 1;
        editor.ItemTool.SetItemAtCurrentSlot(new ItemVariantId(TypeIds.Crystal, 0));
        Assert.True(scene.Click(level, new Vec2Int(6, 1)));
        Assert.True(scene.Click(level, new Vec2Int(6, 2)));
        Assert.Equal(2, grid.Objects.OfType<CrystalObject>().Count());

        // With character 2 picked, clicking character 1's cell fails while an empty cell places
        // character 2.
        scene.PickCharacter(2);
        Assert.False(scene.Click(level, pip));
        Assert.True(scene.Click(level, new Vec2Int(0, 6)));
        Assert.NotNull(grid.GetCharacter(2));

        editor.SetTool(LevelEditorTools.Select);
        // With the select tool, each drag moves the crystal or character 2 by one cell.
        scene.Drag(level, new Vec2Int(6, 1), new Vec2Int(7, 1));
        Assert.NotNull(grid.GetObjectAt<CrystalObject>(new Vec2Int(7, 1)));
        scene.Drag(level, new Vec2Int(0, 6), new Vec2Int(0, 7));
        Assert.Equal(new Vec2Int(0, 7), grid.GetCharacter(2).Cell);

        editor.SetTool(LevelEditorTools.Item);
        // Secondary clicks with the item tool remove the crystal at (6, 2) and character 1; the
        // removal of character 1 is checked after one frame.
        Assert.True(scene.Click(level, new Vec2Int(6, 2), MouseButtons.Secondary));
        Assert.True(scene.Click(level, pip, MouseButtons.Secondary));
        scene.Frames(1);

        Assert.Null(grid.GetCharacter(1));
        // Restart reloads the scene and reopening the island reads the saved level, so the lowered
        // hill, the single crystal at (7, 1) and character 2 at (0, 7) must come from disk.
        scene = scene.Restart().Open(PrefabLibrary.Instance.MainIsland);
        grid = scene.Level.Grid;
        Assert.Equal(editor.MaxLevelHeight - 1, grid.GetFloorHeight(hill));
        Assert.Equal(new Vec2Int(7, 1), grid.Objects.OfType<CrystalObject>().Single().Cell);
        Assert.Equal(new Vec2Int(0, 7), grid.GetCharacter(2).Cell);
    }
}

public class UnlockTests
{
    [Fact]
    public void DiscoveringAnItemUnlocksItAndPutsItInTheItemBar()
    {
        var scene = Scene.Load(installed: true).Open(PrefabLibrary.Instance.GetIsland("CaveIsland"));
        var island = scene.Overworld.IslandController;
        // The cave island starts in its discovery phase; enabling interaction and running one
        // frame starts its intro dialogue.
        Assert.True(island.IsInDiscoveryPhase);
        island.EnableInteraction();
        scene.Frames(1);
        Assert.Same(island.IslandAsset.IntroDialogue, scene.DialogueManager.CurrentDialogue);
        scene.ReadDialogues();
        // Exactly one item is highlighted; pointing at it makes the discover bubble track it.
        var key = Assert.Single(island.HighlightedItems);

        scene.Point(scene.Level, key.GridObject.Cell, key);
        Assert.Same(key, scene.DiscoverBubble.TrackedBehaviour);
        Assert.True(scene.DiscoverBubble.Click());
        scene.Frames(2);
        var id = new ItemVariantId(TypeIds.Flamethrower, 0);
        // The first two bar slots hold Brick variant 0 and, after it, the discovered Flamethrower.
        Assert.Equal(new ItemVariantId?[] { new(TypeIds.Brick, 0), id }, CommonSaveData.GetItemBarItems().Take(2));
        Assert.False(island.IsInDiscoveryPhase);

        scene.Restart();
        Assert.True(CommonSaveData.IsItemUnlocked(id));
        Assert.Contains(id, CommonSaveData.GetItemBarItems());

        // An item unlocked into an empty bar takes its first slot.
        CommonSaveData.SetItemBarItems(new List<ItemVariantId?>());
        // Locking the item first makes the next call unlock it again while the bar is empty.
        CommonSaveData.SetItemUnlocked(id, false, false);
        CommonSaveData.SetItemUnlocked(id, true, false);
        Assert.Equal(id, CommonSaveData.GetItemBarItems()[0]);
    }

    [Fact]
    public void WakingAHuskUnlocksItsCharacter()
    {
        var scene = Scene.Load(installed: true).Open(PrefabLibrary.Instance.GetIsland("CaveIsland"));
        scene.Overworld.IslandController.EnableInteraction();
        scene.ReadDialogues();
        var moss = scene.Level.Controller.GetCharacterBehaviour(2);
        // Character 2 starts as a husk and is not unlocked yet.
        Assert.True(moss.IsInHuskMode);
        Assert.False(CommonSaveData.IsCharacterUnlocked(2));

        Assert.True(moss.GetComponentInChildren<WakeUpBubble>().Click());
        scene.Frames(1);
        scene.ReadDialogues();
        // Waking leads, after the dialogue, to the unlock prompt, whose Yes button is invoked
        // directly.
        Assert.True(scene.UnlockPrompt.IsShowing);
        scene.UnlockPrompt.YesButton.onClick.Invoke();
        scene.Frames(2);
        Assert.True(CommonSaveData.IsCharacterUnlocked(2));
        // The animation event that ends husk mode is called by hand; once the rest of the dialogue
        // is read, the editor has left its unlocking state.
        moss.Animation.OnExitedHuskMode();
        scene.Frames(2);
        scene.ReadDialogues();
        Assert.False(scene.Editor.IsUnlockingAnimo);

        scene.Restart();
        Assert.True(CommonSaveData.IsCharacterUnlocked(2));
    }
}
