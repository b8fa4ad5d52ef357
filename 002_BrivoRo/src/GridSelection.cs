/*
 * Tracks the selected grid object by its instance id and keeps a selection marker on its cell.
 * Select resolves the id to a behaviour, refuses non-character objects the editor can't edit, then
 * clears the selection flag on the old behaviour and sets it on the new one. Update runs every
 * frame: it reselects when the grid changes, clears the selection when the level changes or the
 * object is destroyed or transformed, and moves the marker.
 */
using System;
using BrivoRo.Animo;
using UnityEngine;

[Serializable]
public class GridSelection
{
    LevelEditor _editor;
    
    [SerializeField] Transform SelectionIndicator;
    
    [ReadOnly]
    public Guid? Current;
    public GridObject CurrentGridObject =>
        Current.HasValue && Level != null ? Level.Grid.GetObjectById(Current.Value) : null;

    public GridObjectBehaviour CurrentBehaviour =>
        Current.HasValue && Level != null ? Level.Controller.GetObjectBehaviour(Current.Value) : null;
    
    /// <summary>
    /// These weak references remember the last grid and level seen, for change detection, without
    /// keeping them alive.
    /// </summary>
    readonly WeakReference<VoxelGrid> _lastGrid = new(null);
    readonly WeakReference<Level> _lastLevel = new(null);

    Level Level => _editor ? _editor.Level : null;
    VoxelGrid Grid => Level ? Level.Grid : null;

    public void Initialize(LevelEditor editor)
    {
        _editor = editor;
        OnGridChanged(editor.Level);
    }

    /// <summary>
    /// A null argument becomes a null id, which deselects.
    /// </summary>
    public bool Select(GridObjectBehaviour behaviour) => Select(behaviour?.GridObject.InstanceId);
    public bool Select(GridObject obj) => Select(obj?.InstanceId);
    public bool SelectCharacter(int? characterId) => Select(Grid?.GetCharacter(characterId)?.InstanceId);
    public bool SelectNull() => Select((Guid?)null);

    public bool Select(Guid? instanceId)
    {
        if (null == Level) return false;
        var prevBehaviour = CurrentBehaviour;
        var nextBehaviour = instanceId == null ? null : Level.Controller.GetObjectBehaviour(instanceId.Value);
        // Characters can be selected even when CanEdit refuses. A refused object leaves the
        // previous selection untouched and returns false.
        if (nextBehaviour != null && nextBehaviour is not CharacterBehaviour && !_editor.CanEdit(nextBehaviour))
        {
            return false;
        }
        
        Current = instanceId;
        if (prevBehaviour)
        {
            prevBehaviour.SetIsSelected(false);
        }
        if (nextBehaviour)
        {
            nextBehaviour.SetIsSelected(true);
        }
        UpdateMarker();
        // Returns true only when something is now selected, so SelectNull always returns false.
        return instanceId != null;
    }

    public void Update()
    {
        _lastGrid.TryGetTarget(out var prevGrid);
        if (Grid != prevGrid)
        {
            _lastGrid.SetTarget(Grid);
            OnGridChanged(Level);
        }
        
        _lastLevel.TryGetTarget(out var prevLevel);
        if (Level != prevLevel)
        {
            SelectNull();
            _lastLevel.SetTarget(Level);
        }

        if (CurrentGridObject?.WasDestroyedOrTransformed ?? false)
        {
            SelectNull();
        }
        
        UpdateMarker();
    }

    void UpdateMarker()
    {
        var pos = GetWorldPosition();
        SelectionIndicator.gameObject.SetActive(pos != null);
        if (pos != null)
        {
            SelectionIndicator.position = pos.Value;
        }
    }

    void OnGridChanged(Level level)
    {
        if (!level) return;
        // Reapplies the current id so the selection flags and the marker are rebuilt against the
        // new grid.
        Select(Current);
    }

    public Vector3? GetWorldPosition()
    {
        if (Current == null)
            return null;

        // The marker is hidden while dragging and for objects that are not on the grid.
        if (_editor.Dragger.IsDragging)
            return null;

        var obj = CurrentGridObject;
        return obj is not { IsOnGrid: true }
            ? null
            : Level.View.CellToWorldGroundPosition(obj.Cell);
    }
}
