/*
 * An empty property attribute that can be applied only to fields.
 */
using System;
using UnityEngine;

[AttributeUsage(System.AttributeTargets.Field)]
public class DogTestDecisionPairAttribute : PropertyAttribute
{
}
