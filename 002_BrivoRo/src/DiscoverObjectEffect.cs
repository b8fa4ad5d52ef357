/*
 * Each frame drives an animator flag from whether a tracked object is set, and keeps this effect
 * at that object's camera pivot.
 */
using UnityEngine;

public class DiscoverObjectEffect : MonoBehaviour
{
    public GridObjectBehaviour TrackedObject;
    public Animator Animator;
    [AnimatorParameter(null)]
    public int Anim_IsActive;

    void LateUpdate()
    {
        bool active = TrackedObject != null;
        Animator.TrySetBool(Anim_IsActive, active);
        if (active)
        {
            transform.position = TrackedObject.CameraPivotAnchor.position;
        }
    }
}
