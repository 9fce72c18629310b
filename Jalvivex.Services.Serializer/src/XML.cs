using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Jalvivex.Services.Serializer
{
    public static class XML
    {
        /// <summary>
        /// Deserialize an xml value into class <T>
        /// </summary>
        /// <typeparam name="T">Class to deserialize</typeparam>
        /// <param name="xmlValue">Value to deserialize</param>
        /// <returns>Deserialization of <paramref name="xmlValue"/> value</returns>
        public static T Deserialize<T>(string xmlValue) where T : new()
        {
            // A new XmlSerializer is built per call, and T needs a public parameterless
            // constructor, as the new() constraint demands.
            var serializingClass = new XmlSerializer(typeof(T));

            using (StringReader stream = new StringReader(xmlValue))
                return (T)serializingClass.Deserialize(stream);
        }

        /// <summary>
        /// Serialize an object to XML
        /// </summary>
        /// <typeparam name="T">Object to serialize</typeparam>
        /// <param name="obj">Object to serialize</param>
        /// <param name="skipXmlDeclaration">True if you don't include XML decleration</param>
        /// <returns>Serialized object as XML string</returns>
        public static string Serialize<T>(T obj, bool skipXmlDeclaration = false) where T : class
        {
            return Serialize(obj, Encoding.UTF8, skipXmlDeclaration);
        }

        /// <summary>
        /// Serialize an object to XML
        /// </summary>
        /// <typeparam name="T">Object to serialize</typeparam>
        /// <param name="obj">Object to serialize</param>
        /// <param name="encoding">Encoding declared for the output</param>
        /// <param name="skipXmlDeclaration">True if you don't include XML decleration</param>
        /// <returns>Serialized object as XML string</returns>
        public static string Serialize<T>(T obj, Encoding encoding, bool skipXmlDeclaration = false) where T : class
        {
            // An empty prefix and namespace stop the xsi and xsd namespace attributes from being
            // written on the root.
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");

            var serializer = new XmlSerializer(typeof(T));

            // A plain StringWriter reports UTF-16, and XmlWriter declares the writer's encoding,
            // not the settings one; this override makes the declaration match.
            using (var sw = new StringWriterCustomEncoding(encoding))
            {
                var settings = new XmlWriterSettings
                {
                    CloseOutput = false,
                    Encoding = encoding,
                    OmitXmlDeclaration = skipXmlDeclaration,
                    Indent = true
                };
                using (var writer = XmlWriter.Create(sw, settings))
                {
                    serializer.Serialize(writer, obj, ns);
                    // Flush before reading the text, or buffered output would be missing from the
                    // result.
                    writer.Flush();
                    return sw.ToString();
                }
            }
        }

        /// <summary>
        /// String writer with custom encoding helper class
        /// </summary>
        private class StringWriterCustomEncoding : StringWriter
        {
            private readonly Encoding _encoding;

            public StringWriterCustomEncoding(Encoding encoding)
            {
                _encoding = encoding;
            }

            /// <summary>
            /// Only the declared name changes; the returned string is still .NET UTF-16 text.
            /// </summary>
            public override Encoding Encoding
            {
                get { return _encoding; }
            }
        }
    }
}
