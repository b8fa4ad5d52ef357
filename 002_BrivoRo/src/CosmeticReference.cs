using System;

/// <summary>
/// Names a cosmetic by its id, as listed in the library's cosmetic slots.
/// </summary>
[Serializable]
public struct CosmeticReference
{
    public string CosmeticId;
}
