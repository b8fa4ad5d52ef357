/*
 * Sets the wilted-amount animator float to a constant 1 every frame, before the base update runs.
 */
using System;
using BrivoRo.Animo.Objects.WiltedFlower;
using UnityEngine;

public class WiltedFlowerObjectBehaviour : HoldableObjectBehaviour
{
    [AnimatorParameter]
    [SerializeField]
    private int Anim_WiltedAmount;

    public override Type SimulationType => typeof(WiltedFlowerObject);

    protected override void Update()
    {
        Animator.SetFloat(Anim_WiltedAmount, 1);
        base.Update();
    }
}
