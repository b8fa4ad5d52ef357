/*
 * Turns a hold action and a pointer-move action into drag events, with a small distance threshold
 * separating a press from a drag. A drag starts only once the pointer has moved at least 0.1 inch
 * from where it was first seen during the press. Releasing before that raises DragCancelled;
 * releasing after it raises DragCompleted with the last position. Dispose unhooks the three input
 * callbacks attached in the constructor.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

public class DragDetector : IDisposable
{
    public event Action<Vector2> DragStarted;
    public event Action<Vector2> DragMoved;
    public event Action<Vector2> DragCompleted;
    public event Action DragCancelled;

    private bool isDown;
    private Vector2? pressPosition;
    private Vector2 lastPosition;
    private readonly Action onDispose;

    private const float slopInches = 0.1f;

    public bool HasStarted { get; private set; }
    public Vector2 InitialPosition { get; private set; }

    public DragDetector(InputAction hold, InputAction move)
    {
        hold.performed += OnPressed;
        hold.canceled += OnReleased;
        move.performed += OnMoved;

        onDispose = () =>
        {
            hold.performed -= OnPressed;
            hold.canceled -= OnReleased;
            move.performed -= OnMoved;
        };
    }

    public void Dispose()
    {
        onDispose();
    }

    private void OnPressed(InputAction.CallbackContext context)
    {
        isDown = true;
    }
    private void OnMoved(InputAction.CallbackContext context)
    {
        if (!isDown)
        {
            return;
        }

        lastPosition = context.ReadValue<Vector2>();

        if (!HasStarted)
        {
            // The press origin comes from the first move event after the press, because OnPressed
            // reads no position.
            pressPosition ??= lastPosition;

            var delta = lastPosition - pressPosition.Value;

            // The distance moved is what gets converted and compared to the inch threshold.
            if (InputUtility.PixelsToInches(delta.magnitude) >= slopInches)
            {
                StartDrag(lastPosition);
            }
        }
        else
        {
            DragMoved?.Invoke(lastPosition);
        }
    }
    private void OnReleased(InputAction.CallbackContext context)
    {
        isDown = false;

        if (HasStarted)
        {
            DragCompleted?.Invoke(lastPosition);
            HasStarted = false;
        }
        else
        {
            // Clearing the origin lets the next press record a fresh one.
            pressPosition = null;
            DragCancelled?.Invoke();
        }
    }

    private void StartDrag(Vector2 position)
    {
        InitialPosition = pressPosition.Value;
        // InitialPosition keeps the origin for listeners while pressPosition is cleared for the
        // next press.
        pressPosition = null;

        HasStarted = true;

        DragStarted?.Invoke(position);
    }
}
