/*
 * Animates a projectile's pivot along the path of a roll or arc launch intent. BeforeStep records
 * whether the object was held. AfterStep picks up the issued intent and clears the cached start.
 * LateUpdate then, inside the turn-progress window from GetTurnRange, maps progress through
 * TravelSpeed to a fractional path index. It cuts the path into segments at landings, bounces,
 * ricochets and the end, and samples a line, half parabola or full parabola for the pivot's
 * position while rolling it about a horizontal axis. With no intent, or outside the window, the
 * pivot sits at HomePosition.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Tools;
using UnityEngine;

public abstract class ProjectileBehaviour : HoldableObjectBehaviour
{
    /// <summary>
    /// Maps normalized time in the turn window to normalized progress along the path; the default
    /// is linear.
    /// </summary>
    public AnimationCurve TravelSpeed = AnimationCurve.Linear(0, 0, 1, 1);
    /// <summary>
    /// Multiplied by dt, which is progress in path indices per frame, so this is effectively
    /// degrees per path point travelled rather than per second.
    /// </summary>
    public float RotationSpeedDegsPerSec = 360;

    [UnityEngine.Serialization.FormerlySerializedAs("BallPivot")]
    public UnityEngine.Transform Pivot;

    /// <summary>
    /// x and y bound the TurnProgress window in which roll paths animate, e.g. 2/9 to 8/9; arcs use
    /// ArcTurnDuration.
    /// </summary>
    [MinMaxSlider] public Vector2 RollTurnDuration = new Vector2(2f / 9f, 8f / 9f);
    [MinMaxSlider] public Vector2 ArcTurnDuration = new Vector2(2f / 9f, 8f / 9f);

    /// <summary>
    /// Pivot local position captured in Awake and restored whenever no animation applies.
    /// </summary>
    [Header("State"), ReadOnly] public Vector3 HomePosition;
    /// <summary>
    /// World position of path index 0, cached once per step. When the object was held, index 0 maps
    /// to the pivot's current position, which moves every frame, so recomputing it would shift
    /// every segment.
    /// </summary>
    [ReadOnly] public Vector3? StartPosition;

    private ProjectileIntent _intent;
    private bool _wasHeld;
    private float _previousT;

    [AnimatorParameter]
    public int Anim_WasLaunched;
    
    /// <summary>
    /// Path index span and world points of one travel segment; the relative heights of start,
    /// highest and end select the curve used to sample it.
    /// </summary>
    private struct LineSegment
    {
        public int StartIndex;
        public int EndIndex;
        public Vector3 StartPoint;
        public Vector3 HighestPoint;
        public Vector3 EndPoint;
    }

    /// <summary>
    /// Height of the pivot above the object's root, added to every grid-to-world conversion so the
    /// ball sits on the surface rather than in it.
    /// </summary>
    private float _ballRadius;

    protected override void Awake()
    {
        HomePosition = Pivot.localPosition;
        _ballRadius = Pivot.position.y - transform.position.y;
    }

    protected void LateUpdate()
    {
        if (_intent == null)
        {
            Pivot.localPosition = HomePosition;
            return;
        }

        var level = Level;
        if (level == null)
            level = LevelManager.Instance.Level;

        // An intent from a different grid, for example after a level change, is dropped; the next
        // frame then restores HomePosition.
        if (level == null || level.Grid != _intent?.Grid)
        {
            _intent = null;
            return;
        }

        AnimateIntent(level, _intent);
    }

    public override void BeforeStep()
    {
        base.BeforeStep();
        // Read before the step because the launch during the step can release the object.
        _wasHeld = HoldableObject.IsBeingHeld;
    }

    public override void AfterStep()
    {
        base.AfterStep();
        // The roll intent is checked first, so it wins if both were issued; the cast gives the ??
        // operands a common type.
        _intent = (ProjectileIntent)HoldableObject.FindIssuedIntent<BallRollIntent>()
            ?? HoldableObject.FindIssuedIntent<ArcLaunchIntent>();

        Animator.TrySetBool(Anim_WasLaunched, _intent != null);

        // Clearing the start forces AnimateIntent to recompute it for the new intent, and zeroing
        // _previousT makes the first rotation delta measure from index 0.
        StartPosition = null;
        _previousT = 0;
    }

    private void OnDisable()
    {
        StartPosition = Vector3.zero;
        _intent = null;
    }

    private void AnimateIntent(Level level, ProjectileIntent intent)
    {
        var turn = GetTurnRange(intent);
        var path = intent.Path;
        // A path needs at least two points to travel; outside the turn window the pivot waits or
        // rests at home.
        if (path.Count < 2 || TurnProgress < turn.x || TurnProgress > turn.y)
        {
            Pivot.localPosition = HomePosition;
            return;
        }

        if (StartPosition == null)
        {
            StartPosition = ConvertPathPosToWorldPos(level, path, 0);
        }

        // Determine target position
        var t = (TurnProgress - turn.x) / (turn.y - turn.x);
        // Apply time curve
        t = TravelSpeed.Evaluate(t);
        // Apply to path index range (float)
        var adjustedPathCoord = Mathf.Lerp(0, path.Count - 1, t);
        // Determine dt
        var dt = adjustedPathCoord - _previousT;
        // Example: window (2/9, 8/9), TurnProgress 5/9 and a linear curve give t = 0.5. On a
        // five-point path that becomes index coordinate 2, and dt is the change since the previous
        // frame.
        _previousT = adjustedPathCoord;

        // The pooled list is returned when the method exits, on any return path.
        using var lineSegmentsBuffer = PooledList<LineSegment>.Acquire(out var lineSegments);

        if (CalculateLineSegments(level, StartPosition.Value, path, lineSegments) == 0)
        {
            Pivot.localPosition = HomePosition;
            return;
        }

        // Find current line to sample
        var currentLineSegment = lineSegments[0];
        // Takes the first segment whose end index reaches the coordinate. With segments ending at
        // 2 and 4, coordinate 2.5 selects the second; if none qualifies, the first is kept.
        foreach (var lineSegment in lineSegments)
        {
            if (lineSegment.EndIndex >= adjustedPathCoord)
            {
                currentLineSegment = lineSegment;
                break;
            }
        }

        // Position within the chosen segment as 0..1, clamped by InverseLerp.
        var lineT = Mathf.InverseLerp(
            currentLineSegment.StartIndex,
            currentLineSegment.EndIndex,
            adjustedPathCoord);

        // Sample
        Vector3 newPosition;

        // Is this a straight line e.g. straight on the ground?
        if (currentLineSegment.StartPoint.y == currentLineSegment.HighestPoint.y
            && currentLineSegment.StartPoint.y == currentLineSegment.EndPoint.y)
        {
            // Start, apex and end share one height, so plain linear motion is used;
            // SampleOriginParabola would throw for a flat curve.
            newPosition = Vector3.Lerp(
                currentLineSegment.StartPoint,
                currentLineSegment.EndPoint,
                lineT);
        }
        // Is this half a parabola?
        else if (currentLineSegment.EndPoint.y == currentLineSegment.HighestPoint.y)
        {
            // End is the apex: the rising half of a parabola from start.
            newPosition = SampleHalfParabola(
                currentLineSegment.StartPoint,
                currentLineSegment.HighestPoint,
                lineT);
        }
        else if (currentLineSegment.StartPoint.y == currentLineSegment.HighestPoint.y)
        {
            // Start is the apex, so the curve is sampled from the end side with t reversed, making
            // the ball descend.
            newPosition = SampleHalfParabola(
                currentLineSegment.EndPoint,
                currentLineSegment.HighestPoint,
                1 - lineT);
        }
        // Else it's a full parabola!
        else
        {
            newPosition = SampleParabola(
                currentLineSegment.StartPoint,
                currentLineSegment.HighestPoint,
                currentLineSegment.EndPoint,
                lineT);
        }

        // Horizontal motion this frame. The ball spins about the axis perpendicular to it, negated
        // so the spin matches the direction of travel.
        var dir = newPosition - Pivot.transform.position;
        dir.y = 0;

        var rotationAxis = Vector3.Cross(dir, Vector3.up).normalized;
        var rotation = -rotationAxis;

        Pivot.transform.Rotate(
            rotation,
            RotationSpeedDegsPerSec * dt);
        Pivot.transform.position = newPosition;
    }

    /// <summary>
    /// Converts one path point to a world position lifted by the ball radius. The index-0 guards
    /// come before the type cases, so the first point is always either the held pivot position or a
    /// floor position. Floor snapping is used for None, Descent and Bounce points, raw grid height
    /// for Path points, and ricochets are blended with the previous point.
    /// </summary>
    private Vector3 ConvertPathPosToWorldPos(
        Level        level,
        List<ProjectileIntent.PathPoint> path,
        int          index)
    {
        var p = path[index];

        switch (p.PathPointType)
        {
            case var _ when index == 0 && _wasHeld:
                // Hold into the first point from the pivot's current position to create a smooth transition
                return Pivot.transform.position;

            case var _ when index == 0:
            case ProjectileIntent.PathPointTypes.None:
            case ProjectileIntent.PathPointTypes.Descent:
            case ProjectileIntent.PathPointTypes.Bounce:
                var q = p.Position;
                return level.View
                           .GridToWorldPosition(q, GroundCoordinateTypes.Floor)
                       + Vector3.up * _ballRadius;

            case ProjectileIntent.PathPointTypes.Path:
                var r = p.Position;
                return level.View
                           .GridToWorldPosition(r, GroundCoordinateTypes.Raw)
                       + Vector3.up * _ballRadius;

            case ProjectileIntent.PathPointTypes.Ricochet:
                // A run of ricochets chains: each one averages with the already averaged previous
                // point, and the recursion goes one level deeper per consecutive ricochet.
                var s = p.Position;
                var pp = level.View
                              .GridToWorldPosition(s, GroundCoordinateTypes.Raw)
                         + Vector3.up * _ballRadius;

                // Recursive on the previous index; a ricochet point at index 0 never gets here
                // because the index 0 cases come first.
                var other = ConvertPathPosToWorldPos(level, path, index - 1);

                // Ricochet points sit midway between their own raw position and the previous
                // point.
                return Vector3.Lerp(pp, other, 0.5f);

            default:
                throw new ArgumentOutOfRangeException("type", p.PathPointType, null);
        }
    }

    /// <summary>
    /// Roll intents use RollTurnDuration; every other projectile intent uses ArcTurnDuration.
    /// </summary>
    private Vector2 GetTurnRange(ProjectileIntent intent)
        => intent switch
        {
            BallRollIntent => RollTurnDuration,
            _ => ArcTurnDuration
        };

    protected override void OnDeletionUpdate()
    {
        // Deletion is held back until the animation window has ended, so the projectile finishes
        // its visible flight first.
        if (_intent != null && TurnProgress < GetTurnRange(_intent).y)
            return;
        base.OnDeletionUpdate();
    }

    /// <summary>
    /// Splits the path into segments ending at each landing, bounce or ricochet point and at the
    /// last point; each segment keeps the highest world point seen along it.
    /// </summary>
    private int CalculateLineSegments(
        Level                                  level,
        Vector3                                startPoint,
        List<ProjectileIntent.PathPoint>       path,
        List<ProjectileBehaviour.LineSegment> outLineSegments)
    {
        // Fewer than two points form no segment, which AnimateIntent treats as "stay home".
        if (path.Count == 1 || path.Count == 0)
            return 0;

        var grid = level.Grid;

        // Number of points tied at the current highest height, used to keep HighestPoint as their
        // running average. For example, tied points at x = 0 and x = 2 leave the apex at x = 1.
        var pointsAtSameHeight = 1;

        var currentLineSegment = new LineSegment
            {
                StartPoint = startPoint,
                HighestPoint = startPoint,
                EndPoint = startPoint,
                StartIndex = 0,
                EndIndex = 0,
            };

        var currentPathPoint = path[0];

        var segmentCount = 0;

        for (int i = 1; i < path.Count; i++)
        {
            var previousPathPoint = currentPathPoint;
            currentPathPoint = path[i];
            var point = currentPathPoint.Position;
            var prevPoint = previousPathPoint.Position;

            var worldPoint = ConvertPathPosToWorldPos(level, path, i);

            // A strictly higher point resets the tie count; an equal height moves the apex
            // incrementally toward the mean of the tied points, centring it on a plateau.
            if (worldPoint.y > currentLineSegment.HighestPoint.y)
            {
                pointsAtSameHeight = 1;
                currentLineSegment.HighestPoint = worldPoint;
            }
            else if (worldPoint.y == currentLineSegment.HighestPoint.y)
            {
                pointsAtSameHeight++;
                currentLineSegment.HighestPoint +=
                    (worldPoint - currentLineSegment.HighestPoint) / pointsAtSameHeight;
            }

            var isOnSurface = grid.IsSurfacePosition(point);
            var nextPathPointOrNull = path.Count == i + 1 ? null : (ProjectileIntent.PathPoint?)path[i + 1];

            var isHalfTiled = currentPathPoint.PathPointType == ProjectileIntent.PathPointTypes.Ricochet;
            var isOnGround = currentPathPoint.PathPointType == ProjectileIntent.PathPointTypes.None;
            var isPenalty = currentPathPoint.PathPointType == ProjectileIntent.PathPointTypes.Bounce;

            // Compares grid heights, not world heights, so ricochet blending does not affect it.
            var heightChanged = prevPoint.Y != point.Y;
            // Holds for a flat step onto a surface or ricochet that is not a landing or a
            // bounce.
            var breakLineSegment = !isOnGround && !isPenalty && (isOnSurface || isHalfTiled) && !heightChanged;

            // A segment ends at every ricochet, bounce and ground landing, and at the final point.
            if (isHalfTiled || isPenalty || isOnGround || nextPathPointOrNull == null)
            {
                currentLineSegment.EndPoint = worldPoint;
                currentLineSegment.EndIndex = i;

                // Slightly higher curve for manmade lines
                if ((!breakLineSegment || isPenalty) && currentLineSegment.EndIndex - currentLineSegment.StartIndex == 1)
                {
                    var newHighestPoint = (currentLineSegment.StartPoint + currentLineSegment.EndPoint) / 2;
                    newHighestPoint.y = Mathf.Max(currentLineSegment.StartPoint.y, currentLineSegment.EndPoint.y);

                    currentLineSegment.HighestPoint = newHighestPoint + GridView.BlockSize.y * Vector3.up;
                }

                // The struct is copied into the list; its start fields are then reused for the
                // next segment, whose end fields are overwritten when it closes.
                outLineSegments.Add(currentLineSegment);
                segmentCount++;
                currentLineSegment.StartIndex = i;
                currentLineSegment.StartPoint = worldPoint;
                currentLineSegment.HighestPoint = worldPoint;
            }
        }

        return segmentCount;
    }

    /// <summary>
    /// Builds a symmetric parabola by mirroring start through the middle horizontally, at start's
    /// height, then samples only the first half. For start (0,0,0) and middle (2,1,0) the mirror
    /// end is (4,0,0), and t = 1 lands on the middle.
    /// </summary>
    private Vector3 SampleHalfParabola(Vector3 start, Vector3 middle, float t)
    {
        var dummyEnd = start + (middle - start) * 2;
        dummyEnd.y = start.y;

        return SampleParabola(start, middle, dummyEnd, t / 2);
    }

    /// <summary>
    /// Uses horizontal distances and heights relative to start to fit a parabola through the
    /// origin, the middle point and the end point. Horizontal position moves linearly toward end,
    /// and height is read from the parabola at the matching distance.
    /// </summary>
    private Vector3 SampleParabola(Vector3 start, Vector3 middle, Vector3 end, float t)
    {
        var half1 = middle - start;
        var half1Height = half1.y;
        half1.y = 0;

        var dist = half1.magnitude;

        var half2 = end - start;
        var half2Height = half2.y;
        half2.y = 0;

        var dist2 = half2.magnitude;

        var currDist = Mathf.Lerp(0, dist2, t);

        var parabolaCurr = SampleOriginParabola(dist, half1Height, dist2, half2Height, currDist);

        var result = start + half2 * t;
        result.y = start.y + parabolaCurr;
        return result;
    }

    /// <summary> Sample the height of a parabola at given x-coord </summary>
    public float SampleOriginParabola(float x1, float y1, float x2, float y2, float x)
    {
        // Vertical line test / x-value can only assume a single value
        if (x1 <= 0)
            throw new Exception("vertical line test 1");
        if (x2 <= x1)
            throw new Exception("vertical line test 2");

        // horizontal line test / source cannot be on the horizon
        if (y1 == 0)
            throw new Exception("horizontal line test 1");
        if (y2 == y1)
            throw new Exception("horizontal line test 1");

        // diagonal line test / source cannot be on a diagonal
        if (x1 == x2 - x1 && y1 == y2 - y1)
            throw new Exception("diagonal line test 1");

        // Solves y/x = a·x + b for both points, computing b twice as a consistency check. For
        // (2,1) and (4,0), a = -0.25 and b = 1, so x = 3 gives height 0.75.
        var a = (y1 / x1 - y2 / x2) / (-x2 + x1);
        var b0 = y1 / x1 - a * x1;
        var b1 = y2 / x2 - a * x2;

        if (!MathHelpers.IsApprox(b0, b1, 0.0001f))
            throw new Exception($"B mismatch {b0}, {b1}");

        return a * x * x + b0 * x;
    }
}
