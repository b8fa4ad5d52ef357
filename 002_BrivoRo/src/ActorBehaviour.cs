/*
 * Base view for actors: it exposes the anchor a held item attaches to and whether a held item may
 * be swapped now. It uses the actor animation's bubble and camera anchors when they are set, and
 * the base anchors otherwise.
 */
using FMODUnity;
using BrivoRo.Animo;
using UnityEngine;

public abstract class ActorBehaviour : GridObjectBehaviour
{
    public abstract Transform ItemAnchor { get; }
    public HoldableObjectBehaviour HeldItemBehaviour;
    public abstract bool ReadyToSwapHeldItem { get; }
    public abstract ActorAnimation ActorAnimation { get; }

    public Actor Actor => (Actor)GridObject;

    public override Transform BubblePivotAnchor => ActorAnimation.BubblePivotAnchor ? ActorAnimation.BubblePivotAnchor : base.BubblePivotAnchor;
    public override Transform CameraPivotAnchor => ActorAnimation.CameraAnchor ? ActorAnimation.CameraAnchor : base.CameraPivotAnchor;

    protected override void Start()
    {
        // Assigned before base.Start, so the base start-up runs with the actor's main animator
        // already in place.
        Animator = ActorAnimation.MainAnimator;
        base.Start();
    }
}
