/*
 * Pluggable serialization contracts. Readers deserialize text into a requested type and writers
 * serialize objects to text, each naming its content type. Providers choose a reader or writer by
 * header or by file extension. A type can also handle its own JSON reading and writing, or convert
 * itself to and from a string key.
 */
using System;
using System.IO;
using System.Text;

namespace JsonFx.Json
{
    public interface IDataReader
    {
        string ContentType { get; }

        object Deserialize(TextReader input, Type data);
    }

    public interface IDataReaderProvider
    {
        IDataReader Find(string contentTypeHeader);
    }

    public interface IDataWriter
    {
        Encoding ContentEncoding { get; }

        string ContentType { get; }

        string FileExtension { get; }

        void Serialize(TextWriter output, object data);
    }

    public interface IDataWriterProvider
    {
        IDataWriter DefaultDataWriter { get; }

        IDataWriter Find(string extension);

        IDataWriter Find(string acceptHeader, string contentTypeHeader);
    }

    public interface IJsonSerializable
    {
        void ReadJson(JsonReader reader);

        void WriteJson(JsonWriter writer);
    }

    public interface IJsonStringKeyConvertible
    {
        string ConvertToKey();

        void DeserializeFromKey(string key);
    }

    public delegate void WriteDelegate<T>(JsonWriter writer, T value);
}
