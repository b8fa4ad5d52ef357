/*
 * Customizes Newtonsoft contracts for the grid: members tagged ReferenceAttribute are written as
 * instance ids and read back through delayed value providers, while all other members keep default
 * handling. Only a single GridObject or an IList of GridObject can be tagged; any other type makes
 * contract creation throw.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Rewards.Categories;

namespace BrivoRo.Animo.Serialization
{
    
    internal class VoxelGridContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// One converter instance of each kind is shared by every reference property this resolver
        /// creates.
        /// </summary>
        private readonly GridObjectReferenceConverter _goRefConverter = new GridObjectReferenceConverter();
        private readonly GridObjectListReferenceConverter _goListRefConverter = new GridObjectListReferenceConverter();
        
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            if (member.GetCustomAttribute<ReferenceAttribute>() == null) return property;
            Type type;
            switch (member)
            {
                case FieldInfo fieldInfo: type = fieldInfo.FieldType; break;
                case PropertyInfo propertyInfo: type = propertyInfo.PropertyType; break;
                default: throw new NotSupportedException("ReferenceAttribute can only be placed on fields and properties:" +
                                                         $"\nType: {member.DeclaringType?.FullName}, Member: {member.Name}");
            }

            // Single objects get the string converter and lists the array converter; both pass
            // their parsed ids to the member's DelayedReferenceValueProvider instead of setting
            // the member directly.
            if (typeof(GridObject).IsAssignableFrom(type))
            {
                property.Converter = _goRefConverter;
                property.ValueProvider = DelayedReferenceValueProvider.GetFor(member);
            }
            else if (typeof(System.Collections.Generic.IList<GridObject>).IsAssignableFrom(type))
            {
                property.Converter = _goListRefConverter;
                property.ValueProvider = DelayedReferenceValueProvider.GetFor(member);
            }
            else throw new NotSupportedException($"Reference field not implemented for type:{type}");

            return property;
        }

        /// <summary>
        /// Any converter declared on the VoxelGrid type is ignored here, so a serializer built on
        /// this resolver writes and fills the grid member by member.
        /// </summary>
        protected override JsonConverter ResolveContractConverter(Type objectType)
            => objectType == typeof(VoxelGrid) ? null : base.ResolveContractConverter(objectType);
    }
}
