/*
 * Tests the asynchronous Curitiba flow in the order the service requires: EnviaLote stores the
 * protocol and sets Situacao to 2; ConsultaSituacaoDeLote then reports 4 for a batch whose RPSs
 * were all accepted and 3 for one with a refused RPS; AtualizaNotasFiscaisDeLote fills in each
 * invoice's number; CancelaNota cancels a numbered invoice. Each test builds its own company, so
 * batch 7 and RPSs 21 and 22 can be reused across tests without clashing on the server.
 */
using System;
using System.Linq;
using CalveRen.Curitiba;
using DataTransfer.DTO;
using Xunit;

namespace CalveRen.NFSe.Tests
{
    public class NFSeCuritibaServiceTests
    {
        private readonly EmpresaDTO empresa = Dados.Empresa("");

        /// <summary>
        /// Sends batch 7 with RPSs 21 and 22. An empty or blank nomeDoCliente makes only RPS 22
        /// fail, which the error tests rely on.
        /// </summary>
        private LoteDeRPSDTO loteEnviado(string nomeDoCliente = "Cliente Ltda")
        {
            var lote = Dados.Lote(empresa, 7, 21, 22);
            lote.Notas[1].NomeDoCliente = nomeDoCliente;
            NFSeCuritibaService.EnviaLote(empresa, lote);
            return lote;
        }

        [Fact]
        public void EnviaLote_guarda_o_protocolo_e_a_hora_do_recebimento()
        {
            var lote = loteEnviado();

            Assert.Equal(2, lote.Situacao);
            Assert.Matches("^[0-9]{12}$", lote.NumeroProtocolo);
            Assert.True(lote.DataRecebimento > DateTime.Now.AddMinutes(-1));
        }

        [Fact]
        public void EnviaLote_recusado_levanta_as_mensagens()
        {
            var lote = Dados.Lote(empresa, 8, 23);
            // An empty CNPJ makes the server refuse the batch outright: no protocol is stored and
            // the refusal surfaces as an exception.
            lote.Notas[0].CnpjDaEmpresa = "";

            var erro = Assert.Throws<Exception>(() => NFSeCuritibaService.EnviaLote(empresa, lote));

            Assert.StartsWith("Erro E69: Lote sem CNPJ", erro.Message);
            Assert.Null(lote.NumeroProtocolo);
        }

        [Fact]
        public void ConsultaSituacaoDeLote_diz_se_o_lote_foi_processado_com_sucesso_ou_erro()
        {
            Assert.Equal(4, NFSeCuritibaService.ConsultaSituacaoDeLote(empresa, loteEnviado()));
            Assert.Equal(3, NFSeCuritibaService.ConsultaSituacaoDeLote(empresa, loteEnviado(nomeDoCliente: "")));

            var desconhecido = Dados.Lote(empresa, 7, 21);
            // A protocol the server never issued is rejected with E86 rather than reported as a
            // situation.
            desconhecido.NumeroProtocolo = "999999999999";
            var erro = Assert.Throws<Exception>(() => NFSeCuritibaService.ConsultaSituacaoDeLote(empresa, desconhecido));
            Assert.Contains("E86", erro.Message);
        }

        [Fact]
        public void AtualizaNotasFiscaisDeLote_da_a_cada_nota_o_numero_emitido_para_o_seu_rps()
        {
            var lote = loteEnviado();

            NFSeCuritibaService.AtualizaNotasFiscaisDeLote(empresa, lote);

            Assert.Equal(new int?[] { 1, 2 }, lote.Notas.Select(n => n.NumeroDaNota));
            Assert.All(lote.Notas, n => Assert.Matches("^[0-9A-F]{8}$", n.CodigoDeVerificacao));
            // The codes are derived from each invoice's own data, so two invoices in the same
            // batch get different codes.
            Assert.NotEqual(lote.Notas[0].CodigoDeVerificacao, lote.Notas[1].CodigoDeVerificacao);
            Assert.Equal(DateTime.Today, lote.Notas[0].DataDeEmissao.Date);
        }

        [Fact]
        public void ConsultaErrosDeLote_da_as_mensagens_do_lote_com_erro()
        {
            // A batch with no refused RPS returns null, not an empty list.
            Assert.Null(NFSeCuritibaService.ConsultaErrosDeLote(empresa, loteEnviado()));

            var erros = NFSeCuritibaService.ConsultaErrosDeLote(empresa, loteEnviado(nomeDoCliente: ""));

            var erro = Assert.Single(erros);
            Assert.Equal("E58", erro.Codigo);
            Assert.StartsWith("RPS 22:", erro.Mensagem);
        }

        [Fact]
        public void CancelaNota_cancela_uma_vez_a_nota_emitida()
        {
            var lote = loteEnviado();
            NFSeCuritibaService.AtualizaNotasFiscaisDeLote(empresa, lote);

            NFSeCuritibaService.CancelaNota(empresa, lote.Notas[1]);

            var erro = Assert.Throws<Exception>(() => NFSeCuritibaService.CancelaNota(empresa, lote.Notas[1]));
            Assert.Contains("E79", erro.Message);
            // Number 99 was never issued to this company, so the cancelation fails with E78, while
            // a second cancel of an issued invoice fails with E79.
            lote.Notas[0].NumeroDaNota = 99;
            erro = Assert.Throws<Exception>(() => NFSeCuritibaService.CancelaNota(empresa, lote.Notas[0]));
            Assert.Contains("E78", erro.Message);
        }
    }
}
