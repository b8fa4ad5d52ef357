using System;
using UnityEngine;

/// <summary>
/// Edits a Vector2 as a range slider, X the lower and Y the upper end.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class MinMaxSliderAttribute : PropertyAttribute
{
}
