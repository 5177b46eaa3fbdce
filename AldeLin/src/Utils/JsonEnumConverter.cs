using System;
using Newtonsoft.Json;

namespace AldeLin
{
    /// <summary>
    /// Writes an enum value by its name and reads it back from the name (ignoring case) or from
    /// its number.
    /// </summary>
    public class JsonEnumConverter<T> : JsonConverter where T : struct
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(T);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Integer)
            {
                return Enum.ToObject(typeof(T), Convert.ToInt32(reader.Value));
            }
            return Enum.Parse(typeof(T), (string)reader.Value, true);
        }
    }
}
