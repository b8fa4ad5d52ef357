/*
 * Ball view bound to the BallObject simulation type, with a typed accessor.
 */
using System;
using BrivoRo.Animo.Objects.Ball;

public class BallObjectBehaviour : ProjectileBehaviour
{
    public override Type SimulationType => typeof(BallObject);
    public BallObject Ball => (BallObject)GridObject;
}
