// Stand-in for JsonFx's JsonWriter: static Serialize, handed on to Newtonsoft.Json with JsonFx's member rules (see JsonFxBridge).
using System.Globalization;
using System.IO;

namespace JsonFx.Json
{
    public class JsonWriter
    {
        public static string Serialize(object value)
        {
            return Serialize(value, null);
        }

        public static string Serialize(object value, JsonWriterSettings settings)
        {
            var serializer = JsonFxBridge.CreateSerializer(settings != null ? settings.TypeHintName : null, settings != null && settings.PrettyPrint);
            using (var text = new StringWriter(CultureInfo.InvariantCulture))
            {
                using (var writer = new Newtonsoft.Json.JsonTextWriter(text))
                {
                    if (settings != null && settings.PrettyPrint)
                    {
                        writer.IndentChar = '\t';
                        writer.Indentation = 1;
                    }
                    serializer.Serialize(writer, value);
                }
                return text.ToString();
            }
        }
    }
}
