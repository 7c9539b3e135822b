/*
 * Deserializes XML text into objects of a requested type through XmlSerializer, acting as the
 * application/xml data reader. Reader settings must be passed in; CreateSettings supplies a
 * lenient default set.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using JsonFx.Json;

namespace JsonFx.Xml
{
    public class XmlDataReader : IDataReader
    {
        #region Constants

        public const string XmlMimeType = "application/xml";

        #endregion Constants

        #region Fields

        private readonly XmlReaderSettings Settings;
        private readonly XmlSerializerNamespaces Namespaces;

        #endregion Fields

        #region Init

        public XmlDataReader(XmlReaderSettings settings, XmlSerializerNamespaces namespaces)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            this.Settings = settings;

            // Without namespaces, a set mapping the empty prefix to the empty namespace is used.
            if (namespaces == null)
            {
                namespaces = new XmlSerializerNamespaces();
                namespaces.Add(String.Empty, String.Empty);
            }

            this.Namespaces = namespaces;
        }
        #endregion Init

        #region IDataReader Properties

        public string ContentType
        {
            get { return XmlMimeType; }
        }
        #endregion IDataReader Properties

        #region IDataReader Methods

        public object Deserialize(TextReader input, Type type)
        {
            XmlReader reader = XmlReader.Create(input, Settings);

            // Skips the declaration, comments and whitespace to reach the root element before
            // XmlSerializer reads it.
            reader.MoveToContent();

            XmlSerializer serializer = new XmlSerializer(type);
            return serializer.Deserialize(reader);
        }
        #endregion IDataReader Methods

        public static XmlReaderSettings CreateSettings()
        {
            // CloseInput false leaves the caller's TextReader open after reading, and
            // ConformanceLevel.Auto accepts either a full document or a fragment.
            return new XmlReaderSettings()
            {
                CloseInput = false,
                ConformanceLevel = ConformanceLevel.Auto,
                IgnoreComments = true,
                IgnoreWhitespace = true,
                IgnoreProcessingInstructions = true
            };
        }
    }
}
