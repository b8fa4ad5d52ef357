/*
 * Identifies one variant of an item type as a pair of type id and variant index, with value
 * equality, hashing and a text form that FromString reads back.
 */
using System;
using System.ComponentModel;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;

[Serializable]
[TypeConverter(typeof(ComplexKeyConverter))]
public struct ItemVariantId : IEquatable<ItemVariantId>
{
    public TypeIds Item;
    public int VariantIndex;

    public ItemVariantId(TypeIds typeId, int variantId)
    {
        this.Item = typeId;
        this.VariantIndex = variantId;
    }

    public static bool operator ==(ItemVariantId a, ItemVariantId b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(ItemVariantId a, ItemVariantId b)
    {
        return !a.Equals(b);
    }

    public bool Equals(ItemVariantId other)
    {
        return Item == other.Item && VariantIndex == other.VariantIndex;
    }

    public override bool Equals(object obj)
    {
        if (obj is ItemVariantId objKey)
            return Equals(objKey);

        return false;
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // unchecked lets the multiply wrap on overflow; for example type value 2 and variant 1
            // hash to 794 ^ 1 = 795.
            return ((int)Item * 397) ^ VariantIndex;
        }
    }

    public override string ToString()
    {
        // Joins the two parts with a dollar sign, such as Brick$0.
        return $"{Item}${VariantIndex}";
    }

    public static ItemVariantId FromString(string? keyString)
    {
        var itemVariantId = new ItemVariantId();

        // A null string yields the default id rather than throwing; the type name is matched
        // ignoring case.
        if (keyString is null)
            return itemVariantId;

        string[] tokens = keyString.Split('$');
        itemVariantId.Item = (TypeIds)Enum.Parse(typeof(TypeIds), tokens[0], ignoreCase: true);
        itemVariantId.VariantIndex = int.Parse(tokens[1]);
        return itemVariantId;
    }
}
