using UnityEngine;

/// <summary>
/// The visual portion of an actor, whom can be Animo, Imogen, and anyone else with animations.
/// </summary>
public abstract class ActorAnimation : MonoBehaviour, IGridOffsetReceiver
{
    /// <summary>
    /// Base for anything with animations, giving anchors for the camera and speech bubbles.
    /// </summary>
    public abstract Animator MainAnimator { get; }
    
    /// <summary>
    /// Assign where speech bubbles should pivot on this animation.
    /// </summary>
    [SerializeField] protected Transform BubbleAnchor;
    
    /// <summary>
    /// Where cameras should look at when focused on this animation.
    /// This anchor may also be used by animations.
    /// </summary>
    [SerializeField] protected Transform FocalAnchor;

    /// <summary>
    /// Falls back to the object's own transform when no anchor is assigned, so callers always get a
    /// non-null transform.
    /// </summary>
    public virtual Transform CameraAnchor => FocalAnchor ? FocalAnchor : transform;
    
    public virtual Transform BubblePivotAnchor => BubbleAnchor ? BubbleAnchor : transform;

    public abstract void EnterSMB(GridOffsetSMB smb);

    public abstract void ExitSMB(GridOffsetSMB smb);

    /// <summary> Returns true if this character can be dropped on a tile. </summary>
    public abstract bool CanDrop { get; }
}
