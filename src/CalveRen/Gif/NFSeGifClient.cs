/*
 * Posts an XML string as UTF-8 text/xml to the URL given at construction and returns the response
 * body on a success status. Otherwise it reads the first faultstring element of the XML reply,
 * strips a fixed prefix from its text and throws that text as an Exception.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;

namespace CalveRen.Gif
{
    public class NFSeGifClient
    {
        private readonly string url;

        public NFSeGifClient(string url)
        {
            this.url = url;
        }

        public string Post(string doc)
        {
            HttpResponseMessage response = null;
            HttpClient client = new HttpClient();
            var requestContent = new StringContent(doc, System.Text.Encoding.UTF8, "text/xml");

            // WaitAll blocks the caller until the send ends, so network errors reach the caller
            // wrapped in an AggregateException.
            Task.WaitAll(Task.Run(async () =>
            {
                response = await client.PostAsync(url, requestContent);
            }));

            string responseContent = null;
            Task.WaitAll(Task.Run(async () =>
            {
                responseContent = await response.Content.ReadAsStringAsync();
            }));

            if (response.IsSuccessStatusCode)
                return responseContent;

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(responseContent);

            // Indexing [0] throws if the error reply has no faultstring element, and LoadXml
            // throws first if the reply is not XML.
            var message = xmldoc.GetElementsByTagName("faultstring")[0].InnerText;
            message = message.Replace("ERRO : cvc-pattern-valid: ", "");

            throw new Exception(message);
        }
    }
}
