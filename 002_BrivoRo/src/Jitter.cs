/*
 * Moves the object toward a random local offset from its starting position, choosing a new offset
 * each time CurrentTime exceeds UpdateTime.
 */
using UnityEngine;

public class Jitter : MonoBehaviour
{
    public Vector3 JitterAmount;
    public float UpdateTime;
    [ReadOnly]
    public float CurrentTime;
    private Vector3 InitialPosition;
    public Vector3 targetPos;
    public void Awake()
    {
        InitialPosition = transform.localPosition;
    }

    public void LateUpdate()
    {
        CurrentTime += Time.deltaTime;
        if (CurrentTime > UpdateTime)
        {
            CurrentTime = 0;
            Vector3 randomSphere = Random.insideUnitSphere;
            // Scales a point inside the unit sphere per axis. For example, JitterAmount (0.2, 0,
            // 0) keeps the offset on x within ±0.2 and leaves y and z unchanged.
            var randomPos = new Vector3(JitterAmount.x*randomSphere.x,JitterAmount.y*randomSphere.y,JitterAmount.z*randomSphere.z);
            targetPos = InitialPosition + randomPos;
        }

        // With LerpAmount 1 the object snaps to the target. Smaller values move it that fraction
        // of the remaining distance each frame.
        transform.localPosition = Vector3.Lerp(transform.localPosition, targetPos, LerpAmount);
    }

    [Range(0, 1)] public float LerpAmount = 1;
}
