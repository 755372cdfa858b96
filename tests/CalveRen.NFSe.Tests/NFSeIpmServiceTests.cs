/*
 * Exercises the IPM NFS-e service end to end: each test builds a company and a batch through
 * Dados, sends it with EnviaNFSe and checks what the call writes back onto the batch and its first
 * note. Issuing, refusal and cancellation are covered. The first and third tests make a second
 * request against the same company to check what carries over between calls.
 */
using System;
using CalveRen.Ipm;
using Xunit;

namespace CalveRen.NFSe.Tests
{
    public class NFSeIpmServiceTests
    {
        [Fact]
        public void EnviaNFSe_emite_a_nota_do_lote()
        {
            var empresa = Dados.Empresa("/ipm/");
            var lote = Dados.Lote(empresa, 1, 10);

            NFSeIpmService.EnviaNFSe(empresa, lote);

            var nota = lote.Notas[0];
            Assert.Equal(2, lote.Situacao);
            Assert.Equal(1, nota.NumeroDaNota);
            Assert.Equal("1", nota.Serie);
            Assert.Equal(DateTime.Today, nota.DataDeEmissao);
            Assert.False(string.IsNullOrEmpty(nota.CodigoDeVerificacao));
            Assert.Contains("numero=1&cod=" + nota.CodigoDeVerificacao, nota.LinkNFSe);

            // A second batch sent for the same company is expected to get note number 2, so this
            // test relies on numbering continuing across calls.
            var seguinte = Dados.Lote(empresa, 2, 11);
            NFSeIpmService.EnviaNFSe(empresa, seguinte);
            Assert.Equal(2, seguinte.Notas[0].NumeroDaNota);
        }

        [Fact]
        public void EnviaNFSe_recusada_marca_o_lote_com_erro_e_levanta_as_mensagens()
        {
            var empresa = Dados.Empresa("/ipm/");
            var lote = Dados.Lote(empresa, 1, 10);
            // Blanking the client name makes the service refuse the batch. The refusal surfaces as
            // a plain Exception, the batch gets status 3 and the note gets no number.
            lote.Notas[0].NomeDoCliente = "";

            var erro = Assert.Throws<Exception>(() => NFSeIpmService.EnviaNFSe(empresa, lote));

            Assert.Contains("Nome ou razão social do tomador", erro.Message);
            Assert.Equal(3, lote.Situacao);
            Assert.Null(lote.Notas[0].NumeroDaNota);
        }

        [Fact]
        public void CancelaNota_cancela_uma_vez_a_nota_emitida()
        {
            var empresa = Dados.Empresa("/ipm/");
            var lote = Dados.Lote(empresa, 1, 10);
            NFSeIpmService.EnviaNFSe(empresa, lote);

            NFSeIpmService.CancelaNota(empresa, lote.Notas[0], "Emitida em duplicidade");

            // Cancelling the same note again must fail, which checks that a note can be cancelled
            // only once.
            var erro = Assert.Throws<Exception>(() => NFSeIpmService.CancelaNota(empresa, lote.Notas[0], "Emitida em duplicidade"));
            Assert.Contains("já está cancelada", erro.Message);
        }
    }
}
