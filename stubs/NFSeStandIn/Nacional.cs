// Stand-in for the national NFS-e: SEFIN Nacional (/sefin/: POST nfse, GET nfse/{chave} of 50 characters,
// POST nfse/{chave}/eventos) and the Emissor Nacional (/EmissorNacional/: the login with
// the certificate and the DANFSe download). It unzips and checks the signed documents,
// issues the next number with a 50-digit access key built from the DPS, keeps the NFS-e
// XML, cancels once and makes the DANFSe PDF from the stored invoice.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace NFSeStandIn
{
    public static class Nacional
    {
        private class Nota
        {
            public XElement NFSe;
            public bool Cancelada;
        }

        private static readonly XNamespace ns = "http://www.sped.fazenda.gov.br/nfse";
        /// <summary>
        /// Invoices live only in process memory, so a restart forgets them and numbering starts
        /// again at 1, unlike the national NFS-e, which keeps every NFS-e it issues.
        /// </summary>
        private static readonly Dictionary<string, Nota> notas = new Dictionary<string, Nota>();
        private static readonly HashSet<string> sessoes = new HashSet<string>();

        public static void Map(WebApplication app)
        {
            app.MapPost("/sefin/nfse", async (HttpRequest request) =>
            {
                var xml = Descomprime((await JsonDocument.ParseAsync(request.Body)).RootElement.GetProperty("dpsXmlGZipB64").GetString());
                lock (notas)
                    return Emite(xml);
            });
            app.MapGet("/sefin/nfse/{chave:length(50)}", (string chave) =>
            {
                lock (notas)
                    return notas.TryGetValue(chave, out var nota)
                        ? Results.Json(new { tipoAmbiente = 2, versaoAplicativo, dataHoraProcessamento = DateTime.Now, chaveAcesso = chave, nfseXmlGZipB64 = Comprime(nota.NFSe.ToString(SaveOptions.DisableFormatting)) })
                        : Results.Json(new { tipoAmbiente = 2, versaoAplicativo, dataHoraProcessamento = DateTime.Now, erros = new[] { Erro("E2220", "NFS-e não encontrada.", chave) } }, statusCode: 404);
            });
            app.MapPost("/sefin/nfse/{chave}/eventos", async (string chave, HttpRequest request) =>
            {
                var xml = Descomprime((await JsonDocument.ParseAsync(request.Body)).RootElement.GetProperty("pedidoRegistroEventoXmlGZipB64").GetString());
                lock (notas)
                    return RegistraEvento(chave, xml);
            });
            app.MapGet("/EmissorNacional/Certificado", (HttpResponse response) =>
            {
                // Any request gets a session here with no client certificate checked, unlike the
                // Emissor Nacional, whose login takes the provider's certificate.
                var sessao = Guid.NewGuid().ToString("N");
                lock (sessoes)
                    sessoes.Add(sessao);
                response.Cookies.Append("sessao", sessao);
                return Results.Ok();
            });
            app.MapGet("/EmissorNacional/Notas/Download/DANFSe/{chave}", (string chave, HttpRequest request) =>
            {
                lock (sessoes)
                    if (!sessoes.Contains(request.Cookies["sessao"] ?? ""))
                        return Results.Unauthorized();
                lock (notas)
                {
                    if (!notas.TryGetValue(chave, out var nota))
                        return Results.NotFound();
                    var inf = nota.NFSe.Elemento("infNFSe");
                    return Results.File(StandIn.Pdf("DANFSe - NFS-e " + inf.Valor("nNFSe") + (nota.Cancelada ? " - CANCELADA" : ""),
                        "Chave de acesso: " + chave,
                        "Prestador: CNPJ " + inf.Valor("DPS", "infDPS", "prest", "CNPJ"),
                        "Tomador: " + inf.Valor("DPS", "infDPS", "toma", "xNome"),
                        "Servico: " + inf.Valor("DPS", "infDPS", "serv", "cServ", "xDescServ"),
                        "Valor do servico: " + inf.Valor("DPS", "infDPS", "valores", "vServPrest", "vServ")), "application/pdf");
                }
            });
        }

        private const string versaoAplicativo = "StandIn";

        private static IResult Emite(string xml)
        {
            var dps = XDocument.Parse(xml).Root;
            var inf = dps.Elemento("infDPS");
            var id = (string)inf?.Attribute("Id");
            IResult recusa(string codigo, string descricao, string complemento) =>
                Results.Json(new { tipoAmbiente = 2, versaoAplicativo, dataHoraProcessamento = DateTime.Now, idDps = id, erros = new[] { Erro(codigo, descricao, complemento) } }, statusCode: 400);

            if (id == null || !StandIn.IdsAssinados(xml).Contains(id))
                return recusa("E0714", "Assinatura digital da DPS inválida.", id);
            var cnpj = inf.Valor("prest", "CNPJ") ?? "";
            var esperado = "DPS" + inf.Valor("cLocEmi") + (cnpj.Length == 14 ? "2" : "1") + cnpj.PadLeft(14, '0') + inf.Valor("serie")?.PadLeft(5, '0') + inf.Valor("nDPS")?.PadLeft(15, '0');
            if (id != esperado)
                return recusa("E0004", "O Id da DPS não corresponde aos seus campos.", "Esperado " + esperado);
            foreach (var campo in new[] { new[] { "toma", "xNome" }, new[] { "serv", "cServ", "cTribNac" }, new[] { "valores", "vServPrest", "vServ" } })
                if (string.IsNullOrWhiteSpace(inf.Valor(campo)))
                    return recusa("E0121", "Campo obrigatório não informado: " + string.Join("/", campo) + ".", id);
            if (notas.Values.Any(n => (string)n.NFSe.Elemento("infNFSe", "DPS", "infDPS").Attribute("Id") == id))
                return recusa("E0014", "DPS já utilizada para emitir uma NFS-e.", id);

            var numero = notas.Count + 1;
            var agora = DateTime.Now;
            var chave = inf.Valor("cLocEmi") + "2" + id.Substring(10, 15) + numero.ToString("D13") + agora.ToString("yyMM") + string.Concat(StandIn.CodigoDeVerificacao(id).Select(c => c % 10)).PadLeft(9, '0');
            chave += DigitoModulo11(chave);
            var nfse = new XElement(ns + "NFSe", new XAttribute("versao", "1.00"),
                new XElement(ns + "infNFSe", new XAttribute("Id", "NFS" + chave), new XElement(ns + "nNFSe", numero), new XElement(ns + "dhProc", agora.ToString("yyyy-MM-ddTHH:mm:sszzz")), dps));
            notas[chave] = new Nota { NFSe = nfse };
            return Results.Json(new { tipoAmbiente = 2, versaoAplicativo, dataHoraProcessamento = agora, idDps = id, chaveAcesso = chave, nfseXmlGZipB64 = Comprime(nfse.ToString(SaveOptions.DisableFormatting)) }, statusCode: 201);
        }

        private static IResult RegistraEvento(string chave, string xml)
        {
            var pedido = XDocument.Parse(xml).Root;
            var inf = pedido.Elemento("infPedReg");
            var id = (string)inf?.Attribute("Id");
            IResult recusa(int status, string codigo, string descricao) =>
                Results.Json(new { tipoAmbiente = 2, versaoAplicativo, dataHoraProcessamento = DateTime.Now, erro = new[] { Erro(codigo, descricao, id) } }, statusCode: status);

            if (id == null || !StandIn.IdsAssinados(xml).Contains(id))
                return recusa(400, "E1235", "Assinatura digital do pedido de registro de evento inválida.");
            if (inf.Valor("chNFSe") != chave || id != "PRE" + chave + "101101" + inf.Valor("nPedRegEvento") || inf.Elemento("e101101") == null)
                return recusa(400, "E1250", "O pedido não corresponde a um cancelamento da NFS-e " + chave + ".");
            if (!notas.TryGetValue(chave, out var nota))
                return recusa(404, "E2220", "NFS-e não encontrada.");
            if (nota.Cancelada)
                return recusa(400, "E0840", "NFS-e já cancelada.");

            nota.Cancelada = true;
            var evento = new XElement(ns + "evento", new XAttribute("versao", "1.00"),
                new XElement(ns + "infEvento", new XAttribute("Id", "EVT" + chave + "101101" + inf.Valor("nPedRegEvento")),
                    new XElement(ns + "nSeqEvento", 1), new XElement(ns + "dhProc", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz")), pedido));
            return Results.Json(new { tipoAmbiente = 2, versaoAplicativo, dataHoraProcessamento = DateTime.Now, eventoXmlGZipB64 = Comprime(evento.ToString(SaveOptions.DisableFormatting)) }, statusCode: 201);
        }

        private static object Erro(string codigo, string descricao, string complemento)
        {
            return new { codigo, descricao, complemento };
        }

        private static int DigitoModulo11(string numero)
        {
            var soma = numero.Reverse().Select((c, i) => (c - '0') * (2 + i % 8)).Sum();
            var resto = soma % 11;
            return resto < 2 ? 0 : 11 - resto;
        }

        private static string Descomprime(string base64)
        {
            using var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(base64)), CompressionMode.Decompress);
            using var reader = new StreamReader(gzip, Encoding.UTF8);
            return reader.ReadToEnd();
        }

        private static string Comprime(string texto)
        {
            var saida = new MemoryStream();
            using (var gzip = new GZipStream(saida, CompressionMode.Compress))
                gzip.Write(Encoding.UTF8.GetBytes(texto));
            return Convert.ToBase64String(saida.ToArray());
        }
    }
}
