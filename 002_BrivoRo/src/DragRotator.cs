/*
 * Rotates the level editor's camera root about the world up axis from horizontal drags and lets
 * the drag carry on as decaying inertia afterwards. It also supports a scripted constant spin and
 * scroll zoom. A drag source feeds the start, move and completion methods in that order, while
 * TryUpdateInertia runs each frame to apply the spin or the coasting rotation. OnDragStarted,
 * NonDragRotate and OnScroll do nothing while UIState disables camera movement.
 */
using BrivoRo.Animo;
using UnityEngine;

[System.Serializable]
public class DragRotator
{
    [Tooltip("Speed of rotating when dragging.")]
    [SerializeField]
    float RotationRate = 180;

    [Tooltip("Applies while angular velocity is not 0. Applied after rotation.")]
    [SerializeField]
    float Drag = 500;

    [Tooltip("Only applies angular velocity damping when speed is above this amount.")]
    [SerializeField]
    float DampThreshold = 500;

    [Tooltip("Effects degree of damping to apply. Higher is less damping. Applied after drag.")]
    [Range(0.0f, 1.0f)]
    [SerializeField]
    float DampMultiplier = 0.5f;

    [Tooltip("Clamps angular speed below this amount.")]
    [SerializeField]
    float MaxAngularSpeed = 1000;

    [Tooltip("Stop the rotation when angular speed falls below this amount.")]
    [Range(0.0f, 0.1f)]
    [SerializeField]
    float StopSpeed = 0.01f;
    [Range(0.0f, 1.0f)]
    public float NonDragSpeedLerpRate = 0.5f;

    public LevelEditor LevelEditor { get; set; }
    public Transform Target => LevelEditor.CameraRotationRoot;

    public bool IsBeingDragged => lastDragPosition != null;

    private Vector2? lastDragPosition;
    private float lastDragTime;
    private float angularVelocity;

    private float TargetNonDragSpeed;
    private float CurrentNonDragSpeed;

    public void ResetAngularVelocity()
    {
        angularVelocity = 0;
    }
    public bool OnDragStarted(Vector2 position)
    {
        if (!UIState.Instance.IsCameraMoveEnabled)
        {
            return false;
        }

        ResetAngularVelocity();

        lastDragPosition = position;
        lastDragTime = Time.realtimeSinceStartup;

        return true;
    }

    public void OnDragMoved(Vector2 position)
    {
        if (lastDragPosition == null)
        {
            return;
        }

        // A drag across the full screen width turns the target by minus RotationRate degrees, -180
        // by default, so dragging right gives a negative turn.
        var rotation = (position.x - lastDragPosition.Value.x) / Screen.width * -RotationRate;
        Target.Rotate(Vector3.up, rotation);

        // Gives degrees per second since the previous move; dividing by at least Time.deltaTime
        // avoids a huge or infinite rate when two moves come at the same time.
        angularVelocity = rotation / Mathf.Max(Time.realtimeSinceStartup - lastDragTime, Time.deltaTime);
        angularVelocity = Mathf.Clamp(angularVelocity, -MaxAngularSpeed, MaxAngularSpeed);

        lastDragPosition = position;
        lastDragTime = Time.realtimeSinceStartup;
    }

    public void OnDragCompleted()
    {
        lastDragPosition = null;
    }

    public void NonDragRotate(float speed)
    {
        if (!UIState.Instance.IsCameraMoveEnabled)
        {
            return;
        }
        ResetAngularVelocity();
        lastDragPosition = null;
        TargetNonDragSpeed = speed;
    }

    public void TryUpdateInertia()
    {
        // While a drag is held and no scripted spin is requested, the spin stops at once instead
        // of easing out.
        if (TargetNonDragSpeed == 0 && lastDragPosition != null)
        {
            CurrentNonDragSpeed = 0;
        }
        else
        {
            // Closes NonDragSpeedLerpRate of the remaining gap each call; this spin is in degrees
            // per call, not scaled by frame time, and any non-zero value skips inertia below.
            CurrentNonDragSpeed = Mathf.Lerp(CurrentNonDragSpeed, TargetNonDragSpeed, NonDragSpeedLerpRate);
        }

        if (CurrentNonDragSpeed != 0)
        {
            Target.Rotate(
                Vector3.up,
                CurrentNonDragSpeed
            );

            return;
        }

        if (lastDragPosition != null || Mathf.Abs(angularVelocity) < StopSpeed)
        {
            return;
        }

        // Example: with angularVelocity 300 and a 0.02 s frame, the target turns 6 degrees and
        // Drag 500 removes 10, leaving 290.
        var rotation = angularVelocity * Time.unscaledDeltaTime;
        Target.Rotate(Vector3.up, rotation);

        var deceleration = Mathf.Sign(angularVelocity) * Time.unscaledDeltaTime * Drag;
        if (Mathf.Abs(angularVelocity) < Mathf.Abs(deceleration))
        {
            // stop to prevent cross-zero oscillation
            angularVelocity = 0;
        }
        else
        {
            angularVelocity -= deceleration;
        }

        if (Mathf.Abs(angularVelocity) > DampThreshold)
        {
            // Mathf.Lerp clamps its factor, so at 60 fps or slower the multiplier equals
            // DampMultiplier, 0.5 by default, while at 120 fps it is 0.25 and removes more speed.
            var dampMultiplier = DampMultiplier * Mathf.Lerp(0f, 1f, Time.unscaledDeltaTime * 60f);
            angularVelocity *= dampMultiplier;
        }
    }

    public void OnScroll(Vector2 readValue)
    {
        if (!UIState.Instance.IsCameraMoveEnabled)
        {
            return;
        }

        LevelEditor.CameraController.DeltaZoom += readValue;
    }
}
