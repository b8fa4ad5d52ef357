/*
 * Routes level-editor input to the editor, the view rotator and the camera target. Initialize
 * creates the generated Controls, subscribes the click, hold, pointer, scroll and keyboard
 * actions, and wraps each drag button in a DragDetector; Dispose disables them afterwards. A left
 * drag rotates the view and a right drag pans the camera, unless LevelEditor.OnInteraction accepts
 * the drag start, in which case the moves and the release go to the grid. Per-button DragTarget
 * fields remember where each drag went so its moves and release reach the same receiver, and
 * neither button starts a drag while the other's detector has one running.
 */
using System;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

[Serializable]
public class GridPointerInteraction
{
    /// <summary>
    /// A drag reports DragStart, then any number of DragMove events, then DragRelease, all through
    /// LevelEditor.OnInteraction.
    /// </summary>
    public enum Gestures
    {
        Click,
        PointerMove,
        DragStart,
        DragMove,
        DragRelease,
    }
    
    public enum MouseButtons
    {
        None,
        Primary,
        Secondary,
        Tertiary,
    }
    
    /// <summary>
    /// Where a drag in progress was routed. None means no drag is owned, which also lets pointer
    /// moves over UI be dropped.
    /// </summary>
    enum DragTarget
    {
        None,
        Grid,
        View,
    }
    
    public GridRaycaster Raycaster = new();
    /// <summary>
    /// Checked only by OnScroll.
    /// </summary>
    public bool IsBlockedByUI;
    public float KeyboardRotateSpeed = 1;
    public float KeyboardZoomSpeed = 1;
    public float KeyboardPanSpeed = 1;
    public float ScrollSpeed = 2;
    /// <summary>
    /// Applied only on the macOS player and editor, on top of ScrollSpeed.
    /// </summary>
    public float MacScrollMultiplier = 2;
    
    public LevelEditor LevelEditor;
    
    DragDetector _leftDragDetector;
    DragDetector _rightDragDetector;
    Controls _controls;
    [SerializeField] DragRotator ViewRotator;
    [SerializeField] CameraTarget CameraTarget;
    
    DragTarget _leftDragTarget;
    DragTarget _rightDragTarget;

    public bool IsDraggingView => ViewRotator.IsBeingDragged;

    public void Initialize(LevelEditor levelEditor)
    {
        LevelEditor = levelEditor;
        _controls = new Controls();
        _controls.Enable();
        _controls.LevelEditor.LeftClick.performed += OnLeftClick;
        _controls.LevelEditor.RightClick.performed += OnRightClick;
        _controls.LevelEditor.LMBHold.performed += OnLeftHoldPerformed;
        _controls.LevelEditor.LMBHold.canceled += OnLeftHoldCanceled;
        _controls.LevelEditor.PointerPosition.performed += OnMove;
        _controls.LevelEditor.Scroll.performed += OnScroll;
        // Scroll, WASD and QE also listen to canceled, so the released value, zero, reaches the
        // handlers and stops zooming, panning or rotating.
        _controls.LevelEditor.Scroll.canceled += OnScroll;
        
        // Both detectors read the same pointer-position action; they differ only in their drag
        // button.
        _leftDragDetector = new DragDetector(_controls.LevelEditor.LeftDragButton, _controls.LevelEditor.PointerPosition);
        _leftDragDetector.DragStarted += OnLeftDragStarted;
        _leftDragDetector.DragMoved += OnLeftDragMoved;
        _leftDragDetector.DragCompleted += OnLeftDragCompleted;
        _rightDragDetector = new DragDetector(_controls.LevelEditor.RightDragButton, _controls.LevelEditor.PointerPosition);
        _rightDragDetector.DragStarted += OnRightDragStarted;
        _rightDragDetector.DragMoved += OnRightDragMoved;
        _rightDragDetector.DragCompleted += OnRightDragCompleted;
        
        _controls.LevelEditor.WASD.performed += OnWasdUpdate;
        _controls.LevelEditor.WASD.canceled += OnWasdUpdate;
        _controls.LevelEditor.QE.performed += OnQeUpdate;
        _controls.LevelEditor.QE.canceled += OnQeUpdate;
        _controls.LevelEditor.Delete.performed += OnDelete;
        _controls.LevelEditor.RotateCCW.performed += OnRotateCCW;
        _controls.LevelEditor.RotateCW.performed += OnRotateCW;

        ViewRotator.LevelEditor = levelEditor;
    }

    public void OnScroll(InputAction.CallbackContext obj)
    {
        if (IsBlockedByUI)
        {
            return;
        }
        // With ScrollSpeed 2 and MacScrollMultiplier 2, a scroll of (0,1) reaches the rotator as
        // (0,2) on other platforms and as (0,4) on macOS.
        var multiplier = Application.platform switch
        {
            RuntimePlatform.OSXPlayer or RuntimePlatform.OSXEditor => MacScrollMultiplier,
            _ => 1f,
        };
        
        ViewRotator.OnScroll(obj.ReadValue<Vector2>()* ScrollSpeed * multiplier);
    }

    void OnQeUpdate(InputAction.CallbackContext obj)
    {
        // Keyboard shortcuts here and in the handlers below are ignored while a text field is
        // being edited, so typing neither moves the camera nor edits the selection.
        if (AnimoUI.IsEditingText)
        {
            return;
        }
        ViewRotator.NonDragRotate(_controls.LevelEditor.QE.ReadValue<float>() * KeyboardRotateSpeed);
    }

    void OnDelete(InputAction.CallbackContext obj)
    {
        if (AnimoUI.IsEditingText)
        {
            return;
        }
        LevelEditor.PerformAction(LevelEditorActions.DeleteSelection);
    }

    void OnRotateCW(InputAction.CallbackContext obj)
    {
        if (AnimoUI.IsEditingText)
        {
            return;
        }
        LevelEditor.PerformAction(LevelEditorActions.RotateSelectionClockwise);
    }

    void OnRotateCCW(InputAction.CallbackContext obj)
    {
        if (AnimoUI.IsEditingText)
        {
            return;
        }
        LevelEditor.PerformAction(LevelEditorActions.RotateSelectionCounterClockwise);
    }

    void OnWasdUpdate(InputAction.CallbackContext obj)
    {
        if (AnimoUI.IsEditingText)
        {
            return;
        }
        // Panning first clears any leftover rotation inertia.
        ViewRotator.ResetAngularVelocity();
        CameraTarget.SetMoveDirection(_controls.LevelEditor.WASD.ReadValue<Vector2>() * KeyboardPanSpeed);
    }

    public void Update()
    {
        // Inertia keeps running while text is edited; only the keyboard zoom is gated.
        ViewRotator.TryUpdateInertia();

        if (AnimoUI.IsEditingText)
        {
            return;
        }
        
        // ZX is polled every frame rather than subscribed, so a held key zooms continuously. With
        // KeyboardZoomSpeed 1, a held value of 1 feeds (0,1) per frame, and (0,0) once the key is
        // released.
        var zoom = _controls.LevelEditor.ZX.ReadValue<float>();
        
        ViewRotator.OnScroll( new Vector2(0, zoom * KeyboardZoomSpeed));
    }

    public void Dispose()
    {
        _controls.Disable();
        _leftDragDetector.Dispose();
        _rightDragDetector.Dispose();
    }

    void OnLeftClick(InputAction.CallbackContext context)
    {
        // A release that ends a drag is not treated as a click.
        if (context.phase != InputActionPhase.Performed) return;
        if (_leftDragDetector.HasStarted) return;
        ref var result = ref Raycaster.GetMouseRaycast();
        // A bubble under the pointer gets the click first unless UI was hit, and the editor only
        // sees the click when no bubble consumed it.
        if (!result.DidHitUI)
        {
            if (Raycaster.HoveredBubble && Raycaster.HoveredBubble.Click())
            {
                return;
            }
        }
        LevelEditor.OnInteraction(Gestures.Click, ref result, MouseButtons.Primary);
    }
    
    void OnRightClick(InputAction.CallbackContext context)
    {
        if (context.phase != InputActionPhase.Performed) return;
        if (_rightDragDetector.HasStarted) return;
        ref var result = ref Raycaster.GetMouseRaycast();
        if (!result.DidHitUI)
        {
            if (Raycaster.HoveredBubble && Raycaster.HoveredBubble.Click())
            {
                return;
            }
        }
        LevelEditor.OnInteraction(Gestures.Click, ref result, MouseButtons.Secondary);
    }

    void OnMove(InputAction.CallbackContext context)
    {
        if (context.phase != InputActionPhase.Performed) return;
        ref var result = ref Raycaster.GetMouseRaycast();
        // Moves over UI are dropped only when neither button owns a drag, so a drag keeps
        // receiving moves while the pointer crosses UI.
        if (result.DidHitUI && _leftDragTarget == DragTarget.None && _rightDragTarget == DragTarget.None)
            return;
        LevelEditor.OnInteraction(Gestures.PointerMove, ref result, MouseButtons.None);
    }

    /// <summary>
    /// Both the hold action and the left drag detector can start a left drag. The _leftDragTarget
    /// check turns whichever fires second into a no-op.
    /// </summary>
    void OnLeftHoldPerformed(InputAction.CallbackContext context)
    {
        if (_rightDragDetector.HasStarted) return;
        if (_leftDragTarget != DragTarget.None) return;
        ref var result = ref Raycaster.GetMouseRaycast();
        if (result.DidHitUI) return;
        // The editor gets the first claim on the drag; if it declines, the view rotator may take
        // the drag as a rotation.
        if (LevelEditor.OnInteraction(Gestures.DragStart, ref result, MouseButtons.Primary))
        {
            _leftDragTarget = DragTarget.Grid;
        }
        else
        {
            // When the triggering control is not a Pointer, the current pointer supplies the
            // position.
            var pointer = context.control as Pointer ?? Pointer.current;
            
            var pointerPosition = pointer.position.ReadValue();
            if (ViewRotator.OnDragStarted(pointerPosition))
            {
                _leftDragTarget = DragTarget.View;
            }
        }
    }
    
    void OnLeftHoldCanceled(InputAction.CallbackContext context)
    {
        // Ends the drag at whichever receiver owns it. Resetting to None afterwards lets the next
        // hold or drag start.
        switch (_leftDragTarget)
        {
            case DragTarget.Grid:
                ref var result =  ref Raycaster.GetMouseRaycast();
                LevelEditor.OnInteraction(Gestures.DragRelease, ref result, MouseButtons.Primary);
                break;
            case DragTarget.View:
                ViewRotator.OnDragCompleted();
                break;
        }
        _leftDragTarget = DragTarget.None;
    }
    
    void OnLeftDragStarted(Vector2 position)
    {
        if (_rightDragDetector.HasStarted) return;
        if (_leftDragTarget != DragTarget.None) return;
        ref var result = ref Raycaster.GetMouseRaycast();
        if (result.DidHitUI) return;
        if (LevelEditor.OnInteraction(Gestures.DragStart, ref result, MouseButtons.Primary))
        {
            _leftDragTarget = DragTarget.Grid;
        }
        else if (ViewRotator.OnDragStarted(position))
        {
            _leftDragTarget = DragTarget.View;
        }
    }
    
    void OnLeftDragMoved(Vector2 position)
    {
        switch (_leftDragTarget)
        {
            case DragTarget.Grid:
                ref var result  = ref Raycaster.GetMouseRaycast();
                LevelEditor.OnInteraction(Gestures.DragMove, ref result, MouseButtons.Primary);
                break;
            case DragTarget.View:
                ViewRotator.OnDragMoved(position);
                break;
        }
    }
    
    void OnLeftDragCompleted(Vector2 _)
    {
        switch (_leftDragTarget)
        {
            case DragTarget.Grid:
                ref var result = ref Raycaster.GetMouseRaycast();
                LevelEditor.OnInteraction(Gestures.DragRelease, ref result, MouseButtons.Primary);
                break;
            case DragTarget.View:
                ViewRotator.OnDragCompleted();
                break;
        }
        // This mirrors OnLeftHoldCanceled: whichever of the two runs first sends the release, and
        // the second finds None and does nothing.
        _leftDragTarget = DragTarget.None;
    }

    void OnRightDragStarted(Vector2 position)
    {
        if (_leftDragDetector.HasStarted) return;
        if (_rightDragTarget != DragTarget.None) return;
        // Rotation inertia is cleared at the start of any right drag, even one that is then
        // dropped because the pointer is over UI.
        ViewRotator.ResetAngularVelocity();
        ref var result = ref Raycaster.GetMouseRaycast();
        if (result.DidHitUI) return;
        // A right drag that the editor does not claim pans through CameraTarget instead of
        // rotating.
        if (LevelEditor.OnInteraction(Gestures.DragStart, ref result, MouseButtons.Secondary))
        {
            _rightDragTarget = DragTarget.Grid;
        }
        else if (CameraTarget.OnDragStarted(position))
        {
            _rightDragTarget = DragTarget.View;
        }
    }
    
    void OnRightDragMoved(Vector2 position)
    {
        switch (_rightDragTarget)
        {
            case DragTarget.Grid:
                ref var result = ref Raycaster.GetMouseRaycast();
                LevelEditor.OnInteraction(Gestures.DragMove, ref result, MouseButtons.Secondary);
                break;
            case DragTarget.View:
                CameraTarget.OnDragMoved(position);
                break;
        }
    }
    
    void OnRightDragCompleted(Vector2 _)
    {
        switch (_rightDragTarget)
        {
            case DragTarget.Grid:
                ref var result = ref Raycaster.GetMouseRaycast();
                LevelEditor.OnInteraction(Gestures.DragRelease, ref result, MouseButtons.Secondary);
                break;
            case DragTarget.View:
                CameraTarget.OnDragCompleted();
                break;
        }
        _rightDragTarget = DragTarget.None;
    }
}
