/*
 * Tells the animator after each step whether the seed was planted, and each frame whether its use
 * intent failed.
 */
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.FlowerSeed;
using UnityEngine;

public class FlowerSeedObjectBehaviour : HoldableObjectBehaviour
{
    [AnimatorParameter]
    [SerializeField]
    int Anim_WasPlanted;

    public override System.Type SimulationType => typeof(FlowerSeedObject);

    public override void AfterStep()
    {
        base.AfterStep();
        Animator.TrySetBool(Anim_WasPlanted, ((FlowerSeedObject)GridObject).WasPlanted);
    }

    protected override void Update()
    {
        base.Update();
        var useIntent = GridObject.FindIssuedIntent<UseIntent>();
        // A missing use intent counts as no miss; only an issued intent that did not succeed sets
        // the flag.
        Animator.TrySetBool(Anim_DidUseMiss, useIntent != null && !useIntent.DidSucceed);
    }
}
