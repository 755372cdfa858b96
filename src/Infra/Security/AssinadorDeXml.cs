/*
 * Adds an enveloped XML digital signature, made with the RSA key of an X509 certificate, to an XML
 * string and returns the signed text. Each public method parses the text with carrega and builds
 * the Signature node with assina. They differ only in where that node goes and which reference URI
 * it uses. The options are after the element with a matching Id, as the last child of the first
 * element with a given tag, or over the whole document.
 */
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Infra.Security
{
    public class AssinadorDeXml
    {
        public string SignXml(string xml, X509Certificate2 certificado, string id)
        {
            var doc = carrega(xml);
            // If no element has this Id, SelectSingleNode returns null and the next line throws
            // NullReferenceException.
            var elemento = doc.SelectSingleNode("//*[@Id='" + id + "']");
            // The signature becomes the next sibling of the signed element, not its child.
            elemento.ParentNode.InsertAfter(assina(doc, certificado, "#" + id), elemento);
            return doc.OuterXml;
        }

        public string SignXmlPadraoBethaSistemas(string xml, X509Certificate2 certificado, string id, string elementoPai)
        {
            var doc = carrega(xml);
            // Signs the element referenced by id but appends the signature to the first element
            // named elementoPai; if there is none, the indexer returns null and AppendChild
            // throws.
            doc.GetElementsByTagName(elementoPai)[0].AppendChild(assina(doc, certificado, "#" + id));
            return doc.OuterXml;
        }

        public string SignXmlNFSeGif(string xml, X509Certificate2 certificado, string elementoRaiz)
        {
            var doc = carrega(xml);
            // An empty URI makes the reference cover the whole document.
            doc.GetElementsByTagName(elementoRaiz)[0].AppendChild(assina(doc, certificado, ""));
            return doc.OuterXml;
        }

        private static XmlDocument carrega(string xml)
        {
            // Whitespace is preserved so that the text that is hashed matches the text returned.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            return doc;
        }

        private static XmlNode assina(XmlDocument doc, X509Certificate2 certificado, string uri)
        {
            var signedXml = new SignedXml(doc) { SigningKey = certificado.GetRSAPrivateKey() };
            var reference = new Reference(uri);
            // The enveloped transform leaves the Signature element out of the digest, so inserting
            // it afterwards does not invalidate the hash; C14N then canonicalises the rest.
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigC14NTransform());
            signedXml.AddReference(reference);
            signedXml.KeyInfo = new KeyInfo();
            signedXml.KeyInfo.AddClause(new KeyInfoX509Data(certificado));
            signedXml.ComputeSignature();
            // ImportNode copies the generated element into doc so it can be inserted there.
            return doc.ImportNode(signedXml.GetXml(), true);
        }
    }
}
