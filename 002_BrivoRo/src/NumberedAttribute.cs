using System;
using UnityEngine;

/// <summary>
/// Shows an enum field in the inspector with the number of each value beside its name.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class NumberedAttribute : PropertyAttribute
{
}
