// Stand-in for the GIF NFS-e web service of Campo Bom (SOAP): the signed XML comes escaped
// in arg0 and the answer goes back escaped in the operation's Response element. It keeps
// the invoices by access key, gives each one it accepts the next national number, cancels
// them and makes their PDF.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;

namespace NFSeStandIn
{
    public static class Gif
    {
        private class Nota
        {
            public string Cnpj, Lote;
            public XElement Inf;
            public int? NumeroNacional;
            public List<string> Motivos = new List<string>();
            public bool Cancelada;
            public string Valor(params string[] caminho) => Inf.Valor(caminho);
        }

        private static readonly XNamespace ns = "http://ws.pc.gif.com.br/";
        private static readonly Dictionary<string, string> respostas = new Dictionary<string, string>
        {
            ["enviarLoteNotas"] = "confirmaLote", ["consultarStatusLote"] = "resultadoLote",
            ["cancelarNota"] = "resCancelaNFSe", ["obterNotasEmPDF"] = "resPedidoLoteNFSePDF"
        };
        /// <summary>
        /// Notes are kept only in this static list, so a restart forgets every access key and
        /// national number, unlike the GIF service, which keeps what it accepts.
        /// </summary>
        private static readonly List<Nota> notas = new List<Nota>();
        private static int lotes;

        public static void Map(WebApplication app)
        {
            StandIn.MapSoap(app, "/gif", (operacao, request) =>
            {
                var xml = operacao.Valor("arg0");
                var pedido = XElement.Parse(xml);
                var resposta = respostas[operacao.Name.LocalName];
                lock (notas)
                    return new XElement(operacao.Name + "Response", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                        (StandIn.IdsAssinados(xml).Contains("") ? Responde(resposta, pedido) : Recusa(resposta, "Assinatura digital inválida.")).ToString(SaveOptions.DisableFormatting));
            });
        }

        private static XElement Responde(string resposta, XElement pedido)
        {
            var cnpj = pedido.Valor("CNPJ");
            if (!Regex.IsMatch(cnpj ?? "", "^[0-9]{14}$"))
                throw new Exception($"ERRO : cvc-pattern-valid: Value '{cnpj}' is not facet-valid with respect to pattern '[0-9]{{14}}' for type 'TSCnpj'.");

            if (resposta == "confirmaLote")
            {
                var recebidas = pedido.Elements(ns + "NFSe").Select(n => new Nota { Cnpj = cnpj, Inf = n.Elemento("infNFSe"), Lote = (lotes + 1).ToString() }).ToList();
                var repetida = recebidas.FirstOrDefault(r => notas.Any(n => n.Valor("Id", "refNF") == r.Valor("Id", "refNF")));
                if (repetida != null)
                    return Recusa(resposta, "NFS-e de chave de acesso " + repetida.Valor("Id", "refNF") + " já recebida.");
                foreach (var nota in recebidas)
                {
                    if (string.IsNullOrWhiteSpace(nota.Valor("TomS", "xNome")))
                        nota.Motivos.Add("Nome ou razão social do tomador não informado.");
                    else
                        nota.NumeroNacional = notas.Count(n => n.NumeroNacional != null) + 1;
                    notas.Add(nota);
                }
                return X(resposta, X("sit", 100), X("cLote", ++lotes), X("dhRecbto", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            }

            if (resposta == "resultadoLote")
            {
                var doLote = notas.Where(n => n.Cnpj == cnpj && n.Lote == pedido.Valor("cLote")).ToList();
                if (!doLote.Any())
                    return Recusa(resposta, "Lote " + pedido.Valor("cLote") + " não encontrado.");
                return X(resposta, doLote.Select(n => X("NFSe", X("chvAcessoNFSe", n.Valor("Id", "refNF")), n.NumeroNacional == null
                    ? new[] { X("sit", 200), X("motivos", n.Motivos.Select(m => X("mot", m))) }
                    : new[] { X("numeroNotaNacional", n.NumeroNacional) })));
            }

            if (resposta == "resCancelaNFSe")
            {
                var nota = notas.FirstOrDefault(n => n.Cnpj == cnpj && n.NumeroNacional != null && n.Valor("Id", "refNF") == pedido.Valor("chvAcessoNFSe"));
                if (nota == null)
                    return Recusa(resposta, "NFS-e de chave de acesso " + pedido.Valor("chvAcessoNFSe") + " não encontrada.");
                if (nota.Cancelada)
                    return Recusa(resposta, "NFS-e de chave de acesso " + pedido.Valor("chvAcessoNFSe") + " já está cancelada.");
                nota.Cancelada = true;
                return X(resposta, X("sit", 100), X("mot", "Cancelamento homologado."));
            }

            var pdf = notas.FirstOrDefault(n => n.Cnpj == cnpj && n.NumeroNacional != null && n.Valor("Id", "nNFSe") == pedido.Valor("notaInicial") && n.Valor("Id", "serie") == pedido.Valor("serieNotaFiscal"));
            if (pdf == null)
                return Recusa(resposta, "NFS-e " + pedido.Valor("notaInicial") + " série " + pedido.Valor("serieNotaFiscal") + " não encontrada.");
            var linhas = new List<string>
            {
                "NFS-e " + pdf.Valor("Id", "nNFSe") + " serie " + pdf.Valor("Id", "serie") + " - Nota Nacional " + pdf.NumeroNacional + (pdf.Cancelada ? " - CANCELADA" : ""),
                "Prestador: " + pdf.Valor("prest", "xNome") + " - CNPJ " + cnpj,
                "Tomador: " + pdf.Valor("TomS", "xNome"),
                "Valor total: " + pdf.Valor("total", "vtNF")
            };
            linhas.AddRange(pdf.Inf.Elements(ns + "reembolso").Select(r => "Reembolso " + r.Valor("descricao") + ": " + r.Valor("vTotal")));
            var ibsCbs = pdf.Inf.Elemento("det", "IBSCBS", "valores", "trib", "gIBSCBS");
            if (ibsCbs != null)
                linhas.Add("IBS/CBS: CST " + ibsCbs.Valor("CST") + " cClassTrib " + ibsCbs.Valor("cClassTrib") + " regular " + ibsCbs.Valor("gTribRegular", "CSTReg") + "/" + ibsCbs.Valor("gTribRegular", "cClassTribReg"));
            return X(resposta, X("sit", 100), X("NFSePDF", Convert.ToBase64String(StandIn.Pdf(linhas.ToArray()))));
        }

        private static XElement Recusa(string resposta, string motivo)
        {
            return X(resposta, X("sit", 200), X("mot", motivo));
        }

        private static XElement X(string nome, params object[] conteudo)
        {
            return new XElement(ns + nome, conteudo);
        }
    }
}
