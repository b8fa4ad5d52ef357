using System;

/// <summary>
/// An inspector field that shows the asset's name; it stores nothing of its own.
/// </summary>
[Serializable]
public struct ObjectNameField
{
}
