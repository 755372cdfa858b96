/*
 * Tests the asynchronous batch flow of NFSeElotechService: send, situation query, invoice update,
 * error query and cancelation. Each operation is called in the order the server needs, since it
 * only knows batches that were already sent. Each test has its own company, so batch 9 and RPSs 51
 * and 52 are reused freely. Situacao follows the same codes as the other asynchronous service: 2
 * after sending, 4 when all RPSs were accepted, 3 when one was refused.
 */
using System;
using System.Linq;
using CalveRen.Elotech;
using DataTransfer.DTO;
using Xunit;

namespace CalveRen.NFSe.Tests
{
    public class NFSeElotechServiceTests
    {
        private readonly EmpresaDTO empresa = Dados.Empresa("");

        private LoteDeRPSDTO loteEnviado(string nomeDoCliente = "Cliente Ltda")
        {
            var lote = Dados.Lote(empresa, 9, 51, 52);
            lote.Notas[1].NomeDoCliente = nomeDoCliente;
            NFSeElotechService.EnviaLote(empresa, lote);
            return lote;
        }

        [Fact]
        public void EnviaLote_guarda_o_recebimento_e_o_protocolo()
        {
            var lote = loteEnviado();

            Assert.Equal(2, lote.Situacao);
            // The protocol begins with the sender's CNPJ, which ties the batch to the company that
            // sent it.
            Assert.StartsWith(empresa.Cnpj, lote.NumeroProtocolo);
            Assert.True(lote.DataRecebimento > DateTime.Now.AddMinutes(-1));
        }

        [Fact]
        public void EnviaLote_de_outro_requerente_levanta_a_mensagem_e_a_correcao()
        {
            var lote = Dados.Lote(empresa, 9, 51);
            // Changing the company's CnpjCpf after building the batch makes the requester differ
            // from the provider on the invoice, whose CNPJ was copied when the batch was built.
            empresa.CnpjCpf = "55.444.333/0001-22";

            var erro = Assert.Throws<Exception>(() => NFSeElotechService.EnviaLote(empresa, lote));

            Assert.Equal("O requerente 55444333000122 não é o prestador do lote.\nEnvie o lote com o CNPJ do prestador como requerente.", erro.Message);
            // The refusal leaves Situacao at its initial 0, so a refused send can be told apart
            // from a batch that reached the server.
            Assert.Equal(0, lote.Situacao);
        }

        [Fact]
        public void ConsultaSituacaoDeLote_diz_se_o_lote_foi_processado_com_sucesso_ou_erro()
        {
            Assert.Equal(4, NFSeElotechService.ConsultaSituacaoDeLote(empresa, loteEnviado()));
            Assert.Equal(3, NFSeElotechService.ConsultaSituacaoDeLote(empresa, loteEnviado(nomeDoCliente: "")));

            // Batch 77 was never sent by this company, so the query fails with E92 instead of
            // returning a situation.
            var erro = Assert.Throws<Exception>(() => NFSeElotechService.ConsultaSituacaoDeLote(empresa, Dados.Lote(empresa, 77, 51)));
            Assert.StartsWith("Erro E92: Lote 77 não encontrado.", erro.Message);
        }

        [Fact]
        public void AtualizaNotasFiscaisDeLote_da_a_cada_nota_numero_chave_e_codigo()
        {
            var lote = loteEnviado();

            NFSeElotechService.AtualizaNotasFiscaisDeLote(empresa, lote);

            Assert.Equal(new int?[] { 1, 2 }, lote.Notas.Select(n => n.NumeroDaNota));
            // The access key is the CNPJ, then the invoice number padded to 9 digits, then the
            // verification code; invoice 1 contributes "000000001".
            Assert.All(lote.Notas, n => Assert.Equal(empresa.Cnpj + n.NumeroDaNota.Value.ToString("D9") + n.CodigoDeVerificacao, n.ChaveDeAcesso));
            Assert.Equal(DateTime.Today, lote.Notas[0].DataDeEmissao.Date);
        }

        [Fact]
        public void ConsultaErrosDeLote_da_as_mensagens_com_o_numero_do_rps()
        {
            Assert.Null(NFSeElotechService.ConsultaErrosDeLote(empresa, loteEnviado()));

            var erros = NFSeElotechService.ConsultaErrosDeLote(empresa, loteEnviado(nomeDoCliente: ""));

            var erro = Assert.Single(erros);
            Assert.Equal("E44", erro.Codigo);
            // The server prefixes each message with the number of the RPS it concerns, here 52,
            // the one with the empty name.
            Assert.Equal("RPS 52: Nome ou CPF/CNPJ do tomador não informado.", erro.Mensagem);
        }

        [Fact]
        public void CancelaNota_cancela_uma_vez_a_nota_emitida()
        {
            var lote = loteEnviado();
            NFSeElotechService.AtualizaNotasFiscaisDeLote(empresa, lote);

            NFSeElotechService.CancelaNota(empresa, lote.Notas[0]);

            var erro = Assert.Throws<Exception>(() => NFSeElotechService.CancelaNota(empresa, lote.Notas[0]));
            Assert.Equal("NFS-e 1 já está cancelada.\nNão é preciso cancelá-la de novo.", erro.Message);
        }
    }
}
