/*
 * Picks the paint brush simulation type from PaintColor (blue or red) and, each frame, sets the
 * miss animation flag when the used intent was executed but failed.
 */
using System;

public class PaintBrushItemBehaviour : HoldableObjectBehaviour
{
    public PaintColor PaintColor;

    public override Type SimulationType =>
        PaintColor switch
        {
            PaintColor.Blue => typeof(BrivoRo.Animo.Objects.PaintBrush.BluePaintBrushObject),
            PaintColor.Red => typeof(BrivoRo.Animo.Objects.PaintBrush.RedPaintBrushObject),
            _ => throw new ArgumentOutOfRangeException(),
        };

    protected override void Update()
    {
        base.Update();
        // A null UsedIntent fails the property pattern, so the flag is false when nothing was
        // used.
        Animator.TrySetBool(
            Anim_DidUseMiss,
            GridObject.UsedIntent is { DidSucceed: false, IntentState: BrivoRo.Animo.Intents.Intent.States.Executed });
    }
}
