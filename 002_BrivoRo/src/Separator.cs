using System;

/// <summary>
/// An inspector field drawn as a dividing line; it stores nothing.
/// </summary>
[Serializable]
public struct Separator
{
}
