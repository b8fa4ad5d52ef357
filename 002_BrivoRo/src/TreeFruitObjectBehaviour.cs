/*
 * Binds the tree fruit simulation type. After each step it mirrors the fruit's planted flag to the
 * animator, and each frame it sets the miss flag unless a PlantIntent was issued and succeeded.
 */
using System;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.TreeFruit;
using UnityEngine;

public class TreeFruitObjectBehaviour : HoldableObjectBehaviour
{
    [AnimatorParameter]
    [SerializeField]
    private int Anim_WasPlanted;

    public override Type SimulationType => typeof(TreeFruitObject);

    public override void AfterStep()
    {
        base.AfterStep();

        Animator.TrySetBool(Anim_WasPlanted, ((TreeFruitObject)GridObject).WasPlanted);
    }

    protected override void Update()
    {
        base.Update();

        var plantIntent = GridObject.FindIssuedIntent<PlantIntent>();
        // The negated pattern also matches a null intent, so no PlantIntent counts as a miss.
        Animator.TrySetBool(Anim_DidUseMiss, plantIntent is not { DidSucceed: true });
    }
}
