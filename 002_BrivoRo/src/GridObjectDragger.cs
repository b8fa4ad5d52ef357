/*
 * Lets the level editor pick up a grid object, carry it over candidate cells and drop it back into
 * the grid. OnDragStarted pauses a playing level, attaches the object to DragAnchor and removes it
 * from the grid and level. OnDragUpdated and RotateTarget change only the intended cell and
 * facing. OnDragCompleted places the object there or back at its own transform, then resumes play,
 * while LateUpdate eases DragTarget toward the intended pose each frame. Calls must run start,
 * updates, complete; starting twice, or updating or completing without a drag, throws.
 */
using System;
using System.Linq;
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;
using UnityEngine;

[Serializable]
public class GridObjectDragger : MonoBehaviour
{
    [SerializeField]
    private Transform DragTarget;

    [SerializeField]
    private Transform DragAnchor;

    public float PositionLerpStep = 0.1f;
    public float RotationLerpStep = 0.2f;
    public float PickupHeight = 0.4f;

    public LevelEditor LevelEditor;

    public bool IsDragging { get; private set; }

    public GridObjectBehaviour DraggedObjectBehaviour { get; private set; }

    private Vec2Int _dragPosition;
    private Directions _dragDirection;

    private bool _wasPlaying = false;

    /// <summary>
    /// Begin drag.
    /// </summary>
    public void OnDragStarted(GridObject target)
    {
        if (IsDragging)
        {
            throw new NotSupportedException("Can't start drag while already dragging.");
        }

        var level = LevelEditor.Level;

        // Remembered so that OnDragCompleted, or a failed pickup below, resumes the level only if
        // it was playing before the drag.
        _wasPlaying = level.IsPlaying;

        if (_wasPlaying)
        {
            level.Pause();
        }

        IsDragging = true;
        var behaviour = level.Controller.GetObjectBehaviour(target);
        DraggedObjectBehaviour = behaviour;

        _dragPosition = target.Cell;
        _dragDirection = target.Direction;

        DragTarget.position = DraggedObjectBehaviour.DragAnchor.position;
        DragTarget.rotation = DraggedObjectBehaviour.DragAnchor.rotation;

        // object is still placed in grid. Need to handle the dragging.
        try
        {
            behaviour.OnPickedUp(DragAnchor);
            level.Controller.RemoveObjectFromGridAndLevel(behaviour, false, true);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            // If pickup or removal throws, the drag state and the pause are undone so the next
            // OnDragStarted is not rejected.
            IsDragging = false;
            DraggedObjectBehaviour = null;
            if (_wasPlaying)
            {
                level.Play();
            }
        }
    }

    public bool IsInvolvedInDrag(GridObject gridObject)
    {
        if (DraggedObjectBehaviour == null)
        {
            return false;
        }

        if (DraggedObjectBehaviour.GridObject == gridObject)
        {
            return true;
        }

        // The pooled list goes back when the using scope ends; sub-objects are collected
        // recursively, so anything carried by the dragged object also counts as involved.
        using var _ = PooledList<GridObject>.Acquire(out var subObjects);

        DraggedObjectBehaviour.GridObject.GetSubObjectsRecursive(subObjects);

        return subObjects.Contains(gridObject);
    }

    public void OnDragUpdated(Vec3Int position)
    {
        if (!IsDragging)
        {
            throw new NotSupportedException("Can't update drag when not in dragging state");
        }

        // A cell that fails CanPlace is ignored, so _dragPosition holds the last cell that passed
        // or the object's starting cell.
        if (LevelEditor.Level.Grid.CanPlace(DraggedObjectBehaviour.GridObject, position.XZ))
        {
            _dragPosition = position.XZ;
        }
    }

    public bool OnDragCompleted()
    {
        if (!IsDragging)
        {
            throw new NotSupportedException("Can't end drag when not in dragging state");
        }

        var level = LevelEditor.Level;
        bool success = false;

        if (level == null)
        {
            // The drag state is cleared here so the next drag start can begin.
            IsDragging = false;
            DraggedObjectBehaviour = null;
            return false;
        }

        try
        {
            var endTransform = new GridTransform(_dragPosition.ToSurface(LevelEditor.Level.Grid), _dragDirection);
            success = level.Controller.TryAddObjectToGridAndLevel(DraggedObjectBehaviour, endTransform, true).Item1;

            if (!success)
            {
                // If the target cell is refused, the object is added again at the transform still
                // stored on its GridObject; an error is logged only when that also fails.
                if (!level.Controller.TryAddObjectToGridAndLevel(
                        DraggedObjectBehaviour,
                        DraggedObjectBehaviour.GridObject.Transform, true
                    ).Item1)
                {
                    Debug.LogError("Could not revert drag. This is bad. :(");
                }
            }
            // Runs whether or not placement succeeded, but an exception from either add call skips
            // it.
            DraggedObjectBehaviour.OnDroppedOff();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        IsDragging = false;
        DraggedObjectBehaviour = null;

        if (_wasPlaying)
        {
            level.Play();
        }

        return success;
    }

    public void RotateTarget(bool clockwise = true)
    {
        if (!IsDragging)
        {
            return;
        }
        // Turns the stored facing toward its Right or Left relative to the current one; the
        // visible rotation follows through LateUpdate.
        _dragDirection = _dragDirection.GetAbsoluteDirection(clockwise ? Directions.Right : Directions.Left);
    }

    public void LateUpdate()
    {
        if (DraggedObjectBehaviour == null)
        {
            return;
        }

        // update drag offset
        DragAnchor.localPosition = DraggedObjectBehaviour.transform.position - DraggedObjectBehaviour.DragAnchor.position;
        DragAnchor.localRotation = Quaternion.Inverse(DraggedObjectBehaviour.DragAnchor.rotation) * DraggedObjectBehaviour.transform.rotation;

        var position = LevelEditor.Level.View.CellToWorldGroundPosition(_dragPosition, GroundCoordinateTypes.Floor);

        if (!DraggedObjectBehaviour.HasCustomPickup)
        {
            // Objects without a custom pickup hover PickupHeight above the floor, 0.4 units by
            // default.
            position += Vector3.up * PickupHeight;
        }

        var rotation = Quaternion.LookRotation(LevelEditor.Level.View.GridToWorldDirection((Vec2Int)_dragDirection), Vector3.up);

        // A fixed step per frame covers 10 percent of the remaining distance and 20 percent of the
        // remaining rotation each LateUpdate, so how fast it moves depends on frame rate.
        DragTarget.position = Vector3.Lerp(DragTarget.position, position, PositionLerpStep);
        DragTarget.rotation = Quaternion.Lerp(DragTarget.rotation, rotation, RotationLerpStep);
    }
}
