/*
 * Serializes a whole VoxelGrid through a per-thread serializer built from SerializerSettings,
 * giving it a fresh GridContext on each call. Reading fills the grid first, then resolves the
 * queued references, then lets each object and the storage finish their setup, in that order.
 */
using System.Runtime.Serialization;
using System.Threading;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Serialization
{
    internal class VoxelGridConverter : JsonConverter
    {
        /// <summary>
        /// Serializer Settings using the default rules
        /// </summary>
        public static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings()
        {
            ContractResolver = new VoxelGridContractResolver(),
            Converters = {new GridObjectJsonConverter()},
            ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
        };

        /// <summary>
        /// Thread local serializer. JsonSerializer is not Thread safe.
        /// </summary>
        public static readonly ThreadLocal<JsonSerializer> Serializer = new ThreadLocal<JsonSerializer>(() => JsonSerializer.Create(SerializerSettings));
        
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            JsonSerializer ser = Serializer.Value;
            GridContext context = new GridContext((VoxelGrid)value);
            // The context travels in the StreamingContext, where the reference converters read it
            // back from serializer.Context.Context.
            ser.Context = new StreamingContext(serializer.Context.State,context);
            ser.Serialize(writer, value);
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Without an existing grid, a new empty one is filled and returned.
            if (existingValue == null) existingValue = new VoxelGrid();
            var grid = (VoxelGrid) existingValue;
            var context = new GridContext(grid);
            JsonSerializer ser = Serializer.Value;
            ser.Context = new StreamingContext(ser.Context.State, context);
            ser.Populate(reader, grid);
            // References are applied only after Populate, once every object in the grid exists, so
            // an id can name an object read later in the JSON.
            context.ApplyReferences();
            foreach (var gridObject in grid.Objects)
            {
                gridObject.SetGridOnDeserialize(grid);
            }
            // Storage is notified last, after every object has had its grid set.
            grid.Storage.OnGridDeserialized();
            return existingValue;
        }

        public override bool CanConvert(System.Type objectType) => objectType == typeof(VoxelGrid);
    }
}
