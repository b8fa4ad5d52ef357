using System;
using UnityEngine;

/// <summary>
/// Marks a field or property as holding a grid position.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class GridPositionAttribute : PropertyAttribute
{
    public GridPositionAttribute() : base()
    {
    }
}
