// Stand-in for the NFS-e web service of Curitiba (ABRASF 1.0, SOAP): receives lotes,
// processes them on receipt, issues their invoices in sequence and cancels them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;

namespace NFSeStandIn
{
    public static class Curitiba
    {
        private class Lote
        {
            public string Protocolo, Cnpj, InscricaoMunicipal, Numero;
            public DateTime Recebimento;
            public List<string[]> Erros = new List<string[]>();
        }

        private class Nota
        {
            public int Numero;
            public string Cnpj, Rps, CodigoVerificacao;
            public DateTime Emissao;
            public Lote Lote;
            public bool Cancelada;
        }

        private static readonly XNamespace ns = "http://www.e-governeapps2.com.br/";
        private static readonly List<Lote> lotes = new List<Lote>();
        /// <summary>
        /// Lotes and notes exist only in these static lists, so a restart forgets every protocol
        /// and invoice and numbering starts again at 1, unlike Curitiba's service, which keeps
        /// them.
        /// </summary>
        private static readonly List<Nota> notas = new List<Nota>();

        public static void Map(WebApplication app)
        {
            StandIn.MapSoap(app, "/curitiba", (operacao, request) =>
            {
                var nome = operacao.Name.LocalName;
                lock (lotes)
                    return new XElement(operacao.Name + "Response", new XElement(operacao.Name + "Result", Responde(nome, operacao.Elements().First())));
            });
        }

        private static object Responde(string operacao, XElement pedido)
        {
            if (operacao == "RecepcionarLoteRps")
                return Recepciona(pedido.Elemento("LoteRps"));

            if (operacao == "CancelarNfse")
            {
                var identificacao = pedido.Elemento("Pedido", "InfPedidoCancelamento", "IdentificacaoNfse");
                var nota = notas.FirstOrDefault(n => n.Cnpj == identificacao.Valor("Cnpj") && n.Numero.ToString() == identificacao.Valor("Numero"));
                if (nota == null)
                    return Erros(new[] { "E78", "NFS-e " + identificacao.Valor("Numero") + " não encontrada.", "Informe o número de uma NFS-e emitida pelo prestador." });
                if (nota.Cancelada)
                    return Erros(new[] { "E79", "NFS-e " + nota.Numero + " já está cancelada.", "" });
                nota.Cancelada = true;
                return X("Cancelamento", X("Confirmacao", X("DataHora", DateTime.Now)));
            }

            var lote = lotes.FirstOrDefault(l => l.Protocolo == pedido.Valor("Protocolo") && l.Cnpj == pedido.Valor("Prestador", "Cnpj")
                                                && l.InscricaoMunicipal == pedido.Valor("Prestador", "InscricaoMunicipal"));
            if (lote == null)
                return Erros(new[] { "E86", "Número do protocolo de lote " + pedido.Valor("Protocolo") + " não encontrado.", "Informe o protocolo recebido no envio do lote." });
            if (operacao == "ConsultarSituacaoLoteRps")
                return new[] { X("NumeroLote", lote.Numero), X("Situacao", lote.Erros.Any() ? 3 : 4) };
            if (lote.Erros.Any())
                return Erros(lote.Erros.ToArray());
            return X("ListaNfse", notas.Where(n => n.Lote == lote).Select(n =>
                X("CompNfse", X("Nfse", X("InfNfse", X("Numero", n.Numero), X("CodigoVerificacao", n.CodigoVerificacao), X("DataEmissao", n.Emissao),
                    X("IdentificacaoRps", X("Numero", n.Rps), X("Tipo", 1)))))));
        }

        private static object Recepciona(XElement loteRps)
        {
            var rpss = loteRps.Elemento("ListaRps").Elements().ToList();
            if (string.IsNullOrEmpty(loteRps.Valor("Cnpj")) || loteRps.Valor("QuantidadeRps") != rpss.Count.ToString())
                return Erros(new[] { "E69", "Lote sem CNPJ do prestador ou com quantidade de RPS diferente da informada.", "Informe o CNPJ e a quantidade de RPS do lote." });

            var lote = new Lote { Protocolo = (lotes.Count + 1).ToString("D12"), Cnpj = loteRps.Valor("Cnpj"), InscricaoMunicipal = loteRps.Valor("InscricaoMunicipal"), Numero = loteRps.Valor("NumeroLote"), Recebimento = DateTime.Now };
            lotes.Add(lote);
            foreach (var rps in rpss.Select(r => r.Elemento("InfRps")))
            {
                var numero = rps.Valor("IdentificacaoRps", "Numero");
                if (string.IsNullOrWhiteSpace(rps.Valor("Tomador", "RazaoSocial")))
                    lote.Erros.Add(new[] { "E58", "RPS " + numero + ": razão social do tomador não informada.", "Informe a razão social do tomador." });
                if (string.IsNullOrWhiteSpace(rps.Valor("Tomador", "IdentificacaoTomador", "CpfCnpj")))
                    lote.Erros.Add(new[] { "E46", "RPS " + numero + ": CPF ou CNPJ do tomador não informado.", "Informe o CPF ou CNPJ do tomador." });
            }
            if (!lote.Erros.Any())
                foreach (var rps in rpss.Select(r => r.Elemento("InfRps")))
                {
                    var nota = new Nota { Numero = notas.Count(n => n.Cnpj == lote.Cnpj) + 1, Cnpj = lote.Cnpj, Rps = rps.Valor("IdentificacaoRps", "Numero"), Emissao = DateTime.Now, Lote = lote };
                    nota.CodigoVerificacao = StandIn.CodigoDeVerificacao(nota.Cnpj, nota.Numero, nota.Rps, nota.Emissao);
                    notas.Add(nota);
                }
            return new[] { X("NumeroLote", lote.Numero), X("DataRecebimento", lote.Recebimento), X("Protocolo", lote.Protocolo) };
        }

        private static XElement Erros(params string[][] erros)
        {
            return StandIn.ListaMensagemRetorno(ns, erros);
        }

        private static XElement X(string nome, params object[] conteudo)
        {
            return new XElement(ns + nome, conteudo);
        }
    }
}
