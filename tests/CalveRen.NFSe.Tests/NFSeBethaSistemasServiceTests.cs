/*
 * Tests the synchronous batch send and the cancelation against the server root, since the company
 * is built with an empty path. xUnit creates a new class instance for each test, so every test
 * gets a fresh company whose invoice numbering starts at 1. The class runs in the "Sem
 * paralelismo" collection because the first test counts dynamic assemblies.
 */
using System;
using System.Linq;
using CalveRen.BethaSistemas;
using DataTransfer.DTO;
using Xunit;

namespace CalveRen.NFSe.Tests
{
    [Collection("Sem paralelismo")]
    public class NFSeBethaSistemasServiceTests
    {
        private readonly EmpresaDTO empresa = Dados.Empresa("");

        [Fact]
        public void EnviaLoteSincrono_assina_os_rps_e_recebe_as_notas_emitidas()
        {
            var lote = Dados.Lote(empresa, 3, 31, 32);

            NFSeBethaSistemasService.EnviaLoteSincrono(empresa, lote);

            Assert.Equal(4, lote.Situacao);
            Assert.Matches("^[0-9]{10}$", lote.NumeroProtocolo);
            Assert.NotNull(lote.DataRecebimento);
            // The numbers are 1 and 2 because the company is new to the server in this test.
            Assert.Equal(new int?[] { 1, 2 }, lote.Notas.Select(n => n.NumeroDaNota));
            Assert.All(lote.Notas, n => Assert.EndsWith($"numero={n.NumeroDaNota}&codigo={n.CodigoDeVerificacao}", n.LinkNFSe));
            Assert.Equal(DateTime.Today, lote.Notas[1].DataDeEmissao.Date);
            // A second send of a new batch must reuse the existing serializers; any newly
            // generated assembly would change the count.
            var geradas = Dados.AssembliesGeradas();
            NFSeBethaSistemasService.EnviaLoteSincrono(empresa, Dados.Lote(empresa, 6, 33, 34));
            Assert.Equal(geradas, Dados.AssembliesGeradas());
        }

        [Fact]
        public void EnviaLoteSincrono_com_rps_invalido_marca_o_lote_com_erro()
        {
            var lote = Dados.Lote(empresa, 4, 41, 42);
            // A blank client name makes RPS 42 fail, and the whole batch is refused, so neither
            // invoice receives a number.
            lote.Notas[1].NomeDoCliente = " ";

            var erro = Assert.Throws<Exception>(() => NFSeBethaSistemasService.EnviaLoteSincrono(empresa, lote));

            Assert.Equal(3, lote.Situacao);
            Assert.StartsWith("Erro Rps 42 - E46: Razão social do tomador", erro.Message);
            Assert.All(lote.Notas, n => Assert.Null(n.NumeroDaNota));
        }

        [Fact]
        public void EnviaLoteSincrono_fora_do_leiaute_levanta_a_mensagem_e_a_correcao()
        {
            var lote = Dados.Lote(empresa, 5, 51);
            // An empty CNPJ breaks the XML layout, so the error is a schema error rather than a
            // per-RPS one.
            lote.Notas[0].CnpjDaEmpresa = "";

            var erro = Assert.Throws<Exception>(() => NFSeBethaSistemasService.EnviaLoteSincrono(empresa, lote));

            Assert.Equal(3, lote.Situacao);
            Assert.StartsWith("Erro E160: Arquivo em desacordo com o XML Schema.", erro.Message);
            Assert.Contains("versão 2.02", erro.Message);
        }

        [Fact]
        public void CancelaNota_cancela_uma_vez_a_nota_emitida()
        {
            var lote = Dados.Lote(empresa, 6, 61);
            NFSeBethaSistemasService.EnviaLoteSincrono(empresa, lote);

            NFSeBethaSistemasService.CancelaNota(empresa, lote.Notas[0]);

            var erro = Assert.Throws<Exception>(() => NFSeBethaSistemasService.CancelaNota(empresa, lote.Notas[0]));
            // The server's message and its correction are joined with a newline in the exception
            // text.
            Assert.Equal("NFS-e 1 já está cancelada.\nNão é preciso cancelá-la de novo.", erro.Message);
        }
    }
}
