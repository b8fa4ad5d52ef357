using System;
using UnityEngine;

/// <summary>
/// Marks an int field that holds the hash of an animator parameter (by convention the field name
/// without its "Anim_" prefix). The inspector picks the parameter from the animator held in the
/// field named AnimatorFieldName; null names no animator.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class AnimatorParameterAttribute : PropertyAttribute
{
    public readonly string AnimatorFieldName;

    public AnimatorParameterAttribute(string animatorFieldName = "Animator")
    {
        AnimatorFieldName = animatorFieldName;
    }
}
