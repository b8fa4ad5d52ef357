using System;
using UnityEngine;

/// <summary>
/// Marks a property as holding a grid position.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class GridPositionAttribute : PropertyAttribute
{
    public GridPositionAttribute() : base()
    {
    }
}
