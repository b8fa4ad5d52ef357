/*
 * Moves the point the camera looks at across a horizontal plane at the point's own height, using
 * one of three inputs: following a transform, dragging the ground under the pointer, or a move
 * direction with acceleration and deceleration. Drag and move input both clear any follow target.
 * Update keeps the point within MaxDimension times CameraLimitMultiplier of ClampCentre, values
 * that CameraController sets each frame.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class CameraTarget : MonoBehaviour
{
    [Tooltip("Grid size will be multiplied by this amount to get camera limit.")]
    [SerializeField] float CameraLimitMultiplier = 3f;
    public float MaxDimension { get; set; }
    public Vector3 ClampCentre { get; set; }

    public CameraController CameraController;
    Camera Camera => CameraController.Camera;

    [SerializeField]float FollowLerpAmount = 16f;

    bool _isDragging;
    Vector3 _originalDragWorldPoint;
    Vector3 _originalTargetDirectionFromCam;
    [SerializeField] float NonDragMoveSpeed = 1f;
    [Tooltip("Speed gain per second.")]
    [SerializeField] float NonDragAcceleration = 1f;
    [Tooltip("Speed gain per second.")]
    [SerializeField] float NonDragDeceleration = 1f;
    [FormerlySerializedAs("nonDragVelocity"),SerializeField, ReadOnly] Vector3 NonDragVelocity;
    Vector3 _nonDragMoveDirection;
    Vector3 _oldPosition;
    
    Transform _followTarget;

    public void Follow(Transform target)
    {
        _followTarget = target;
    }

    /// <summary>
    /// Returns false, and no drag starts, when the screen ray misses the plane, such as when
    /// pointing above the horizon. Otherwise it records the grabbed world point and the view
    /// direction that later drag moves project along.
    /// </summary>
    public bool OnDragStarted(Vector2 position)
    {
        var worldPoint = GetPlanePoint(position);
        if (worldPoint == null)
            return false;

        _originalDragWorldPoint = worldPoint.Value;
        _originalTargetDirectionFromCam = (transform.position - Camera.transform.position).normalized;
        _isDragging = true;
        _followTarget = null;
        return true;
    }
    /// <summary>
    /// Keeps the grabbed point under the pointer. The offset from the current hit to the camera is
    /// added to the original grab point, and that spot is cast back onto the plane along the
    /// original view direction.
    /// </summary>
    public void OnDragMoved(Vector2 position)
    {
        var worldPoint = GetPlanePoint(position);
        if (worldPoint == null)
            return;

        var startDelta = Camera.transform.position - worldPoint.Value;
        var centreWorldPoint = _originalDragWorldPoint + startDelta;
        
        var plane = new Plane(Vector3.up, transform.position);
        var ray = new Ray(centreWorldPoint, _originalTargetDirectionFromCam);
        plane.Raycast(ray, out var enter);
        transform.position = ray.GetPoint(enter);
    }

    Vector3? GetPlanePoint(Vector2 position)
    {
        var plane = new Plane(Vector3.up, transform.position);
        var ray = Camera.ScreenPointToRay(new Vector3(position.x, position.y, 0));
        if(!plane.Raycast(ray, out var enter))
            return null;
        return ray.GetPoint(enter);
    }
    
    public void OnDragCompleted()
    {
        _isDragging = false;       
    }

    /// <summary>
    /// The direction is read in camera space, flattened onto the ground and renormalized, then
    /// scaled by the input's own length. A zero direction stops acceleration and lets Update
    /// decelerate.
    /// </summary>
    public void SetMoveDirection(Vector2 direction)
    {
        var magnitude = direction.magnitude;
        _followTarget = null;
        _nonDragMoveDirection = direction.ToVector3XZ();
        _nonDragMoveDirection = Camera.transform.TransformDirection(_nonDragMoveDirection);
        _nonDragMoveDirection = Vector3.ProjectOnPlane(_nonDragMoveDirection, Vector3.up).normalized * magnitude;
    }

    /// <summary>
    /// Only the horizontal offset is limited; a clamped point takes ClampCentre's height. For
    /// example, MaxDimension 10 with multiplier 3 allows 30 units.
    /// </summary>
    void ClampPosition()
    {
        var direction = transform.position - ClampCentre;
        direction.y = 0f;
        var maxMagnitude = MaxDimension * CameraLimitMultiplier;
        if (direction.magnitude > maxMagnitude)
        {
            direction = direction.normalized * maxMagnitude;
            transform.position = new Vector3(direction.x, 0f, direction.z) + ClampCentre;
        }
    }
    
    void Update()
    {
        ClampPosition();
        
        // Following takes priority over drag and inertia, and dragging zeroes any inertia.
        if(_followTarget)
        {
            transform.position = Vector3.Lerp(transform.position, _followTarget.position, FollowLerpAmount * Time.deltaTime);
            return;
        }
        
        if(_isDragging)
        {
            NonDragVelocity = Vector3.zero;
            return;
        }
        
        // Any movement since the last frame that this inertia code did not make, such as a drag,
        // clamp or follow, resets velocity so that inertia does not resume from a stale speed.
        if (Vector3.Distance(transform.position, _oldPosition) > Mathf.Epsilon)
        {
            NonDragVelocity = Vector3.zero;
        }
        
        if (_nonDragMoveDirection.sqrMagnitude > Mathf.Epsilon)
        {
            NonDragVelocity = Vector3.MoveTowards(NonDragVelocity, _nonDragMoveDirection * NonDragMoveSpeed, NonDragAcceleration * Time.deltaTime);
            // NonDragVelocity is per second, so it is scaled by deltaTime before being added, and
            // the distance moved does not depend on frame rate.
            transform.position += NonDragVelocity * Time.deltaTime;
        }
        else if (NonDragVelocity.sqrMagnitude > Mathf.Epsilon)
        {
            // With no input, velocity eases to zero, losing NonDragDeceleration units per second
            // every second.
            NonDragVelocity = Vector3.MoveTowards(NonDragVelocity, Vector3.zero, NonDragDeceleration * Time.deltaTime);
            transform.position += NonDragVelocity * Time.deltaTime;
        }

        _oldPosition = transform.position;
    }
}
