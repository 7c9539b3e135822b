// Stand-in for JsonFx's JsonReader: Deserialize<T> and PopulateObject, handed on to Newtonsoft.Json with JsonFx's member rules (see JsonFxBridge).
using System.IO;

namespace JsonFx.Json
{
    public class JsonReader
    {
        private readonly string input;

        public JsonReader(string input)
        {
            this.input = input;
        }

        /// <summary>Null or blank input gives default(T).</summary>
        public static T Deserialize<T>(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return default(T);
            var serializer = JsonFxBridge.CreateSerializer(null, false);
            using (var reader = JsonFxBridge.CreateReader(value))
                return serializer.Deserialize<T>(reader);
        }

        /// <summary>Fills obj's members (of its run-time type) from the JSON object; members the JSON lacks keep their values.</summary>
        public void PopulateObject<T>(T obj)
        {
            if (string.IsNullOrWhiteSpace(input))
                return;
            var serializer = JsonFxBridge.CreateSerializer(null, false);
            using (var reader = JsonFxBridge.CreateReader(input))
                serializer.Populate(reader, obj);
        }
    }
}
