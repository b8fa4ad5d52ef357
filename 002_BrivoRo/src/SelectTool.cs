/*
 * Level-editor tool for selecting, dragging, rotating and deleting objects. It targets objects
 * under the mouse until a drag begins, then switches to tile targeting so the dragged object
 * follows the hovered cell; drag start, move and release hand the object to the shared
 * GridObjectDragger in that order. Clicking an already-selected object cycles to the next object
 * stacked at that spot.
 */
using TimelineEditor;
using BrivoRo.Animo;
using BrivoRo.Animo.Tools;
using UnityEngine;

[System.Serializable]
public class SelectTool : LevelEditorTool
{
    private GridObjectDragger Dragger => LevelEditor.Dragger;
    /// <summary>
    /// While the dragger is dragging, Target carries a hovered cell instead of an object.
    /// </summary>
    public override RaycastTypes RaycastType => LevelEditor.Dragger.IsDragging == true ? RaycastTypes.Tile : RaycastTypes.Object;
    public override LevelEditorTools ToolType => LevelEditorTools.Select;

    protected override bool OnInteract(GridPointerInteraction.Gestures gesture, ref GridRaycaster.Result raycast, GridPointerInteraction.MouseButtons pointerIndex)
    {
        using var candidates = PooledList<GridObjectBehaviour>.Acquire();

        switch (gesture)
        {
            case GridPointerInteraction.Gestures.Click:
                if (pointerIndex == GridPointerInteraction.MouseButtons.Primary && !raycast.DidHitUI)
                    return OnLeftClick(ref raycast);
                if (pointerIndex == GridPointerInteraction.MouseButtons.Secondary && !raycast.DidHitUI)
                    return OnRightClick(ref raycast);
                break;
            case GridPointerInteraction.Gestures.DragStart:
                if (!raycast.DidHitUI)
                    return OnDragStart(ref raycast);
                break;
            // Drag moves and releases are handled even over UI, so a drag in progress is not cut
            // off.
            case GridPointerInteraction.Gestures.DragMove:
                return OnDragMove(ref raycast);
            case GridPointerInteraction.Gestures.DragRelease:
                return OnDragRelease();
        }

        return false;
    }

    private static bool Filter(GridObjectBehaviour it)
    {
        // Accepts only active behaviours whose grid object is on the grid and which the level
        // editor allows editing.
        if (it is not { isActiveAndEnabled: true, GridObject: { IsOnGrid: true } })
            return false;
        return global::LevelEditor.Instance.CanEdit(it);
        
    }

    private bool OnDragRelease()
    {
        if (!Dragger.IsDragging)
            return false;

        var obj = Dragger.DraggedObjectBehaviour;
        Dragger.OnDragCompleted();
        
        return true;
    }

    private bool OnDragMove(ref GridRaycaster.Result raycast)
    {
        if (Dragger.IsDragging && Target.HasValue)
            Dragger.OnDragUpdated(Target.Value.Cell);
        return Dragger.IsDragging;
    }

    private bool OnDragStart(ref GridRaycaster.Result raycast)
    {
        var behaviour = Target?.ObjectBehaviour;
        if (behaviour == null)
            return false;
        
        if (!LevelEditor.CanEdit(behaviour))
            return false;
        
        Dragger.OnDragStarted(behaviour.GridObject);
        // Camera focus is cleared for the drag, and the dragger gets the current cell at once so
        // the object starts at the hovered cell.
        LevelEditor.CameraController.Focus(null);
        LevelEditor.GridSelection.Select(behaviour.GridObject.InstanceId);
        Dragger.OnDragUpdated(Target.Value.Cell);
        return true;
    }

    private bool OnLeftClick(ref GridRaycaster.Result raycast)
    {
        var selectedBehavior = LevelEditor.GridSelection.CurrentBehaviour;
        var behaviour = Target?.ObjectBehaviour;

        // Clicking empty space clears selection and focus; it counts as handled only if something
        // had been selected.
        if (behaviour == null)
        {
            LevelEditor.GridSelection.SelectNull();
            LevelEditor.CameraController.Focus(null);
            return selectedBehavior != null;
        }

        if (selectedBehavior == behaviour)
            Target = CycleInteractionTarget(ref raycast);

        LevelEditor.UnlockItem(behaviour);
        EditorPrefUtils.SelectObject(behaviour);
        
        // A click on the object that is already selected focuses the camera on it when camera
        // movement is on; otherwise the object is selected.
        if (LevelEditor.GridSelection.CurrentBehaviour == behaviour && UIState.Instance.IsCameraMoveEnabled)
            LevelEditor.CameraController.Focus(behaviour, 0.0f);
        else
            LevelEditor.GridSelection.Select(behaviour);
        return true;
    }

    private bool OnRightClick(ref GridRaycaster.Result raycast)
    {
        // While dragging, the secondary button rotates the dragged object instead of deleting.
        if (Dragger.IsDragging)
        {
            Dragger.RotateTarget();
            return true;
        }

        if (Target?.ObjectBehaviour == null)
            return false;

        // Deletion is limited to objects the level editor allows editing.
        if (!LevelEditor.CanEdit(Target.Value.ObjectBehaviour))
            return false;
        LevelEditor.DeleteTarget(Target.Value.ObjectBehaviour);

        return true;
    }

}
