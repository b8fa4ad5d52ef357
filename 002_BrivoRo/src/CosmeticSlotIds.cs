/// <summary>
/// The cosmetic slots of a character; None names no slot.
/// </summary>
public enum CosmeticSlotIds
{
    None,
    Hat,
    Cape,
    Glove,
    Shoe
}
