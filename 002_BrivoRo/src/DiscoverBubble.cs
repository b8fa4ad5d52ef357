/*
 * Floats an unlock bubble over the hovered grid object when that object has an unlock id, and
 * clicking the bubble unlocks that object through the level editor.
 */
using UnityEngine;

public class DiscoverBubble : Bubble
{
    public GridObjectBehaviour TrackedBehaviour;
    [AnimatorParameter] public int Anim_IsActive;
    
    public override void Update()
    {
        base.Update();
        var e = LevelEditor.Instance;
        if (e == null)
            return;
        // While the bubble itself is hovered the pointer is off the object, so the tracked object
        // is rechecked instead. TrackedBehaviour is not cleared when nothing qualifies, so the
        // bubble stays in place as it hides.
        var gridObject = IsHovered? TrackedBehaviour : e.HoveredBehaviour;
        var shouldShow = LevelEditor.GetUnlockId(gridObject) != null;
        if (shouldShow)
        {
            TrackedBehaviour = gridObject;
        }

        if (TrackedBehaviour != null)
        {
            transform.position = TrackedBehaviour.BubblePivotAnchor
                ? TrackedBehaviour.BubblePivotAnchor.position
                : TrackedBehaviour.transform.position;
        }

        var dialogue = DialogueManager.Instance.CurrentDialogue;
        // Hidden while a dialogue is running.
        Animator.TrySetBool(Anim_IsActive, !dialogue && shouldShow);
    }

    protected override bool OnClick()
    {
        if (!TrackedBehaviour) return false;
        LevelEditor.UnlockItem(TrackedBehaviour);
        return true;
    }
}
