using System;

/// <summary>
/// Library-wide settings for the training wiggle; the library only holds them.
/// </summary>
[Serializable]
public class WiggleOptions
{
}
