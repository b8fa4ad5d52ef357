/*
 * Binds the TreeObject simulation type to this grid object behaviour; it adds no logic.
 */
using System;
using BrivoRo.Animo.Objects.Tree;

public class TreeObjectBehaviour : GridObjectBehaviour
{
    public override Type SimulationType => typeof(TreeObject);
}
