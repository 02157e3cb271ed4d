/*
 * Stores an EvolveElementId in JSON as its Id written as a string, so 42 becomes "42"; when
 * reading, a value that does not parse as an int gives an id of 0.
 */
using System;
using Newtonsoft.Json;
using RalveZo.Common.Structs;

namespace RalveZo.Common.JSON
{
    public class EvolveElementIdJsonConverter : JsonConverter<EvolveElementId>
    {
        public override void WriteJson(JsonWriter writer, EvolveElementId value, JsonSerializer serializer)
        {
            string jsonString = $"{value.Id}";
            writer.WriteValue(jsonString);
        }

        public override EvolveElementId ReadJson(JsonReader reader, Type objectType, EvolveElementId existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            int.TryParse((string)reader.Value, out int valueInt);
            return new EvolveElementId(valueInt);
        }
    }
}
