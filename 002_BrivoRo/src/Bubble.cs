/*
 * Base for clickable world bubbles. Hover enter and exit set IsHovered, which Update copies into
 * an animator bool every frame, and Click fires the clicked trigger before returning the
 * subclass's OnClick result.
 */
using UnityEngine;

public abstract class Bubble: MonoBehaviour
{
    public Animator Animator;
    [AnimatorParameter] public int Anim_Clicked;
    [AnimatorParameter] public int Anim_IsHovered;
    
    public virtual bool IsHovered { get; set; }
    
    public void OnHoverExit()
    {
        IsHovered = false;
    }

    public void OnHoverEnter()
    {
        IsHovered = true;
    }
    
    public virtual void Update()
    {
        Animator.TrySetBool(Anim_IsHovered, IsHovered);
    }
    
    public bool Click()
    {
        Animator.TrySetTrigger(Anim_Clicked);
        // A true result means the bubble consumed the click, and GridPointerInteraction then does
        // not forward it to the level editor.
        return OnClick();
    }

    protected abstract bool OnClick();
}
