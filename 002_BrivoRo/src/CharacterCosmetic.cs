/*
 * Describes one wearable cosmetic; it counts as unlocked if flagged as auto-unlocked or recorded
 * in save data.
 */
using UnityEngine;

public class CharacterCosmetic : MonoBehaviour
{
    public string CosmeticId;
    public string Label;
    public Sprite Icon;

    public bool IsAutoUnlocked;
    
    /// <summary>
    /// Unity calls this when the component is added or reset; empty fields fall back to the object
    /// name.
    /// </summary>
    void Reset()
    {
        //assign some initial state to make things easier for designers
        if (string.IsNullOrEmpty(CosmeticId))
            CosmeticId = name;

        if (string.IsNullOrEmpty(Label))
            Label = name;
    }

    public bool IsUnlocked()
    {
        return IsAutoUnlocked || CommonSaveData.IsCosmeticUnlocked(CosmeticId);
    }
}
