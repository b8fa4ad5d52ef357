/*
 * Drives a Cinemachine camera rig from a normalized zoom value and a movable center point. Each
 * LateUpdate it refreshes the follow target's pan limits and swaps the active virtual camera when
 * IsInTrainingView changes. It then folds in scroll input from DeltaZoom, smooths zoom toward its
 * target and advances any world blend started by BlendTo. Finally it applies zoom to the current
 * mode's dolly cart position, rig scale and field of view. While Cinemachine blends between the
 * two cameras, scale and FOV are mixed from both modes' curves. The Focus overloads steer the
 * shared CameraTarget.
 */
using Cinemachine;
using System;
using BrivoRo.Animo.Constants;
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(CinemachineBrain))]
public class CameraController : MonoBehaviour
{
    [Serializable]
    public class CameraMode
    {
        public CinemachineVirtualCamera Camera;
        public CinemachineDollyCart Cart;
        public AnimationCurve ScaleCurve = AnimationCurve.Linear(0f, 0.3f, 1f, 1.5f);
        public AnimationCurve FOVCurve = AnimationCurve.Linear(0f, 60f, 1f, 20f);
    }

    [Header("User Camera Limits")]
    [Tooltip("Rate of smooth zoom interpolation.")]
    [SerializeField] float ZoomSpeed = 1f;
    [Tooltip("Adjustment to raw scroll input.")]
    [SerializeField] float ScrollMultiplier = 0.25f;

    [SerializeField] float TrainingCloudRadius = 20f;
    
    [SerializeField] AnimationCurve WorldBlendCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    /// <summary>
    /// Zoom always lives in 0..1; BlendTo resets the target back to this value.
    /// </summary>
    const float DefaultZoom = 0.5f;
    float _lastZoom = DefaultZoom;
    float _zoom = DefaultZoom;
    float _targetZoom = DefaultZoom;
    /// <summary>
    /// Seconds spent at the current zoom, used only for the linger analytic.
    /// </summary>
    float _timeInZoom;
    float _zoomVelocity;
    
    public LevelEditor LevelEditor;
    [SerializeField] public CinemachineBrain Brain;
    [SerializeField] Transform Center;
    [SerializeField] CameraTarget FixedFollowTarget;

    [FormerlySerializedAs("IslandCurves")]
    [SerializeField] CameraMode StandardMode;
    [FormerlySerializedAs("CloudCurves")]
    [SerializeField] CameraMode TrainingMode;

    bool _wasBlending;
    float _blendTimer;
    Vector3 _blendTargetPosition;
    Vector3 _centerStartPosition;
    bool _didSwitchMode;
    
    Transform _ephemeralTarget;

    public event Action BlendCompleted;
    public event Action BlendStarted;

    CinemachineBrain _brain;
    public bool IsInTrainingView {get; set;} = false;
    
    CameraMode Curves => IsInTrainingView ? TrainingMode : StandardMode;
    CinemachineVirtualCamera FixedCamera => Curves.Camera;
    /// <summary>
    /// Blend length is the time of the curve's last key, for example 1 second for the default
    /// ease-in-out curve.
    /// </summary>
    float BlendDuration => WorldBlendCurve[WorldBlendCurve.length - 1].time;
    public Camera Camera => _brain.OutputCamera;
    public GridPointerInteraction Interaction { get; set; }

    /// <summary>
    /// Scroll input accumulated between frames, consumed and reset each LateUpdate; only y is used,
    /// and a positive y lowers the target zoom.
    /// </summary>
    public Vector2 DeltaZoom;

    /// <summary>
    /// Detaches the follow target and glides Center from where it is now to position along
    /// WorldBlendCurve. BlendStarted fires now, and BlendCompleted fires in the first LateUpdate
    /// after the timer passes BlendDuration.
    /// </summary>
    public void BlendTo(Vector3 position)
    {
        FixedFollowTarget.Follow(null);
        _wasBlending = true;
        _blendTargetPosition = position;
        _centerStartPosition = Center.position;
        _blendTimer = 0f;

        BlendStarted?.Invoke();

        _targetZoom = DefaultZoom;
    }

    void Focus(Transform target, float? zoom = null)
    {
        FixedFollowTarget.Follow(target);

        if (zoom != null)
            _targetZoom = Mathf.Clamp01(zoom.Value);
    }

    /// <summary>
    /// A null target clears following through the ?. operator; a given zoom is clamped to 0..1.
    /// </summary>
    public void Focus(GridObjectBehaviour target, float? zoom = null)
    {
        FixedFollowTarget.Follow(target?.CameraPivotAnchor);

        if (zoom != null)
            _targetZoom = Mathf.Clamp01(zoom.Value);
    }

    /// <summary>
    /// Reuses one hidden transform, so each call moves the same object and replaces any earlier
    /// position focus.
    /// </summary>
    public void Focus(Vector3 position, float? zoom = null)
    {
        _ephemeralTarget.position = position;
        Focus(_ephemeralTarget, zoom);
    }

    /// <summary>
    /// Creates the ephemeral target under LevelEditor, so LevelEditor must be assigned before
    /// Awake.
    /// </summary>
    void Awake()
    {
        var target = new GameObject();
        target.transform.parent = LevelEditor.transform;
        _ephemeralTarget = target.transform;
        _brain = GetComponent<CinemachineBrain>();
    }

    /// <summary>
    /// Reports a zoom level only when the user leaves it after staying over half a second. The
    /// floats are compared exactly, so any SmoothDamp motion counts as a change.
    /// </summary>
    void CaptureZoomAnalytic()
    {
        if (_lastZoom != _zoom)
        {
            // they've zoomed in/out, check to see if they lingered on the last zoom for too long
            const float maxAttentionSpan = 0.5f;
            if (_timeInZoom > maxAttentionSpan)
                Analytics.ZoomLinger(_lastZoom, _timeInZoom);

            _timeInZoom = 0f;
        }
        else
            _timeInZoom += Time.deltaTime;

        _lastZoom = _zoom;
    }

    void LateUpdate()
    {
        UpdateFixedFollowTarget();

        // Kept for this frame so GetScale and GetFOV treat the switch frame as a blend even before
        // Cinemachine reports ActiveBlend.
        _didSwitchMode = TryUpdateActiveCamera();

        Vector2 delta = DeltaZoom;
        DeltaZoom = Vector2.zero;

        if (!LevelEditor.GridInteraction.IsBlockedByUI)
        {
            // Dividing by screen height makes the change independent of resolution: a delta.y of
            // 1080 on a 1080-pixel screen with a multiplier of 0.25 lowers the target by 0.25.
            _targetZoom -= ScrollMultiplier * delta.y / Screen.height;
            _targetZoom = Mathf.Clamp01(_targetZoom);
        }
        // ZoomSpeed is SmoothDamp's smoothing time, so a larger value approaches the target more
        // slowly.
        _zoom = Mathf.SmoothDamp(_zoom, _targetZoom, ref _zoomVelocity, ZoomSpeed);

        CaptureZoomAnalytic();

        if (_blendTimer < BlendDuration)
        {
            var t = WorldBlendCurve.Evaluate(_blendTimer);
            Center.position = Vector3.Lerp(_centerStartPosition, _blendTargetPosition, t);
            _blendTimer += Time.deltaTime;
        }
        else
        {
            if(_wasBlending)
                BlendCompleted?.Invoke();

            _wasBlending = false;
        }

        Curves.Cart.m_Position = _zoom;
        Curves.Cart.transform.parent.localScale = Vector3.one * GetScale(_zoom, _didSwitchMode);
        FixedCamera.m_Lens.FieldOfView = GetFOV(_zoom, _didSwitchMode);

        _didSwitchMode = false;
    }

    bool TryUpdateActiveCamera()
    {
        var isUpToDate = TrainingMode.Camera.gameObject.activeSelf == IsInTrainingView;
        if (isUpToDate)
            return false;

        StandardMode.Camera.gameObject.SetActive(!IsInTrainingView);
        TrainingMode.Camera.gameObject.SetActive(IsInTrainingView);
        return true;
    }

    /// <summary>
    /// Outside a blend, the current mode's curve decides. During a blend, both curves are sampled
    /// at the same zoom and mixed by blend progress.
    /// </summary>
    float GetScale(float t, bool didSwitchMode)
    {
        if (_brain.ActiveBlend == null && !didSwitchMode)
            return Curves.ScaleCurve.Evaluate(t);
        
        var blend = NormalizedCameraBlend();
        var standard = StandardMode.ScaleCurve.Evaluate(t);
        var training = TrainingMode.ScaleCurve.Evaluate(t);
        return InterpolateMode(standard, training, blend);
    }

    float GetFOV(float t, bool didSwitchMode)
    {
        if (_brain.ActiveBlend == null && !didSwitchMode)
            return Curves.FOVCurve.Evaluate(t);
        
        var blend = NormalizedCameraBlend();
        var standard = StandardMode.FOVCurve.Evaluate(t);
        var training = TrainingMode.FOVCurve.Evaluate(t);
        return InterpolateMode(standard, training, blend);
    }

    /// <summary>
    /// Fraction of the running Cinemachine blend already elapsed, for example 0.25 s into a 1 s
    /// blend gives 0.25. It is 0 when no blend runs, as on the switch frame.
    /// </summary>
    float NormalizedCameraBlend()
    {
        return _brain.ActiveBlend == null
            ? 0f
            : _brain.ActiveBlend.TimeInBlend / _brain.ActiveBlend.Duration;
    }

    /// <summary>
    /// Always goes from the mode being left toward the mode being entered: when entering training
    /// with t of 0.25, the result is 75% standard and 25% training.
    /// </summary>
    float InterpolateMode(float standard, float training, float t)
    {
        return IsInTrainingView
            ? Mathf.Lerp(standard, training, t)
            : Mathf.Lerp(training, standard, t);
    }

    /// <summary>
    /// In MultiCloud mode the pan limit is a fixed radius around the training cloud's pivot.
    /// Otherwise it is the larger horizontal grid side around the level view's centre, which
    /// CameraTarget then scales by its multiplier.
    /// </summary>
    void UpdateFixedFollowTarget()
    {
        if(!LevelEditor) 
            return;
        
        if(LevelManager.Instance.Mode == LevelManagerModes.MultiCloud)
        {
            FixedFollowTarget.MaxDimension = TrainingCloudRadius;
            FixedFollowTarget.ClampCentre = LevelManager.Instance.TrainingCloud.CameraPivotTarget.position;
            return;
        }

        var level = LevelEditor.Level;
        if (level == null)
            return;

        var gridSize = level.Grid.Size;
        FixedFollowTarget.MaxDimension = Mathf.Max(gridSize.X, gridSize.Z);
        FixedFollowTarget.ClampCentre = level.View.GetCentre();            
    }

}
