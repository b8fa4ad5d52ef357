using System;
using Newtonsoft.Json;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Serialization
{
    /// <summary>
    /// Writes a single grid object as its InstanceId, and reads the id back for later resolution.
    /// </summary>
    internal class GridObjectReferenceConverter : JsonConverter
    {
        public override sealed object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            // Any other token, such as an inline object, is logged and skipped, so loading
            // continues with no value for this member.
            if (reader.TokenType != JsonToken.String && reader.TokenType != JsonToken.Null)
            {
                AnimoLogger.LogError("Reference expected to be a string or Null at Json path:" + reader.Path);
                //Do this to implicitally strip non supported references from loading.
                reader.Skip();
                return null;
            }

            object jsonValue = reader.Value;
            if (jsonValue == null) return null;//Nulls are valid references
            GridContext context = serializer.Context.Context as GridContext;
            if(context?.Grid == null)
                AnimoLogger.LogError("Streaming context not passed to serializer. References will not be matched");
            // A failed parse is logged and the default Guid is passed on.
            var success = Guid.TryParse((string)jsonValue, out var guid);
            if(!success) AnimoLogger.LogError("Invalid GUID reference at:" + reader.Path);
            return (guid, context);//GridObjects are Handled using post processing (as they can be mutually recurring data structures and cause stack overflow. which have no reference struct
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null member writes JSON null, which reads back as null.
            if (value == null) writer.WriteNull();
            else if (value is GridObject go) writer.WriteValue(go.InstanceId);
            else
            {
                AnimoLogger.LogError("Do not.");
            }
        }
        public sealed override bool CanConvert(Type objectType) =>
            typeof(GridObject).IsAssignableFrom(objectType);
    }
}
