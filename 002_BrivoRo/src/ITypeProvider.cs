using System;

/// <summary>
/// Names the grid object type a serialized reference points to.
/// </summary>
public interface ITypeProvider
{
    Type Type { get; }
}
