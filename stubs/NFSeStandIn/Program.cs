// Stand-in for the outside servers that the NFS-e library calls (the municipal web
// services, SEFIN Nacional and the Emissor Nacional). It is not any of those servers:
// it keeps what it receives in memory and answers in each service's own format, one
// file per service. Run it alone with
//   dotnet run --project stubs/NFSeStandIn --urls http://127.0.0.1:5080
// or start it in-process with NFSeStandIn.StandIn.Start().
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

NFSeStandIn.StandIn.Build(args).Run();

namespace NFSeStandIn
{
    public static class StandIn
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            Ipm.Map(app);
            Curitiba.Map(app);
            Betha.Map(app);
            Elotech.Map(app);
            return app;
        }

        // Starts the stand-in on a free loopback port and gives its address.
        public static string Start()
        {
            var app = Build(new[] { "--urls", "http://127.0.0.1:0" });
            app.Start();
            return app.Urls.First();
        }

        private static readonly XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";

        // A SOAP endpoint: the first element of the body names the operation; the answer is put in a new envelope.
        public static void MapSoap(WebApplication app, string caminho, Func<XElement, HttpRequest, XElement> responde)
        {
            app.MapPost(caminho, async (HttpRequest request) =>
            {
                var envelope = await XDocument.LoadAsync(request.Body, LoadOptions.None, default);
                var operacao = envelope.Root.Elemento("Body").Elements().First();
                var resposta = new XElement(soap + "Envelope", new XElement(soap + "Body", responde(operacao, request)));
                return Results.Content(resposta.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
            });
        }

        // The Ids (or "" for the whole document) referred to by the signatures that check.
        public static HashSet<string> IdsAssinados(string xml)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            var ids = new HashSet<string>();
            foreach (XmlElement assinatura in doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl))
            {
                var signedXml = new SignedXml(doc);
                signedXml.LoadXml(assinatura);
                if (signedXml.CheckSignature())
                    foreach (Reference referencia in signedXml.SignedInfo.References)
                        ids.Add(referencia.Uri.TrimStart('#'));
            }
            return ids;
        }

        // A verification code computed from the invoice's data.
        public static string CodigoDeVerificacao(params object[] dados)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(string.Join("|", dados)))).Substring(0, 8);
        }

        // The element reached through the children of these local names, or null.
        public static XElement Elemento(this XElement elemento, params string[] caminho)
        {
            foreach (var nome in caminho)
                elemento = elemento?.Elements().FirstOrDefault(e => e.Name.LocalName == nome);
            return elemento;
        }

        public static string Valor(this XElement elemento, params string[] caminho)
        {
            return elemento.Elemento(caminho)?.Value;
        }
    }
}
