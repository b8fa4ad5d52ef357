/*
 * Binds the TreeSproutObject simulation type to this grid object behaviour; it adds no logic.
 */
using System;
using BrivoRo.Animo.Objects.TreeSprout;

public class TreeSproutObjectBehaviour : GridObjectBehaviour
{
    public override Type SimulationType => typeof(TreeSproutObject);
}
