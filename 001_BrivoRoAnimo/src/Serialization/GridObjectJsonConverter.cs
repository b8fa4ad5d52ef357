/*
 * Reads any GridObject by its runtime class: the JSON object's TypeId picks the concrete type
 * through ObjectRegistry, and the rest of the object is populated into that instance, or into an
 * existing one the serializer supplies. Writing is left to the default serializer.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrivoRo.Animo.Config;

namespace BrivoRo.Animo.Serialization
{
    internal class GridObjectJsonConverter : JsonConverter
    {
        public override sealed object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {

            bool hasExistingValue = existingValue != null;
            if (hasExistingValue && !(existingValue is GridObject))
                throw new JsonSerializationException(
                    "Converter cannot read JSON with the specified existing value. GridObject is required.");

            if (reader.TokenType == JsonToken.Null || reader.TokenType == JsonToken.Undefined) return null;
            if (reader.TokenType != JsonToken.StartObject) throw new JsonException();
            JObject jObject = JObject.Load(reader);
            // The whole object is buffered first, so TypeId can be read even when it is not the
            // first key.
            int? typeId = jObject.Value<int?>(nameof(GridObject.TypeId));
            if (!typeId.HasValue) throw new JsonException($"{reader.Path}: Grid element does not contain TypeId");
            Type type = ObjectRegistry.ToType((Constants.TypeIds)typeId.Value);
            // An existing value is filled in place and keeps its own class even if TypeId names
            // another.
            var target = hasExistingValue ? existingValue : Activator.CreateInstance(type);
            serializer.Populate(jObject.CreateReader(), target);
            return (GridObject)target;
        }

        public override bool CanWrite => false;
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
            throw new NotSupportedException();

        public override sealed bool CanConvert(Type objectType) => typeof(GridObject).IsAssignableFrom(objectType);
    }
}
