/*
 * Level-editor tool that raises the floor of the clicked tile by one with the primary button and
 * lowers it by one with the secondary, playing a sound on each such click. Outside the Unity
 * editor, tiles holding an obstacle cannot be changed.
 */
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Obstacle;
using UnityEngine;

[System.Serializable]
public class TerrainTool : LevelEditorTool
{
    public override LevelEditorTools ToolType => LevelEditorTools.Terrain;
    public override RaycastTypes RaycastType => RaycastTypes.Tile;

    protected override bool OnInteract(GridPointerInteraction.Gestures gesture, ref GridRaycaster.Result raycast, GridPointerInteraction.MouseButtons pointerIndex)
    {
        if (gesture != GridPointerInteraction.Gestures.Click)
            return false;
        
        if (pointerIndex == GridPointerInteraction.MouseButtons.Primary && !raycast.DidHitUI)
            return OnLeftClick(raycast);
        
        if (pointerIndex == GridPointerInteraction.MouseButtons.Secondary && !raycast.DidHitUI)
            return OnRightClick(raycast);
        
        return false;
    }

    private bool OnLeftClick(GridRaycaster.Result raycast)
    {
        if (Target == null)
            return false;

        Vec2Int cell = Target.Value.Cell;
        if (!Application.isEditor && Grid.GetObjectAt<ObstacleObject>(cell) != null)
            return false;

        AudioManager.PlaySound(PrefabLibrary.Instance.RaiseBlockSfx, Level.View.CellToWorldGroundPosition(cell));
        var floorHeight = Grid.GetFloorHeight(cell);
        // A cell with no floor rises to height 0; a floor at 3 goes to 4. Above MaxLevelHeight
        // nothing changes, though the sound has played and the click counts as handled.
        var targetY = floorHeight == null ? 0 : floorHeight + 1;
        if (targetY > LevelEditor.MaxLevelHeight)
            return true; 
        
        Level.Controller.TrySetFloorHeight(cell, targetY);
        return true;
    }

    private bool OnRightClick(GridRaycaster.Result raycast)
    {
        if (Target == null)
            return false;

        Vec2Int cell = Target.Value.Cell;
        if (!Application.isEditor && Grid.GetObjectAt<ObstacleObject>(cell) != null)
            return false;

        AudioManager.PlaySound(PrefabLibrary.Instance.LowerBlockSfx, Level.View.CellToWorldGroundPosition(cell));
        var floorHeight = Grid.GetFloorHeight(cell);
        // Lifted nullable arithmetic keeps a missing floor null, and lowering height 0 gives -1,
        // which becomes null, the no-floor value that a raise turns into 0.
        var targetY = floorHeight - 1;
        if (targetY < 0)
            targetY = null;
        
        Level.Controller.TrySetFloorHeight(cell, targetY);
        return true;
    }
}
