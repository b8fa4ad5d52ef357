/*
 * Shows a held flower's wilting and its missed uses on the animator each frame.
 */
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Flower;
using UnityEngine;

public class FlowerObjectBehaviour : HoldableObjectBehaviour
{
    [AnimatorParameter]
    [SerializeField]
    int Anim_WiltedAmount;

    public override System.Type SimulationType => typeof(FlowerObject);

    FlowerObject Flower => (FlowerObject)GridObject;

    public override void AfterStep()
    {
        base.AfterStep();
    }

    protected override void Update()
    {
        base.Update();
        var useIntent = GridObject.FindIssuedIntent<UseIntent>();
        Animator.TrySetBool(Anim_DidUseMiss, useIntent != null && !useIntent.DidSucceed);
        // Wilt rises from 0 to 1 as the remaining steps fall. With a max delay of 10 and 4 steps
        // left, 1 - 0.4 gives 0.6, and the clamp keeps the value in range.
        Animator.SetFloat(Anim_WiltedAmount, 1.0f - Mathf.Clamp01(Flower.StepsBeforeFlowerWilts / (float)FlowerObject.MaxWiltDelay));
    }
}
