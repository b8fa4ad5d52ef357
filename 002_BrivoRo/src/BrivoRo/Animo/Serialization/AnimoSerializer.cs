using Newtonsoft.Json;

namespace BrivoRo.Animo.Serialization
{
    /// <summary>
    /// Reads the JSON files the trainer writes beside its checkpoints.
    /// </summary>
    public static class AnimoSerializer
    {
        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
