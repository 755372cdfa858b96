/*
 * Exercises the national NFS-e service. notaEmitida issues a fresh note, and each test feeds that
 * note's number, verification code or access key into a later call: resend, XML, PDF or
 * cancellation. Service failures surface as a plain Exception whose Message carries the service's
 * code and text, compared exactly or by prefix.
 */
using System;
using System.IO;
using CalveRen.Nacional.Service;
using DataTransfer.DTO;
using Xunit;

namespace CalveRen.NFSe.Tests
{
    public class NFSeNacionalServiceTests
    {
        private readonly EmpresaDTO empresa = Dados.Empresa("");

        /// <summary>
        /// Sets a series and a service code on note 81 and sends it, so each caller starts from an
        /// issued note whose fields EnviaDPS has filled in.
        /// </summary>
        private NotaFiscalDeServicosDTO notaEmitida()
        {
            var nota = Dados.Nota(empresa, 81);
            nota.Serie = "1";
            nota.CodigoNacionalDoServico = "01.07.01";
            NFSeNacionalService.EnviaDPS(empresa, nota);
            return nota;
        }

        [Fact]
        public void EnviaDPS_da_a_nota_o_numero_e_a_chave_de_acesso()
        {
            var nota = notaEmitida();

            Assert.True(nota.NumeroDaNota > 0);
            Assert.Equal(DateTime.Today, nota.DataDeEmissao);
            // The expected code is a fixed prefix, then the company CNPJ, then a zero-padded tail
            // ending in 81, the number given to Dados.Nota.
            Assert.Equal($"DPS41069022{empresa.Cnpj}00001000000000000081", nota.CodigoDeVerificacao);
            // The access key must embed the note number padded to 13 digits, followed by exactly
            // 14 further digits.
            Assert.Matches($"^410690222{empresa.Cnpj}{nota.NumeroDaNota:D13}[0-9]{{14}}$", nota.ChaveDeAcesso);
        }

        [Fact]
        public void EnviaDPS_repetida_ou_sem_tomador_levanta_os_erros_do_servico()
        {
            var nota = notaEmitida();

            var erro = Assert.Throws<Exception>(() => NFSeNacionalService.EnviaDPS(empresa, nota));
            Assert.Equal($"E0014 - DPS já utilizada para emitir uma NFS-e.: {nota.CodigoDeVerificacao}", erro.Message);

            var semTomador = Dados.Nota(empresa, 82);
            semTomador.NomeDoCliente = "";
            // This service code has no dots, unlike the one in notaEmitida. The expected error is
            // only about the missing tomador name.
            semTomador.CodigoNacionalDoServico = "010701";
            erro = Assert.Throws<Exception>(() => NFSeNacionalService.EnviaDPS(empresa, semTomador));
            Assert.StartsWith("E0121 - Campo obrigatório não informado: toma/xNome.", erro.Message);
        }

        [Fact]
        public void ConsultaXml_grava_o_xml_da_nfse()
        {
            var nota = notaEmitida();

            var xml = File.ReadAllText(NFSeNacionalService.ConsultaXml(empresa, nota.ChaveDeAcesso));

            Assert.Contains($"<nNFSe>{nota.NumeroDaNota}</nNFSe>", xml);
            Assert.Contains($"Id=\"{nota.CodigoDeVerificacao}\"", xml);
            // A well-formed but unknown 50-character key (7 + 43) gets the service's not-found
            // error. The bare 7-character prefix fails with Not Found instead.
            var erro = Assert.Throws<Exception>(() => NFSeNacionalService.ConsultaXml(empresa, "4106902" + new string('0', 43)));
            Assert.Equal("E2220 - NFS-e não encontrada.", erro.Message);
            erro = Assert.Throws<Exception>(() => NFSeNacionalService.ConsultaXml(empresa, "4106902"));
            Assert.Equal("Not Found", erro.Message);
        }

        [Fact]
        public void ConsultaDanfe_entra_com_o_certificado_e_baixa_o_pdf()
        {
            var nota = notaEmitida();

            var pdf = File.ReadAllText(NFSeNacionalService.ConsultaDanfe(empresa, nota.ChaveDeAcesso));

            Assert.StartsWith("%PDF-1.4", pdf);
            Assert.Contains($"(DANFSe - NFS-e {nota.NumeroDaNota})", pdf);
            Assert.ThrowsAny<Exception>(() => NFSeNacionalService.ConsultaDanfe(empresa, "4106902" + new string('0', 43)));
        }

        [Fact]
        public void CancelaNFSe_registra_o_evento_uma_vez()
        {
            var nota = notaEmitida();

            NFSeNacionalService.CancelaNFSe(empresa, nota, "Serviço não prestado");

            // Cancelling replaces the verification code with the event id: EVT, then the access
            // key, then a fixed suffix.
            Assert.Equal("EVT" + nota.ChaveDeAcesso + "101101001", nota.CodigoDeVerificacao);
            Assert.InRange(nota.DataDoCancelamento.Value, DateTime.Now.AddMinutes(-1), DateTime.Now);
            var erro = Assert.Throws<Exception>(() => NFSeNacionalService.CancelaNFSe(empresa, nota, "Serviço não prestado"));
            Assert.StartsWith("E0840: NFS-e já cancelada.", erro.Message);
        }
    }
}
