/*
 * Level editor toolbar button: its click runs the configured LevelEditorActions value through
 * LevelEditor.PerformAction, and the animator receives hover state each frame.
 */
using System;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;

public class LevelEditorButton : AnimoButtonElement
{
    public LevelEditorActions Action;
    public Animator Animator;
    [AnimatorParameter] public int Anim_IsHovered;
    [AnimatorParameter] public int Anim_OnClicked;

    /// <summary>
    /// Only delete and the two rotations have tooltip text. Any other Action value throws when the
    /// tooltip is read.
    /// </summary>
    public override string ToolTip => Action switch
    {
        LevelEditorActions.DeleteSelection => "Remove",
        LevelEditorActions.RotateSelectionClockwise => "Rotate Right",
        LevelEditorActions.RotateSelectionCounterClockwise => "Rotate Left",
        _ => throw new ArgumentOutOfRangeException()
    };

    private void Update()
    {
        Animator.TrySetBool(Anim_IsHovered, IsHovered);
    }

    protected override void OnButtonClick()
    {
        LevelEditor.PerformAction(Action);
    }
}
