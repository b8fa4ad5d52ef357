/*
 * Drives the large snowball's roll animation from its grid move. TargetPosition and OldPosition,
 * which are set from outside, give the horizontal direction and the height change. Root motion
 * from the animator then moves the transform through AnimatorMoved. After each step, a missing or
 * failed push plays the fail trigger and a roll starts when the positions differ; removal from the
 * level also tries a roll.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.LargeSnowball;
using UnityEngine;

public class LargeSnowballObjectBehaviour : GridObjectBehaviour
{
    [SerializeField]
    LargeSnowballAnimation Animation;

    public override System.Type SimulationType => typeof(LargeSnowballObject);

    public LargeSnowballObject Snowball => (LargeSnowballObject)GridObject;


    public Vec3Int TargetPosition { get; set; }
    public Vec3Int OldPosition { get; set; }

    public override void OnRemovedFromLevel(Level level, bool isUserSource)
    {
        TryRoll();
        base.OnRemovedFromLevel(level, isUserSource);
    }

    public override void AfterStep()
    {
        var pushIntent = Snowball.FindIssuedIntent<PushIntent>();
        // No push intent also counts as not pushed, so the fail trigger fires on any step without
        // a successful push.
        bool wasAbleToBePushed = pushIntent?.Result == PushIntent.Results.Push;
        if (!wasAbleToBePushed)
        {
            Animation.Animator.TrySetTrigger(Animation.MoveFail);
        }

        base.AfterStep();
        TryRoll();
    }

    public override void OnAddedToLevel(bool isUserSource)
    {
        base.OnAddedToLevel(isUserSource);
        Animation.AnimatorMoved += OnAnimatorMoved;
    }

    private void OnAnimatorMoved()
    {
        transform.position += Animation.Animator.deltaPosition;
        transform.rotation *= Animation.Animator.deltaRotation;
    }

    void TryRoll()
    {
        // Only a horizontal change rolls the snowball: from old (1,0,1) to target (2,1,1) it faces
        // +X and MoveY is 1.
        if (TargetPosition.XZ == OldPosition.XZ) return;
        var delta = (TargetPosition - OldPosition);
        delta = new Vec3Int(delta.X, 0, delta.Z);
        transform.forward = Level.View.GridToWorldDirection(delta.XZ.ToUnitDirection()).normalized;

        var yDelta = TargetPosition.Y - OldPosition.Y;
        // A destroyed or transformed snowball sets the pushed-on-snowball flag instead of playing
        // a normal move.
        if (Snowball.WasDestroyedOrTransformed)
        {
            Animation.Animator.TrySetBool(Animation.PushedOnSnowball, true);
        }
        else
        {
            Animation.Animator.TrySetInteger(Animation.MoveY, yDelta);
            Animation.Animator.TrySetTrigger(Animation.MoveForward);
        }
    }
}
