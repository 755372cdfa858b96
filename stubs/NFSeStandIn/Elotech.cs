// Stand-in for the Elotech NFS-e web service used by Contenda (ABRASF 2.03, SOAP): checks
// the requerente (CNPJ and municipal registration of the provider), keeps lotes by number
// and invoices by number and access key, processes a lote on receipt (situation 3 with
// errors, 4 with success) and cancels invoices.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;

namespace NFSeStandIn
{
    public static class Elotech
    {
        private class Lote
        {
            public string Cnpj, InscricaoMunicipal, Numero;
            public List<XElement> Erros = new List<XElement>();
        }

        private class Nota
        {
            public int Numero;
            public string Cnpj, ChaveAcesso, CodigoVerificacao;
            public DateTime Emissao;
            public XElement Declaracao;
            public Lote Lote;
            public bool Cancelada;
        }

        private static readonly List<Lote> lotes = new List<Lote>();
        /// <summary>
        /// Lotes and notes are held only in process memory, so a restart forgets them and numbering
        /// starts again at 1, unlike Elotech's service, which keeps the NFS-e it issues.
        /// </summary>
        private static readonly List<Nota> notas = new List<Nota>();

        public static void Map(WebApplication app)
        {
            StandIn.MapSoap(app, "/elotech", (operacao, request) =>
            {
                lock (notas)
                    return new XElement(operacao.Name + "Response", new XElement(operacao.Name + "Result", Responde(operacao.Name.LocalName, operacao.Elements().First())));
            });
        }

        private static object Responde(string operacao, XElement pedido)
        {
            XElement X(string nome, params object[] conteudo) => new XElement(pedido.Name.Namespace + nome, conteudo);
            XElement Mensagem(string codigo, string mensagem, string correcao) =>
                StandIn.ListaMensagemRetorno(pedido.Name.Namespace, new[] { codigo, mensagem, correcao });

            var cnpj = pedido.Valor("IdentificacaoRequerente", "CpfCnpj", "Cnpj");
            var inscricaoMunicipal = pedido.Valor("IdentificacaoRequerente", "InscricaoMunicipal");
            // Any non-empty senha is accepted here, while Elotech's service checks it against the
            // requerente's password.
            if (string.IsNullOrEmpty(pedido.Valor("IdentificacaoRequerente", "Senha")))
                return new[] { X("Situacao", 1), Mensagem("E3", "Senha do requerente não informada.", "Informe a senha de acesso ao web service.") };

            if (operacao == "EnviarLoteRps")
            {
                var loteRps = pedido.Elemento("LoteRps");
                if (cnpj != loteRps.Valor("CpfCnpj", "Cnpj") || inscricaoMunicipal != loteRps.Valor("InscricaoMunicipal"))
                    return Mensagem("E2", "O requerente " + cnpj + " não é o prestador do lote.", "Envie o lote com o CNPJ do prestador como requerente.");

                var lote = new Lote { Cnpj = cnpj, InscricaoMunicipal = inscricaoMunicipal, Numero = loteRps.Valor("NumeroLote") };
                lotes.Add(lote);
                var rpss = loteRps.Elemento("ListaRps").Elements().ToList();
                foreach (var rps in rpss.Select(r => r.Elemento("InfDeclaracaoPrestacaoServico")))
                    if (string.IsNullOrWhiteSpace(rps.Valor("Tomador", "RazaoSocial")) || string.IsNullOrEmpty(rps.Valor("Tomador", "IdentificacaoTomador", "CpfCnpj")))
                        lote.Erros.Add(X("MensagemRetorno", X("IdentificacaoRps", rps.Elemento("Rps", "IdentificacaoRps").Elements()),
                            X("Codigo", "E44"), X("Mensagem", "Nome ou CPF/CNPJ do tomador não informado.")));
                if (!lote.Erros.Any())
                    foreach (var rps in rpss)
                    {
                        var nota = new Nota { Numero = notas.Count(n => n.Cnpj == cnpj) + 1, Cnpj = cnpj, Emissao = DateTime.Now, Declaracao = rps, Lote = lote };
                        nota.CodigoVerificacao = StandIn.CodigoDeVerificacao(cnpj, nota.Numero, nota.Emissao);
                        nota.ChaveAcesso = cnpj + nota.Numero.ToString("D9") + nota.CodigoVerificacao;
                        notas.Add(nota);
                    }
                return new[] { X("NumeroLote", lote.Numero), X("DataRecebimento", DateTime.Now), X("Protocolo", cnpj + lotes.Count.ToString("D8")) };
            }

            if (operacao == "ConsultarLoteRps")
            {
                var lote = lotes.LastOrDefault(l => l.Cnpj == cnpj && l.InscricaoMunicipal == inscricaoMunicipal && l.Numero == pedido.Valor("NumeroLote"));
                if (lote == null)
                    return new[] { X("Situacao", 1), Mensagem("E92", "Lote " + pedido.Valor("NumeroLote") + " não encontrado.", "Informe o número de um lote enviado pelo requerente.") };
                if (lote.Erros.Any())
                    return new[] { X("Situacao", 3), X("ListaMensagemRetornoLote", lote.Erros) };
                return new[] { X("Situacao", 4), X("ListaNfse", notas.Where(n => n.Lote == lote).Select(n =>
                    X("CompNfse", X("Nfse", X("InfNfse", X("Numero", n.Numero), X("ChaveAcesso", n.ChaveAcesso), X("CodigoVerificacao", n.CodigoVerificacao),
                        X("DataEmissao", n.Emissao), X("DeclaracaoPrestacaoServico", n.Declaracao.Elements())))))) };
            }

            var pedidoDeCancelamento = pedido.Elemento("Pedido", "InfPedidoCancelamento");
            var cancelada = notas.FirstOrDefault(n => n.Cnpj == cnpj && n.Lote.InscricaoMunicipal == inscricaoMunicipal && n.ChaveAcesso == pedidoDeCancelamento.Valor("ChaveAcesso")
                                                      && n.Numero.ToString() == pedidoDeCancelamento.Valor("IdentificacaoNfse", "Numero"));
            if (cancelada == null)
                return Mensagem("E79", "NFS-e " + pedidoDeCancelamento.Valor("IdentificacaoNfse", "Numero") + " não encontrada.", "Informe o número e a chave de acesso de uma NFS-e do prestador.");
            if (cancelada.Cancelada)
                return Mensagem("E218", "NFS-e " + cancelada.Numero + " já está cancelada.", "Não é preciso cancelá-la de novo.");
            cancelada.Cancelada = true;
            return X("RetCancelamento", X("NfseCancelamento", X("ConfirmacaoCancelamento", X("DataHora", DateTime.Now))));
        }
    }
}
