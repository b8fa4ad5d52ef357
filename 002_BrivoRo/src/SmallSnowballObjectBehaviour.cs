/*
 * Projectile behaviour for SmallSnowballObject. Snowball casts GridObject to that type, and all
 * motion comes from ProjectileBehaviour.
 */
using System;
using BrivoRo.Animo.Objects.SmallSnowball;

public class SmallSnowballObjectBehaviour : ProjectileBehaviour
{
    public override Type SimulationType => typeof(SmallSnowballObject);

    public SmallSnowballObject Snowball => (SmallSnowballObject)GridObject;
}
