/*
 * Base class for level-editor tools: once per frame it turns the mouse raycast into a ToolTarget
 * that subclasses act on in OnInteract. Interact refreshes that state before dispatching, so a
 * tool sees the current target even if Update has not yet run this frame. Object-raycast tools
 * keep a sticky interaction target chosen from the candidates under the mouse, which
 * CycleInteractionTarget steps through when several objects share a spot. Initialize must run
 * before Update, since Update reads LevelEditor.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;
using UnityEngine;

[System.Serializable]
public abstract class LevelEditorTool
{
    public CursorData DefaultCursorData;
    private GridObjectBehaviour? _interactionTarget;

    public abstract RaycastTypes RaycastType { get; }
    public abstract LevelEditorTools ToolType { get; }
    public LevelEditor LevelEditor { get; private set; }
    public LevelManager LevelManager => LevelEditor.LevelManager;
    /// <summary>
    /// Both use the implicit bool test on the level, so a missing level gives null.
    /// </summary>
    public VoxelGrid? Grid => LevelManager.Level ? LevelManager.Level.Grid : null;
    public Level? Level => LevelManager.Level ? LevelManager.Level : null;
    public ToolTarget? Target { get; protected set; }

    /// <summary>
    /// Frame of the last Update, so repeated calls in one frame do no extra work; -1 means never
    /// updated.
    /// </summary>
    private int _lastInteractionFrame = -1;
    public List<GridObjectBehaviour> _interactionCandidates = new();

    protected abstract bool OnInteract(GridPointerInteraction.Gestures gesture, ref GridRaycaster.Result raycast, GridPointerInteraction.MouseButtons pointerIndex);

    public virtual void Initialize(LevelEditor levelEditor)
    {
        LevelEditor = levelEditor;
    }

    public virtual void OnEnable()
    {
    }

    public bool Interact(GridPointerInteraction.Gestures gesture, ref GridRaycaster.Result raycast, GridPointerInteraction.MouseButtons pointerIndex)
    {
        Update();
        return OnInteract(gesture, ref raycast, pointerIndex);
    }

    protected virtual bool CanInteractWith(GridObjectBehaviour? behaviour)
    {
        return behaviour is { isActiveAndEnabled: true };
    }

    public virtual void OnDisable()
    {
    }

    public virtual void Update()
    {
        // Only update this once a frame for performance reasons
        if (_lastInteractionFrame == Time.frameCount)
            return;
        _lastInteractionFrame = Time.frameCount;

        // The mouse raycast is taken by reference from the raycaster, not from the gesture that
        // triggered Interact.
        ref var raycast = ref LevelEditor.Raycaster.GetMouseRaycast();

        _interactionCandidates.Clear();
        if (RaycastType == RaycastTypes.Object)
        {
            GetInteractionCandidates(ref raycast, _interactionCandidates);
            // The previous target stays chosen while it is still under the mouse; otherwise the
            // topmost candidate takes over.
            if (_interactionTarget != null && !_interactionCandidates.Contains(_interactionTarget))
                _interactionTarget = null;
            if (_interactionTarget == null && _interactionCandidates.Count != 0)
                _interactionTarget = _interactionCandidates[0];
        }
        else
        {
            // Tile tools never hold an object target.
            _interactionTarget = null;
        }

        // Only calculate a valid target when not dragging
        Target = LevelEditor.GridInteraction.IsDraggingView ? null 
            : ToolTarget.GetTarget(RaycastType, Level, ref raycast, 
                _interactionTarget);
    }

    /// <summary>
    /// Should return all visible and non-hidden <see cref="GridObjectBehaviour"/> behind the mouse raycast, from topmost to bottommost.
    /// Topmost should be prioritized when multiple objects originate from the same point (e.g. items on top of a floor)
    /// </summary>
    protected virtual int GetInteractionCandidates(ref GridRaycaster.Result raycast, List<GridObjectBehaviour> interactionCandidates)
    {
        if (Level == null)
            return 0;
        
        int candidatesFound = 0;

        var hitObject = raycast.DidHitObject && CanInteractWith(raycast.HitObjectBehaviour) ? raycast.HitObjectBehaviour : null;
        if (hitObject != null)
        {
            // The list may be null, in which case candidates are only counted.
            interactionCandidates?.Add(hitObject);
            candidatesFound++;
        }

        var cell = ToolTarget.GetRaycastCell(ref raycast);
        if (cell == null)
            return candidatesFound;
        
        var levelObjects = Level.Grid.GetObjectsAt(cell.Value);
        foreach (var obj in levelObjects)
        {
            // Visual object and object behaviour should always exist for active objects on a level 
            var behaviour = Level.Controller.GetObjectBehaviour(obj);
            // Skips the directly hit object so it is not listed twice.
            if (behaviour == null || behaviour == hitObject || !CanInteractWith(behaviour))
                continue;

            interactionCandidates?.Add(behaviour);
            candidatesFound++;
        }

        return candidatesFound;
    }

    protected virtual ToolTarget? CycleInteractionTarget(ref GridRaycaster.Result raycast)
    {
        int count = _interactionCandidates.Count;
        if (count == 0)
        {
            _interactionTarget = null;
        }
        else if (_interactionTarget == null || count == 1)
        {
            _interactionTarget = _interactionCandidates[0];
        }
        else
        {
            // Steps to the next candidate and wraps; with three candidates, index 2 goes back to
            // 0, and a target no longer listed gives IndexOf -1 and so index 0.
            int index = (_interactionCandidates.IndexOf(_interactionTarget) + 1) % count;
            _interactionTarget = _interactionCandidates[index];
        }

        // Only calculate a valid target when not dragging
        Target = LevelEditor.GridInteraction.IsDraggingView ? null
            : ToolTarget.GetTarget(RaycastType, Level, ref raycast, _interactionTarget);

        return Target;
    }

    /// <summary>
    /// Subclasses may override to change the cursor; the base returns the serialized default.
    /// </summary>
    public virtual CursorData GetCursorData()
    {
        return DefaultCursorData;
    }
}
