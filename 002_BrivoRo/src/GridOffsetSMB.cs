/*
 * Forwards entering and leaving this animator state to an IGridOffsetReceiver on the animator's
 * GameObject, passing itself so the receiver can read HalfTurn; without a receiver nothing
 * happens.
 */
using UnityEngine;

public class GridOffsetSMB : StateMachineBehaviour
{
    public bool HalfTurn;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        animator.GetComponent<IGridOffsetReceiver>()?.EnterSMB(this);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);
        animator.GetComponent<IGridOffsetReceiver>()?.ExitSMB(this);
    }
}
