// Stand-in for the outside servers that the NFS-e library calls (the municipal web
// services, SEFIN Nacional and the Emissor Nacional). It is not any of those servers:
// it keeps what it receives in memory and answers in each service's own format, one
// file per service. Run it alone with
//   dotnet run --project stubs/NFSeStandIn --urls http://127.0.0.1:5080
// or start it in-process with NFSeStandIn.StandIn.Start().
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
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
            Gif.Map(app);
            Nacional.Map(app);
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
                try
                {
                    var resposta = new XElement(soap + "Envelope", new XElement(soap + "Body", responde(operacao, request)));
                    return Results.Content(resposta.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
                }
                catch (Exception e)
                {
                    var falha = new XElement(soap + "Envelope", new XElement(soap + "Body",
                        new XElement(soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", e.Message))));
                    return Results.Content(falha.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8", null, 500);
                }
            });
        }

        // The ABRASF list of messages, each with its code, message and correction.
        public static XElement ListaMensagemRetorno(XNamespace ns, params string[][] mensagens)
        {
            return new XElement(ns + "ListaMensagemRetorno", mensagens.Select(m => new XElement(ns + "MensagemRetorno",
                new XElement(ns + "Codigo", m[0]), new XElement(ns + "Mensagem", m[1]), new XElement(ns + "Correcao", m[2]))));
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

        // A one-page PDF with these lines of text.
        public static byte[] Pdf(params string[] linhas)
        {
            var texto = "BT /F1 11 Tf 50 800 Td 16 TL " + string.Concat(linhas.Select(l => "(" + l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '")) + " ET";
            var objetos = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + Encoding.Latin1.GetByteCount(texto) + " >>\nstream\n" + texto + "\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var posicoes = new List<int>();
            for (var i = 0; i < objetos.Length; i++)
            {
                posicoes.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objetos[i]).Append("\nendobj\n");
            }
            var xref = Encoding.Latin1.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 ").Append(objetos.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (var posicao in posicoes)
                pdf.Append(posicao.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objetos.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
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
