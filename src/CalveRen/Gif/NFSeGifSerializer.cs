/*
 * Turns objects into compact XML strings and parses XML replies back into typed objects, with one
 * fixed default namespace on both sides. Serialize writes the object with no declaration and no
 * indentation, and its two-argument form can also strip the default xmlns attribute from the text.
 * Deserialize unescapes embedded XML, finds the first element named after the target type, removes
 * a Signature element from the document and reads the found element with a serializer cached per
 * type.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace CalveRen.Gif
{
    public class NFSeGifSerializer
    {
        private const string defaultNamespace = "http://ws.pc.gif.com.br/";
        private static readonly ConcurrentDictionary<Type, XmlSerializer> serializers = new ConcurrentDictionary<Type, XmlSerializer>();

        public string Serialize<T>(T value)
        {
            var ns = new XmlSerializerNamespaces();
            var serializer = new XmlSerializer(typeof(T), defaultNamespace);
            var settings = new XmlWriterSettings
            {
                CheckCharacters = true,
                Encoding = Encoding.UTF8,
                Indent = false,
                OmitXmlDeclaration = true,
            };
            var stream = new StringWriter();
            var writer = XmlWriter.Create(stream, settings);
            serializer.Serialize(writer, value, ns);
            return stream.ToString();
        }

        public string Serialize<T>(T value, bool isIncluirNamespace)
        {
            var ns = new XmlSerializerNamespaces();
            var serializer = new XmlSerializer(typeof(T), defaultNamespace);
            var settings = new XmlWriterSettings
            {
                CheckCharacters = true,
                Encoding = Encoding.UTF8,
                Indent = false,
                OmitXmlDeclaration = true,
                NamespaceHandling = NamespaceHandling.OmitDuplicates
            };
            var stream = new StringWriter();
            var writer = XmlWriter.Create(stream, settings);
            serializer.Serialize(writer, value, ns);

            var xml = stream.ToString();

            // With false, only the exact default-namespace declaration text is removed, so a
            // declaration written any other way stays in the output.
            if (!isIncluirNamespace)
                xml = xml.Replace(@" xmlns=""http://ws.pc.gif.com.br/""", "");

            return xml;
        }

        public T Deserialize<T>(string value)
        {
            // Replies may carry the payload as escaped text: the escaped declaration is dropped
            // first, then every &lt; and &gt; becomes an angle bracket so that the whole string
            // parses as one document.
            value = value.Replace("&lt;?xml version=\"1.0\" encoding=\"UTF-8\"?&gt;", "");
            value = value.Replace("&lt;", "<").Replace("&gt;", ">");
            var doc = XDocument.Parse(value);

            // Matching uses the local name only, so the wrapper's namespace does not matter; if no
            // element has the type's name, root is null and CreateReader below throws.
            var root = doc.Root.DescendantsAndSelf().FirstOrDefault(d => d.Name.LocalName.Equals(typeof(T).Name));
            
            // The first Signature descendant is removed even when it lies inside the matched
            // element, so it is not part of what the serializer reads.
            doc.Root.Descendants().FirstOrDefault(d => d.Name.LocalName.Equals("Signature"))?.Remove();

            XmlRootAttribute rootAttribute = new XmlRootAttribute
            {
                ElementName = typeof(T).Name,
                Namespace = defaultNamespace,
                IsNullable = true
            };

            // GetOrAdd keeps one serializer per type; the root attribute only takes effect on the
            // first call for a type, and because it is built from the type alone, later calls
            // would build the same one.
            var serializer = serializers.GetOrAdd(typeof(T), t => new XmlSerializer(t, rootAttribute));
            var xmlreader = root.CreateReader();
            return (T)serializer.Deserialize(xmlreader);
        }
    }
}
