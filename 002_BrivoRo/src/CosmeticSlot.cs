/*
 * Shows one cosmetic child per slot, chosen each frame from the character's saved cosmetic data
 * for this slot. When no id is saved, it falls back to the first entry in Cosmetics; Reset fills
 * the list from the children in the editor.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class CosmeticSlot : MonoBehaviour 
{
    [FormerlySerializedAs("Character")] public CharacterAnimation CharAnimation;
    public CosmeticSlotIds SlotId;
    public List<CharacterCosmetic> Cosmetics = new List<CharacterCosmetic>();
    
    void Reset() 
    {
        if (!CharAnimation) 
        {
            CharAnimation = GetComponentInParent<CharacterAnimation>();
        }
        Cosmetics = GetComponentsInChildren<CharacterCosmetic>().ToList();
    }
    
    void Awake() 
    {
        if (!CharAnimation) 
        {
            CharAnimation = GetComponentInParent<CharacterAnimation>();
        }
    }

    void Update()
    {
        if (!CharAnimation)
        {
            return;
        }
    
        // This holds the chosen cosmetic id; it is re-read every frame so changes to the save show
        // at once.
        var cosmeticId = CommonSaveData.GetCosmeticData(CharAnimation.CharacterId)?.GetCosmeticId(SlotId);

        if (string.IsNullOrEmpty(cosmeticId)) {
            // With no saved choice and an empty list the id stays null, so every listed cosmetic
            // is hidden.
            cosmeticId = Cosmetics.Count > 0 ? Cosmetics[0].CosmeticId : null;
        }

        // Each listed cosmetic is shown only when its id matches; destroyed or missing entries are
        // skipped.
        foreach (var cosmetic in Cosmetics) {
            if (cosmetic) {
                cosmetic.gameObject.SetActive(cosmetic.CosmeticId == cosmeticId);
            }
        }
    }


    /// <summary>
    /// Returns the first listed cosmetic with a matching id, or null when none matches.
    /// </summary>
    public CharacterCosmetic GetCosmetic(string cosmeticId) {
        foreach (var cosmetic in Cosmetics) {

            if (cosmetic.CosmeticId == cosmeticId) {

                return cosmetic;
            }
        }

        return null;
    }
}
