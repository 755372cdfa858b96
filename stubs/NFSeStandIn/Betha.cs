// Stand-in for the NFS-e web service of Betha Sistemas used by Almirante Tamandaré
// (ABRASF 2.02, SOAP with the XML in nfseDadosMsg): checks the signatures, issues the
// invoices of a lote at once, numbered in sequence, and cancels them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace NFSeStandIn
{
    public static class Betha
    {
        private class Nota
        {
            public int Numero;
            public string Cnpj;
            public bool Cancelada;
        }

        private static readonly XNamespace ns = "http://www.betha.com.br/e-nota-contribuinte-ws";
        /// <summary>
        /// Issued notes live only in this static list, so a restart of the process forgets them and
        /// numbering starts again at 1 for each CNPJ, unlike Betha's service, which keeps the NFS-e
        /// it issues.
        /// </summary>
        private static readonly List<Nota> notas = new List<Nota>();
        private static int lotes;

        public static void Map(WebApplication app)
        {
            StandIn.MapSoap(app, "/betha", (operacao, request) =>
            {
                XElement resposta;
                lock (notas)
                    resposta = operacao.Name.LocalName == "CancelarNfse"
                        ? Cancela(operacao.Valor("nfseDadosMsg"))
                        : Recepciona(operacao.Valor("nfseDadosMsg"), request);
                return new XElement(operacao.Name + "Response", new XElement(operacao.Name.Namespace + "return", resposta.ToString(SaveOptions.DisableFormatting)));
            });
        }

        private static XElement Recepciona(string dados, HttpRequest request)
        {
            var lote = Carrega(dados, out var assinados)?.Elemento("LoteRps");
            var cnpj = lote.Valor("CpfCnpj", "Cnpj");
            if (string.IsNullOrEmpty(cnpj) || lote.Elemento("ListaRps") == null)
                return X("EnviarLoteRpsSincronoResposta", ForaDoLeiaute());

            var rpss = lote.Elemento("ListaRps").Elements().ToList();
            var erros = new List<XElement>();
            // Only the RPS signature and the tomador's razão social are checked here; Betha's
            // service also validates the lote against the ABRASF 2.02 XML Schema.
            foreach (var rps in rpss.Select(r => r.Elemento("InfDeclaracaoPrestacaoServico")))
            {
                var identificacao = X("IdentificacaoRps", rps.Elemento("Rps", "IdentificacaoRps").Elements());
                if (!assinados.Contains((string)rps.Attribute("Id")))
                    erros.Add(X("MensagemRetorno", identificacao, X("Codigo", "E515"), X("Mensagem", "Assinatura do RPS inválida.")));
                if (string.IsNullOrWhiteSpace(rps.Valor("Tomador", "RazaoSocial")))
                    erros.Add(X("MensagemRetorno", identificacao, X("Codigo", "E46"), X("Mensagem", "Razão social do tomador não informada.")));
            }

            var recebimento = new[] { X("NumeroLote", lote.Valor("NumeroLote")), X("DataRecebimento", DateTime.Now), X("Protocolo", (++lotes).ToString("D10")) };
            if (erros.Any())
                return X("EnviarLoteRpsSincronoResposta", recebimento, X("ListaMensagemRetornoLote", erros));

            return X("EnviarLoteRpsSincronoResposta", recebimento, X("ListaNfse", rpss.Select(rps =>
            {
                var nota = new Nota { Numero = notas.Count(n => n.Cnpj == cnpj) + 1, Cnpj = cnpj };
                notas.Add(nota);
                var emissao = DateTime.Now;
                var codigo = StandIn.CodigoDeVerificacao(cnpj, nota.Numero, emissao);
                return X("CompNfse", X("Nfse", X("InfNfse", X("Numero", nota.Numero), X("CodigoVerificacao", codigo), X("DataEmissao", emissao),
                    X("OutrasInformacoes", $"{request.Scheme}://{request.Host}/betha/nfse?cnpj={cnpj}&numero={nota.Numero}&codigo={codigo}"),
                    X("DeclaracaoPrestacaoServico", rps.Elements()))));
            })));
        }

        private static XElement Cancela(string dados)
        {
            var pedido = Carrega(dados, out var assinados)?.Elemento("Pedido", "InfPedidoCancelamento");
            var identificacao = pedido.Elemento("IdentificacaoNfse");
            if (identificacao == null)
                return X("CancelarNfseResposta", ForaDoLeiaute());
            if (!assinados.Contains((string)pedido.Attribute("Id")))
                return X("CancelarNfseResposta", Mensagens("E515", "Assinatura do pedido de cancelamento inválida.", "Assine o pedido com o certificado do prestador."));

            var nota = notas.FirstOrDefault(n => n.Cnpj == identificacao.Valor("CpfCnpj", "Cnpj") && n.Numero.ToString() == identificacao.Valor("Numero"));
            if (nota == null)
                return X("CancelarNfseResposta", Mensagens("E79", "NFS-e " + identificacao.Valor("Numero") + " não encontrada.", "Informe o número de uma NFS-e emitida pelo prestador."));
            if (nota.Cancelada)
                return X("CancelarNfseResposta", Mensagens("E218", "NFS-e " + nota.Numero + " já está cancelada.", "Não é preciso cancelá-la de novo."));

            nota.Cancelada = true;
            return X("CancelarNfseResposta", X("RetCancelamento", X("NfseCancelamento", X("ConfirmacaoCancelamento", X("DataHora", DateTime.Now)))));
        }

        private static XElement Carrega(string dados, out HashSet<string> assinados)
        {
            try
            {
                assinados = StandIn.IdsAssinados(dados);
                return XElement.Parse(dados);
            }
            catch (XmlException)
            {
                assinados = null;
                return null;
            }
        }

        private static XElement ForaDoLeiaute()
        {
            return Mensagens("E160", "Arquivo em desacordo com o XML Schema.", "Envie o documento conforme o leiaute da versão 2.02.");
        }

        private static XElement Mensagens(string codigo, string mensagem, string correcao)
        {
            return StandIn.ListaMensagemRetorno(ns, new[] { codigo, mensagem, correcao });
        }

        private static XElement X(string nome, params object[] conteudo)
        {
            return new XElement(ns + nome, conteudo);
        }
    }
}
