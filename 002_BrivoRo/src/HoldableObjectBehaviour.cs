/*
 * Attaches a held item's view to the view of the actor holding it in the simulation. Each frame
 * Update resolves the simulation holder to an ActorBehaviour when the holder changes. UpdateHolder
 * then switches CurrentHolder to that target only when both the old and new holder report
 * ReadyToSwapHeldItem. While the item is held, SyncTransform parents it to the holder's ItemAnchor
 * with an identity local pose.
 */
using BrivoRo.Animo;
using UnityEngine;

public abstract class HoldableObjectBehaviour : GridObjectBehaviour
{
    /// <summary>
    /// TargetHolder follows the simulation at once; CurrentHolder is the holder the view shows, and
    /// it lags until the swap is allowed.
    /// </summary>
    public ActorBehaviour TargetHolder;
    public ActorBehaviour CurrentHolder;

    public HoldableObject HoldableObject => (HoldableObject)GridObject;

    protected override void Update()
    {
        // Looked up again only when the simulation holder differs from the target's actor, which
        // includes a change to or from null.
        if ((TargetHolder != null ? TargetHolder.Actor : null) != HoldableObject.Holder)
        {
            TargetHolder = FindHolder(HoldableObject.Holder);
        }

        UpdateHolder();
        base.Update();
    }

    public override void SyncTransform(Level level)
    {
        if (CurrentHolder != null)
        {
            CurrentHolder.HeldItemBehaviour = this;

            var transform = base.transform;
            transform.SetParent(CurrentHolder.ItemAnchor);
            transform.localRotation = Quaternion.identity;
            transform.localPosition = Vector3.zero;
            transform.localScale = Vector3.one;
        }
        else
        {
            base.SyncTransform(level);
        }
    }

    private void UpdateHolder()
    {
        if (CurrentHolder == TargetHolder)
        {
            return;
        }

        if (CurrentHolder != null && !CurrentHolder.ReadyToSwapHeldItem)
        {
            return;
        }

        if (TargetHolder != null && !TargetHolder.ReadyToSwapHeldItem)
        {
            return;
        }

        var oldHolder = CurrentHolder;
        CurrentHolder = TargetHolder;
        // Clears the old holder's reference only if it still points at this item, so an item that
        // holder has since picked up stays assigned.
        if (oldHolder != null && oldHolder.HeldItemBehaviour == this)
        {
            oldHolder.HeldItemBehaviour = null;
        }

        // When the item has no level of its own, it syncs using the old holder's level.
        if (oldHolder?.Level != null && Level == null)
        {
            SyncTransform(oldHolder.Level);
        }
    }

    private ActorBehaviour FindHolder(Actor targetSimObject)
    {
        if (targetSimObject == null)
        {
            return null;
        }
        var behaviour = Level?.Controller.GetObjectBehaviour<ActorBehaviour>(targetSimObject);
        if (behaviour != null)
        {
            return behaviour;
        }

        // Falls back to an actor being dragged in the level editor, which the level's controller
        // may not resolve.
        if (LevelEditor.Instance?.Dragger is { DraggedObjectBehaviour: ActorBehaviour actorBehaviour } && actorBehaviour.GridObject == targetSimObject)
        {
            return actorBehaviour;
        }

        return null;
    }
}
