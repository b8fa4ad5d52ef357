/*
 * Keeps an action bubble over the grid object that the level editor currently has selected. Each
 * frame it re-reads the selection from LevelEditor.Instance, moves to the object's bubble anchor,
 * and drives the IsActive animator flag, so showing and hiding are left to the animator.
 */
using UnityEngine;

public class GridActionBubble : Bubble
{
    public GridObjectBehaviour TrackedBehaviour;

    [AnimatorParameter]
    public int Anim_IsActive;

    public override void Update()
    {
        base.Update();

        LevelEditor editor = LevelEditor.Instance;
        if (editor == null) return;
        TrackedBehaviour = editor.GridSelection.CurrentBehaviour;

        // Shown only for a selected object the editor allows editing, and never while a drag is in
        // progress.
        bool canShow = TrackedBehaviour != null && editor.CanEdit(TrackedBehaviour) && !editor.Dragger.IsDragging;
        if (TrackedBehaviour)
        {
            // Falls back to the object's own position when no BubblePivotAnchor is assigned.
            transform.position = TrackedBehaviour.BubblePivotAnchor ? TrackedBehaviour.BubblePivotAnchor.position : TrackedBehaviour.transform.position;
        }
        Animator.TrySetBool(Anim_IsActive, canShow);
    }

    protected override bool OnClick()
    {
        // No base.OnClick because we don't want to close the panel.
        return false;
    }
}
