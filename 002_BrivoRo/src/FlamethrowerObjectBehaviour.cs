/*
 * Plays the flamethrower's shot effect after each step, from its position to the simulated end
 * position. While the effect plays, it keeps it aligned each frame and flags a failed spray to the
 * animator.
 */
using BrivoRo.Animo.Objects.Flamethrower;
using UnityEngine;

public class FlamethrowerObjectBehaviour : HoldableObjectBehaviour
{
    [SerializeField]
    ShootVFX FireFX;

    public override System.Type SimulationType => typeof(FlamethrowerObject);

    public override void AfterStep()
    {
        base.AfterStep();
        // The effect is initialized on the first step, using this transform and the level.
        if (!FireFX.IsInitialized)
        {
            FireFX.Initialize(transform, Level);
        }

        var flamethrower = (FlamethrowerObject)GridObject;
        if (flamethrower.EndPosition is not null)
        {
            FireFX.Play(flamethrower.Position, flamethrower.EndPosition.Value);
        }
    }

    protected override void Update()
    {
        base.Update();
        // While the effect is not playing, the missed-use flag below is not refreshed either.
        if (!FireFX.IsPlaying)
        {
            return;
        }

        var flamethrower = (FlamethrowerObject)GridObject;
        if (flamethrower.EndPosition is not null)
        {
            FireFX.Update(flamethrower.Position, flamethrower.EndPosition.Value);
        }

        var sprayIntent = flamethrower.FindIssuedIntent<BrivoRo.Animo.Objects.Flamethrower.SprayFireIntent>();
        Animator.TrySetBool(Anim_DidUseMiss, sprayIntent != null && !sprayIntent.DidSucceed);
    }
}
