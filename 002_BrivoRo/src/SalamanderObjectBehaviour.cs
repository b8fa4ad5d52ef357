/*
 * Binds the SalamanderObject simulation type to this grid object behaviour; it adds no logic.
 */
using System;
using BrivoRo.Animo.Objects.Salamander;

public class SalamanderObjectBehaviour : GridObjectBehaviour
{
    public override Type SimulationType => typeof(SalamanderObject);
}
