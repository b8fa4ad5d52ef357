using System;

/// <summary>
/// Clicking an object of variant ClickOn unlocks variant Unlock instead.
/// </summary>
[Serializable]
public struct VariantUnlockRedirection
{
    public ItemVariantId ClickOn;
    public ItemVariantId Unlock;
}
