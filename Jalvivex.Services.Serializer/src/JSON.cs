using Newtonsoft.Json;
using System;

namespace Jalvivex.Services.Serializer
{
    public static class JSON
    {
        /// <summary>
        /// Deserialize a json value into class <T>
        /// </summary>
        /// <typeparam name="T">Class to deserialize</typeparam>
        /// <param name="val">Value to deserialize</param>
        /// <returns>Deserialization of <paramref name="val"/> value</returns>
        public static T Deserialize<T>(string val) where T : new()
        {
            return JsonConvert.DeserializeObject<T>(val);
        }

        /// <summary>
        /// Serialize an object into a Json string
        /// </summary>
        /// <typeparam name="T">Object to serialize</typeparam>
        /// <param name="obj">Object to serialize</param>
        /// <param name="NullValueHandlingIgnore">Ignore null conversion.</param>
        /// <param name="DefaultValueHandlingIgnore">Ignore default value conversion.</param>
        /// <returns>Object serialized as json</returns>
        public static string Serialize<T>(T obj, bool NullValueHandlingIgnore = true, bool DefaultValueHandlingIgnore = true) where T : class
        {
            // Ignore drops properties whose value is null from the output; Include writes them as
            // "null".
            var NVH = NullValueHandlingIgnore ? NullValueHandling.Ignore : NullValueHandling.Include;
            // Ignore also drops values equal to their type default, so 0, false and empty GUIDs
            // vanish too, not only nulls.
            var DVH = DefaultValueHandlingIgnore ? DefaultValueHandling.Ignore : DefaultValueHandling.Include;
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NVH,
                DefaultValueHandling = DVH
            };
            return JsonConvert.SerializeObject(obj, settings);
        }

        /// <summary>
        /// A Json Converter class
        /// </summary>
        /// <typeparam name="T">Class to serialize</typeparam>
        public class JSONConverter<T> : JsonConverter
        {
            /// <summary>
            /// Set while this converter hands the value back to the serializer, so a converter
            /// attached to the class T is not picked again for the same value.
            /// </summary>
            [ThreadStatic]
            private static bool _isPassing;

            public override bool CanRead => !_isPassing;

            public override bool CanWrite => !_isPassing;

            /// <summary>
            /// Claims every type, so it must be attached to a specific property or class rather
            /// than added to global converters.
            /// </summary>
            public override bool CanConvert(Type objectType)
            {
                return true;
            }

            /// <summary>
            /// Always reads as T, ignoring objectType and existingValue, so the target member must
            /// accept a T.
            /// </summary>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                _isPassing = true;
                try { return serializer.Deserialize<T>(reader); }
                finally { _isPassing = false; }
            }

            /// <summary>
            /// The same serializer gets the value back with this converter switched off for it.
            /// </summary>
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                _isPassing = true;
                try { serializer.Serialize(writer, value); }
                finally { _isPassing = false; }
            }
        }
    }
}
