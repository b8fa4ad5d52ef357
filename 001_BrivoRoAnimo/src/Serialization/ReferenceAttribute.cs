/*
 * Marks a field or property saved as instance ids rather than nested objects.
 */
using System;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Serialization
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    internal class ReferenceAttribute : Attribute
    {
        
    }
}
