/*
 * Builds an ItemVariantId from a grid object's type and variant ids.
 */
using BrivoRo.Animo;

public static class ItemVariantIdExtensions
{
    public static ItemVariantId GetItemVariantId(this GridObject obj)
    {
        return new(obj.TypeId, obj.VariantId);
    }
}
