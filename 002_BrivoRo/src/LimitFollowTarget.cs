/*
 * Keeps the object near its starting local position, offset toward Target by a distance that grows
 * with how far away Target is, up to MaxDistance. For example, with linear curves, a target 5
 * units away and a MaxTargetDistance of 10 give an offset of half of MaxDistance.
 */
using UnityEngine;

public class LimitFollowTarget : MonoBehaviour {

    public Transform Target;
    public float MaxDistance = 1f;
    public float MaxTargetDistance = 10f;
    public Vector3 Home;

    public AnimationCurve LerpCurve = AnimationCurve.Linear(0, 0, 1, 1);

    private void Awake() => Home = transform.localPosition;

    private void Update() {
        if (!Target) {
            return;
        }
        var local = transform.InverseTransformPoint(Target.position);
        var localMag = local.magnitude;
        var inLerp = Mathf.InverseLerp(0, MaxTargetDistance, localMag);
        var inCurve = LerpCurve.Evaluate(Mathf.Clamp01(inLerp));
        var outDist = LerpCurve.Evaluate(inCurve) * MaxDistance;
        transform.localPosition = Home + local.normalized * outDist;
    }

}
