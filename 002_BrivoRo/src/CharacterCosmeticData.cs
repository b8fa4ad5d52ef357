/*
 * Serializable record of which cosmetic id a character wears in each of four slots, with read and
 * write access by slot.
 */
using System;
using UnityEngine;

[Serializable]
public class CharacterCosmeticData
{
    public int CharacterId;
    public string HatId;
    public string CapeId;
    public string GloveId;
    public string ShoeId;

    /// <summary>
    /// None reads as an empty slot and returns null, while SetCosmeticId rejects None by throwing.
    /// Values outside the enum throw in both methods.
    /// </summary>
    public string GetCosmeticId(CosmeticSlotIds slotId)
    {
        return slotId switch
        {
            CosmeticSlotIds.None => null,
            CosmeticSlotIds.Hat => HatId,
            CosmeticSlotIds.Cape => CapeId,
            CosmeticSlotIds.Glove => GloveId,
            CosmeticSlotIds.Shoe => ShoeId,
            _ => throw new ArgumentOutOfRangeException(nameof(slotId), slotId, null)
        };
    }

    /// <summary>
    /// Ids are stored as given, so passing null empties the slot.
    /// </summary>
    public void SetCosmeticId(CosmeticSlotIds slot, string id)
    {
        switch (slot)
        {
            case CosmeticSlotIds.Hat:
                HatId = id;
                break;
            case CosmeticSlotIds.Cape:
                CapeId = id;
                break;
            case CosmeticSlotIds.Glove:
                GloveId = id;
                break;
            case CosmeticSlotIds.Shoe:
                ShoeId = id;
                break;
            case CosmeticSlotIds.None:
            default:
                throw new ArgumentOutOfRangeException(nameof(slot), slot, null);
        }
    }
}
