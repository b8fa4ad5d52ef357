using System;
using UnityEngine;

/// <summary>
/// Draws the fields of the referenced asset inline in the inspector, below the reference.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class DrawScriptFieldAttribute : PropertyAttribute
{
}
