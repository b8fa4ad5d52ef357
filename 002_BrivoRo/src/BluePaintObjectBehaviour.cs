/*
 * Plain grid object view bound to the BluePaintObject simulation type.
 */
using System;
using BrivoRo.Animo.Objects.Paint;

public class BluePaintObjectBehaviour : GridObjectBehaviour
{
    public override Type SimulationType => typeof(BluePaintObject);
}
