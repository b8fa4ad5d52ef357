using System;

/// <summary>
/// An item variant an island lets the player unlock; key variants are the ones the island points
/// the player to.
/// </summary>
[Serializable]
public struct VariantUnlockInfo
{
    public ItemVariantId Id;
    public bool IsKey;
}
