/*
 * Drives the crystal's view from its simulation object. After each step, if a collect-crystal
 * intent has been issued on the crystal, it sets the animator's collected flag.
 */
using BrivoRo.Animo.Objects.Crystal;
using UnityEngine;

public class CrystalObjectBehaviour : GridObjectBehaviour
{
    [AnimatorParameter]
    public int Anim_WasCollected;

    public override System.Type SimulationType => typeof(CrystalObject);

    public override void AfterStep()
    {
        bool wasCollect = GridObject.FindIssuedIntent<CollectCrystalIntent>() != null;
        if (wasCollect)
        {
            Animator.TrySetBool(Anim_WasCollected, true);
        }

        base.AfterStep();
    }
}
