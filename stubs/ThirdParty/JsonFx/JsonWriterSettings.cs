// Stand-in for JsonFx's JsonWriterSettings: indented output and the name of the type-hint member written on every object.
namespace JsonFx.Json
{
    public class JsonWriterSettings
    {
        private string typeHintName;

        public bool PrettyPrint { get; set; }

        /// <summary>When set, every object is written with this member first, holding its type's [JsonName] or full name; readers take it back (see JsonReader).</summary>
        public string TypeHintName
        {
            get { return typeHintName; }
            set { typeHintName = value; JsonFxBridge.RememberHintName(value); }
        }
    }
}
