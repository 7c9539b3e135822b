// Stand-in for JsonFx's serialization rules (internal): the Newtonsoft.Json serializer, contract resolver and converters behind JsonReader and JsonWriter.
// Rules: public fields and public get+set properties (plus [JsonMember] non-public ones), [JsonIgnore] left out, [JsonName]
// renames, a member equal to its [DefaultValue] is not written, enums by name, Unity structs by their public fields only,
// JsonFx converters (every concrete JsonFx.Json.JsonConverter subclass in a loaded assembly) for the types they claim,
// untyped values read as int/long/double/string/bool/Dictionary<string,object>/object[], and a type-hint member
// (JsonWriterSettings.TypeHintName, or "__type") naming the type by its class [JsonName] or full name.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Reflection;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using NJ = Newtonsoft.Json;

namespace JsonFx.Json
{
    internal static class JsonFxBridge
    {
        internal const string DefaultHintName = "__type";

        private static readonly ConcurrentDictionary<string, JsonFxContractResolver> resolvers = new ConcurrentDictionary<string, JsonFxContractResolver>();
        private static readonly ConcurrentDictionary<string, bool> hintNames = new ConcurrentDictionary<string, bool>(new[] { new KeyValuePair<string, bool>(DefaultHintName, true) });
        private static readonly ConcurrentDictionary<string, Type> typesByHint = new ConcurrentDictionary<string, Type>();
        private static readonly ConcurrentDictionary<Type, JsonConverter[]> converterByType = new ConcurrentDictionary<Type, JsonConverter[]>();

        private static readonly object scanLock = new object();
        private static volatile bool scanDirty = true;
        private static List<JsonConverter> converters = new List<JsonConverter>();
        private static Dictionary<string, Type> typesByJsonName = new Dictionary<string, Type>();

        static JsonFxBridge()
        {
            AppDomain.CurrentDomain.AssemblyLoad += (sender, args) =>
            {
                if (UsesThisAssembly(args.LoadedAssembly))
                    scanDirty = true;
            };
        }

        private static bool UsesThisAssembly(Assembly asm)
        {
            var self = typeof(JsonFxBridge).Assembly;
            if (asm == self)
                return true;
            if (asm.IsDynamic)
                return false;
            var selfName = self.GetName().Name;
            return asm.GetReferencedAssemblies().Any(r => r.Name == selfName);
        }

        internal static void RememberHintName(string name)
        {
            if (!string.IsNullOrEmpty(name))
                hintNames[name] = true;
        }

        internal static NJ.JsonSerializer CreateSerializer(string hintName, bool pretty)
        {
            var serializer = new NJ.JsonSerializer
            {
                ContractResolver = resolvers.GetOrAdd(hintName ?? "", h => new JsonFxContractResolver(h.Length == 0 ? null : h)),
                Formatting = pretty ? NJ.Formatting.Indented : NJ.Formatting.None,
                DateParseHandling = NJ.DateParseHandling.None,
                FloatParseHandling = NJ.FloatParseHandling.Double,
                ObjectCreationHandling = NJ.ObjectCreationHandling.Replace,
                MissingMemberHandling = NJ.MissingMemberHandling.Ignore,
                ConstructorHandling = NJ.ConstructorHandling.AllowNonPublicDefaultConstructor,
                MetadataPropertyHandling = NJ.MetadataPropertyHandling.Ignore,
                TypeNameHandling = NJ.TypeNameHandling.None,
                Culture = CultureInfo.InvariantCulture,
            };
            serializer.Converters.Add(JsonFxConverterAdapter.Instance);
            serializer.Converters.Add(HintedObjectConverter.Instance);
            serializer.Converters.Add(new StringEnumConverter());
            serializer.Converters.Add(FloatConverter.Instance);
            return serializer;
        }

        internal static NJ.JsonTextReader CreateReader(string json)
        {
            return new NJ.JsonTextReader(new StringReader(json))
            {
                DateParseHandling = NJ.DateParseHandling.None,
                FloatParseHandling = NJ.FloatParseHandling.Double,
            };
        }

        internal static bool IsUnityStruct(Type type)
        {
            return type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.Assembly == typeof(UnityEngine.Vector3).Assembly;
        }

        internal static bool SameAsDefault(object value, object defaultValue)
        {
            if (Equals(value, defaultValue))
                return true;
            if (value == null || defaultValue == null)
                return false;
            if (IsNumber(value) && IsNumber(defaultValue))
                return Convert.ToDouble(value, CultureInfo.InvariantCulture) == Convert.ToDouble(defaultValue, CultureInfo.InvariantCulture);
            return false;
        }

        private static bool IsNumber(object o)
        {
            switch (Type.GetTypeCode(o.GetType()))
            {
                case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
                case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
                case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
                    return !o.GetType().IsEnum;
                default:
                    return false;
            }
        }

        /// <summary>JSON as JsonFx hands it to untyped targets; with a serializer, objects carrying a known type hint become that type.</summary>
        internal static object ToPlain(JToken token, NJ.JsonSerializer serializer)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var obj = (JObject)token;
                    if (serializer != null)
                    {
                        var hinted = TypeFromHint(obj);
                        if (hinted != null)
                            return obj.ToObject(hinted, serializer);
                    }
                    var dict = new Dictionary<string, object>();
                    foreach (var member in obj.Properties())
                        dict[member.Name] = ToPlain(member.Value, serializer);
                    return dict;
                case JTokenType.Array:
                    return ((JArray)token).Select(t => ToPlain(t, serializer)).ToArray();
                case JTokenType.Integer:
                    var raw = ((JValue)token).Value;
                    if (raw is BigInteger big)
                        return (double)big;
                    long l = Convert.ToInt64(raw, CultureInfo.InvariantCulture);
                    return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                case JTokenType.Float:
                    return Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return token is JValue v ? v.Value : token.ToString();
            }
        }

        internal static string HintNameOf(Type type)
        {
            var attr = type.GetCustomAttribute<JsonNameAttribute>(false);
            return attr != null && !string.IsNullOrEmpty(attr.Name) ? attr.Name : type.FullName;
        }

        /// <summary>The concrete type named by the object's type-hint member, or null.</summary>
        internal static Type TypeFromHint(JObject obj)
        {
            foreach (var hint in hintNames.Keys)
            {
                if (obj.TryGetValue(hint, StringComparison.Ordinal, out var value) && value.Type == JTokenType.String)
                {
                    var type = ResolveTypeName((string)value);
                    if (type != null && type != typeof(object) && !type.IsAbstract && !type.IsInterface)
                        return type;
                }
            }
            return null;
        }

        private static Type ResolveTypeName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            if (typesByHint.TryGetValue(name, out var cached))
                return cached;
            Scan();
            Type found;
            lock (scanLock)
                typesByJsonName.TryGetValue(name, out found);
            if (found == null)
                found = Type.GetType(name, false);
            if (found == null)
            {
                var fullName = name.Split(',')[0].Trim();
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    found = asm.GetType(fullName, false);
                    if (found != null)
                        break;
                }
            }
            if (found != null)
                typesByHint[name] = found;
            return found;
        }

        /// <summary>The JsonFx converter claiming this type, or null.</summary>
        internal static JsonConverter FindConverter(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            Scan();
            var hit = converterByType.GetOrAdd(type, t =>
            {
                lock (scanLock)
                    return converters.Where(c => c.CanConvert(t)).Take(1).ToArray();
            });
            return hit.Length > 0 ? hit[0] : null;
        }

        /// <summary>Finds JsonFx converters and class-level [JsonName]s in the loaded assemblies that use this one (again after an assembly loads).</summary>
        private static void Scan()
        {
            if (!scanDirty)
                return;
            lock (scanLock)
            {
                if (!scanDirty)
                    return;
                scanDirty = false;
                var foundConverters = new List<JsonConverter>();
                var foundNames = new Dictionary<string, Type>();
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a.FullName, StringComparer.Ordinal))
                {
                    if (!UsesThisAssembly(asm))
                        continue;
                    Type[] types;
                    try { types = asm.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (var t in types.OrderBy(t => t.FullName, StringComparer.Ordinal))
                    {
                        if (t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && typeof(JsonConverter).IsAssignableFrom(t)
                            && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                        {
                            try { foundConverters.Add((JsonConverter)Activator.CreateInstance(t, true)); }
                            catch (Exception) { }
                        }
                        var attr = t.GetCustomAttribute<JsonNameAttribute>(false);
                        if (attr != null && !string.IsNullOrEmpty(attr.Name) && !foundNames.ContainsKey(attr.Name))
                            foundNames[attr.Name] = t;
                    }
                }
                converters = foundConverters;
                typesByJsonName = foundNames;
                converterByType.Clear();
            }
        }
    }

    internal sealed class JsonFxContractResolver : DefaultContractResolver
    {
        private readonly string hintName;

        public JsonFxContractResolver(string hintName)
        {
            this.hintName = hintName;
            IgnoreSerializableInterface = true;
            IgnoreSerializableAttribute = true;
        }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            const BindingFlags declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var result = new List<MemberInfo>();
            if (JsonFxBridge.IsUnityStruct(objectType))
            {
                result.AddRange(objectType.GetFields(BindingFlags.Instance | BindingFlags.Public));
                return result;
            }
            var names = new HashSet<string>();
            for (var t = objectType; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (var p in t.GetProperties(declared))
                {
                    if (p.GetIndexParameters().Length > 0 || p.IsDefined(typeof(JsonIgnoreAttribute), true))
                        continue;
                    bool forced = p.IsDefined(typeof(JsonMemberAttribute), true);
                    if (forced ? !p.CanRead : (p.GetGetMethod() == null || p.GetSetMethod() == null))
                        continue;
                    if (names.Add(p.Name))
                        result.Add(p);
                }
            }
            for (var t = objectType; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (var f in t.GetFields(declared))
                {
                    if (f.IsLiteral || f.Name.IndexOf('<') >= 0 || f.IsDefined(typeof(JsonIgnoreAttribute), true))
                        continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(JsonMemberAttribute), true))
                        continue;
                    if (names.Add(f.Name))
                        result.Add(f);
                }
            }
            return result;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, NJ.MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            property.Ignored = false;
            property.DefaultValueHandling = NJ.DefaultValueHandling.Include;
            if (member is FieldInfo field)
            {
                property.Readable = true;
                property.Writable = !field.IsInitOnly;
            }
            else if (member is PropertyInfo prop)
            {
                property.Readable = prop.CanRead;
                property.Writable = prop.CanWrite;
            }
            var rename = member.GetCustomAttribute<JsonNameAttribute>(true);
            if (rename != null && !string.IsNullOrEmpty(rename.Name))
                property.PropertyName = rename.Name;
            var defaultValue = member.GetCustomAttribute<DefaultValueAttribute>(true);
            if (defaultValue != null)
            {
                var provider = property.ValueProvider;
                var earlier = property.ShouldSerialize;
                var value = defaultValue.Value;
                property.ShouldSerialize = o => (earlier == null || earlier(o)) && !JsonFxBridge.SameAsDefault(provider.GetValue(o), value);
            }
            return property;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var contract = base.CreateObjectContract(objectType);
            if (hintName != null && !contract.Properties.Contains(hintName))
            {
                contract.Properties.Insert(0, new JsonProperty
                {
                    PropertyName = hintName,
                    UnderlyingName = hintName,
                    PropertyType = typeof(string),
                    DeclaringType = objectType,
                    ValueProvider = new ConstantValueProvider(JsonFxBridge.HintNameOf(objectType)),
                    Readable = true,
                    Writable = false,
                });
            }
            return contract;
        }

        private sealed class ConstantValueProvider : IValueProvider
        {
            private readonly object value;
            public ConstantValueProvider(object value) { this.value = value; }
            public object GetValue(object target) { return value; }
            public void SetValue(object target, object value) { }
        }
    }

    /// <summary>Hands a type claimed by a JsonFx converter to that converter, through a name→value dictionary.</summary>
    internal sealed class JsonFxConverterAdapter : NJ.JsonConverter
    {
        internal static readonly JsonFxConverterAdapter Instance = new JsonFxConverterAdapter();

        public override bool CanConvert(Type objectType)
        {
            return JsonFxBridge.FindConverter(objectType) != null;
        }

        public override void WriteJson(NJ.JsonWriter writer, object value, NJ.JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            var type = value.GetType();
            serializer.Serialize(writer, JsonFxBridge.FindConverter(type).WriteJson(type, value));
        }

        public override object ReadJson(NJ.JsonReader reader, Type objectType, object existingValue, NJ.JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            var type = Nullable.GetUnderlyingType(objectType) ?? objectType;
            if (token.Type == JTokenType.Null)
                return objectType.IsValueType && Nullable.GetUnderlyingType(objectType) == null ? Activator.CreateInstance(objectType) : null;
            if (!(token is JObject))
                throw new NJ.JsonSerializationException("Expected a JSON object for " + type + ", got " + token.Type + ".");
            return JsonFxBridge.FindConverter(type).ReadJson(type, (Dictionary<string, object>)JsonFxBridge.ToPlain(token, null));
        }
    }

    /// <summary>Reads object-typed, abstract and interface targets: by the type hint when present, else as plain JsonFx values.</summary>
    internal sealed class HintedObjectConverter : NJ.JsonConverter
    {
        internal static readonly HintedObjectConverter Instance = new HintedObjectConverter();

        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            if (objectType == typeof(object))
                return true;
            return (objectType.IsAbstract || objectType.IsInterface) && !typeof(System.Collections.IEnumerable).IsAssignableFrom(objectType);
        }

        public override object ReadJson(NJ.JsonReader reader, Type objectType, object existingValue, NJ.JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            if (token is JObject obj)
            {
                var hinted = JsonFxBridge.TypeFromHint(obj);
                if (hinted != null && objectType.IsAssignableFrom(hinted))
                    return obj.ToObject(hinted, serializer);
            }
            if (objectType == typeof(object))
                return JsonFxBridge.ToPlain(token, serializer);
            if (token.Type == JTokenType.Null)
                return null;
            throw new NJ.JsonSerializationException("Cannot create " + objectType + ": the JSON names no concrete type (type hint \"" + JsonFxBridge.DefaultHintName + "\").");
        }

        public override void WriteJson(NJ.JsonWriter writer, object value, NJ.JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>Writes float and double the way JsonFx does: shortest round-trip text, no forced ".0".</summary>
    internal sealed class FloatConverter : NJ.JsonConverter
    {
        internal static readonly FloatConverter Instance = new FloatConverter();

        public override bool CanRead => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(float) || objectType == typeof(double);
        }

        public override void WriteJson(NJ.JsonWriter writer, object value, NJ.JsonSerializer serializer)
        {
            if (value is float f)
            {
                if (float.IsFinite(f)) writer.WriteRawValue(f.ToString("R", CultureInfo.InvariantCulture));
                else writer.WriteValue(f);
            }
            else
            {
                var d = (double)value;
                if (double.IsFinite(d)) writer.WriteRawValue(d.ToString("R", CultureInfo.InvariantCulture));
                else writer.WriteValue(d);
            }
        }

        public override object ReadJson(NJ.JsonReader reader, Type objectType, object existingValue, NJ.JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
