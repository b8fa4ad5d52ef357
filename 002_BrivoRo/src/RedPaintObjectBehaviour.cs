/*
 * Binds the RedPaintObject simulation type to this grid object behaviour; it adds no logic.
 */
using System;
using BrivoRo.Animo.Objects.Paint;

public class RedPaintObjectBehaviour : GridObjectBehaviour
{
    public override Type SimulationType => typeof(RedPaintObject);
}
