/*
 * Writes a list of GridObjects as an array of their instance ids and, on read, turns that array
 * back into Guids without looking any object up. ReadJson returns a tuple of the Guids and the
 * current GridContext, which the value provider set by VoxelGridContractResolver receives in place
 * of a list.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Serialization
{
    
    internal class GridObjectListReferenceConverter : JsonConverter
    {
        public override sealed object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {

            // A null token stays null; any other token that is not an array is logged and read as
            // null.
            if (reader.TokenType == JsonToken.Null) return null;
            if (reader.TokenType != JsonToken.StartArray)
            {
                AnimoLogger.LogError("Reference expected to be an array at Json path:" + reader.Path);
                return null;
            }
            
            var list = serializer.Deserialize<string[]>(reader);
            reader.Skip();
            if (list == null)
                throw new Exception("Expected Guid List at:" + reader.Path);
            GridContext context = serializer.Context.Context as GridContext;
            if(context?.Grid == null)
                AnimoLogger.LogError("Streaming context not passed to serializer. References will not be matched");
            
            var guidValues = new Guid[list.Length];
            for (int i = 0; i < list.Length; i++)
            {
                // A string that is not a Guid is logged and parsing goes on, so the array keeps
                // one slot per saved id.
                var success = Guid.TryParse(list[i], out var guid);
                if(!success) AnimoLogger.LogError("Invalid GUID reference at:" + reader.Path);
                guidValues[i] = guid;
            }

            return (guidValues, context);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { 
            if (value == null) writer.WriteNull();
            else if (value is System.Collections.Generic.IList<GridObject> objects)
            {
                writer.WriteStartArray();
                // Only each element's InstanceId is written here, never the object's contents.
                foreach (var go in objects) writer.WriteValue(go.InstanceId);
                writer.WriteEndArray();
            }
            else
            {
                AnimoLogger.LogError("Do not.");
            }
        }
        
        public sealed override bool CanConvert(Type objectType) =>
            typeof(System.Collections.Generic.IList<GridObject>).IsAssignableFrom(objectType);
    }
}
