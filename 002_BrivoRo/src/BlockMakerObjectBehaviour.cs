/*
 * Block maker view whose Update sets the animator's miss flag while an issued MakeBlockIntent
 * exists and did not succeed.
 */
using System;
using BrivoRo.Animo.Objects.BlockMaker;

public class BlockMakerObjectBehaviour : HoldableObjectBehaviour
{
    public override Type SimulationType => typeof(BlockMakerObject);

    protected override void Update()
    {
        base.Update();
        var missIntent = ((BlockMakerObject)GridObject).FindIssuedIntent<MakeBlockIntent>();
        Animator.TrySetBool(Anim_DidUseMiss, missIntent != null && !missIntent.DidSucceed);
    }
}
