/*
 * Binds the TreeWithFruitsObject simulation type to this grid object behaviour; it adds no logic.
 */
using System;
using BrivoRo.Animo.Objects.TreeWithFruits;

public class TreeWithFruitsObjectBehaviour : GridObjectBehaviour
{
    public override Type SimulationType => typeof(TreeWithFruitsObject);
}
