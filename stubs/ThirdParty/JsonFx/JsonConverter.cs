// Stand-in for JsonFx's JsonConverter: a type's own reader/writer through a name→value dictionary; every concrete subclass in a loaded assembly is used without registration.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace JsonFx.Json
{
    public abstract class JsonConverter
    {
        public abstract bool CanConvert(Type type);

        /// <summary>values holds the JSON object's members: numbers as int (when they fit), long or double, strings, bools, nested dictionaries and object[].</summary>
        public abstract object ReadJson(Type type, Dictionary<string, object> values);

        public abstract Dictionary<string, object> WriteJson(Type type, object value);

        public float CastFloat(object value)
        {
            return Convert.ToSingle(value, CultureInfo.InvariantCulture);
        }
    }
}
