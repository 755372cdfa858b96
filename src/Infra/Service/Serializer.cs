/*
 * Converts objects to and from XML text with XmlSerializer. Serializers built with a custom root
 * are cached in a static concurrent dictionary keyed by type, root namespace and element name,
 * since XmlSerializer does not reuse instances made with that constructor itself; the other paths
 * build a fresh serializer on each call.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Infra.Service
{
    public class Serializer
    {
        private static readonly ConcurrentDictionary<(Type, string, string), XmlSerializer> serializers = new ConcurrentDictionary<(Type, string, string), XmlSerializer>();

        public string ToXmlString<T>(T value, XmlRootAttribute root = null)
        {
            var serializer = root == null ? new XmlSerializer(typeof(T)) : serializers.GetOrAdd((typeof(T), root.Namespace, root.ElementName), _ => new XmlSerializer(typeof(T), root));
            var stream = new StringWriter();
            // The declaration is omitted because a StringWriter reports UTF-16, so the declaration
            // would name UTF-16.
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { OmitXmlDeclaration = true }))
                serializer.Serialize(writer, value);
            return stream.ToString();
        }

        public string ToXmlStringUTF8<T>(T value)
        {
            var stream = new MemoryStream();
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = Encoding.UTF8 }))
                new XmlSerializer(typeof(T)).Serialize(writer, value);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public T FromXmlString<T>(string xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }
    }
}
