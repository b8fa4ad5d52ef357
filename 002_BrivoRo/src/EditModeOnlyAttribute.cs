using System;
using UnityEngine;

/// <summary>
/// Lets a field be edited in the inspector only while the game is not playing.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class EditModeOnlyAttribute : PropertyAttribute
{
}
