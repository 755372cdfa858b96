/*
 * Tests NFSeGifService against the server's /gif path, reached through the company's homologação
 * URL. Invoices already carry their number, series and access key when they are sent, and the
 * server keys them by that access key, so a key can be received only once. The server is queried
 * with the batch that was sent, and ConsultaSituacaoDeLote's result is passed on to
 * AtualizaNotasFiscaisDeLote. The class runs in "Sem paralelismo" because it counts dynamic
 * assemblies and sets a global system parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CalveRen.Gif;
using DataTransfer.DTO;
using Facilities.Caches;
using Facilities.Caches.Cache;
using WebserviceClients.NFSeCampoBom;
using Xunit;

namespace CalveRen.NFSe.Tests
{
    [Collection("Sem paralelismo")]
    public class NFSeGifServiceTests
    {
        private readonly EmpresaDTO empresa = Dados.Empresa("");

        public NFSeGifServiceTests()
        {
            // The service is pointed at the /gif path through the homologação URL; the production
            // URL stays at the server root.
            empresa.UrlWebServiceHomologacaoNFSe = Dados.UrlDoStandIn + "/gif";
        }

        /// <summary>
        /// Each invoice's number is its RPS number. The access key is the company CNPJ followed by
        /// that number padded to 30 digits: for CNPJ 11222333000200 and RPS 61 it is the 14 CNPJ
        /// digits, 28 zeros and "61".
        /// </summary>
        private LoteDeRPSDTO lote(params int[] numeros)
        {
            var lote = Dados.Lote(empresa, 1, numeros);
            foreach (var nota in lote.Notas)
            {
                nota.NumeroDaNota = nota.NumeroDoRPS;
                nota.Serie = "A1";
                nota.ChaveDeAcesso = empresa.Cnpj + nota.NumeroDaNota.Value.ToString("D30");
                nota.Reembolsos.Add(new NotaFiscalDeServicosDTO.Reembolso
                {
                    TipoDeReembolso = 1, Descricao = "Passagem aérea", ValorDoReembolso = 300m, ValorLiquido = 300m,
                    DataDeEmissaoDoDocumento = DateTime.Today, DataDeCompetenciaDoDocumento = DateTime.Today,
                    Fornecedor = new NotaFiscalDeServicosDTO.FornecedorDoReembolso { Cnpj = "33444555000166", Nome = "Aérea S.A." },
                    OutroDocNaoFiscal = new NotaFiscalDeServicosDTO.DocNaoFiscalDoReembolso { NDoc = "77", XDoc = "Bilhete" }
                });
            }
            return lote;
        }

        private string textoDoPdf(NotaFiscalDeServicosDTO nota)
        {
            // The PDF arrives as base64; decoding it as Latin-1 turns its bytes into text, so the
            // tests can search its content strings.
            return Encoding.Latin1.GetString(Convert.FromBase64String(NFSeGifService.ObtemNotaEmPdf(empresa, nota.NumeroDaNota.Value, nota.Serie)));
        }

        [Fact]
        public void EnviaLote_guarda_o_lote_e_o_recebimento_uma_hora_antes()
        {
            var enviado = lote(61, 62);

            NFSeGifService.EnviaLote(empresa, "43", enviado);

            Assert.Equal(2, enviado.Situacao);
            Assert.Matches("^[0-9]+$", enviado.NumeroProtocolo);
            // The receipt time is expected to be about one hour before now, so the range accepts
            // anything between 59 and 61 minutes ago.
            Assert.InRange(enviado.DataRecebimento.Value, DateTime.Now.AddMinutes(-61), DateTime.Now.AddMinutes(-59));
            // A new batch holding an access key that was already received is refused, even though
            // it is a separate send.
            var erro = Assert.Throws<Exception>(() => NFSeGifService.EnviaLote(empresa, "43", lote(61)));
            Assert.Equal($"NFS-e de chave de acesso {empresa.Cnpj}{61:D30} já recebida.", erro.Message);
        }

        [Fact]
        public void EnviaLote_fora_do_leiaute_levanta_a_falha_soap()
        {
            var enviado = lote(63);
            enviado.Notas[0].CnpjDaEmpresa = "123";

            var erro = Assert.Throws<Exception>(() => NFSeGifService.EnviaLote(empresa, "43", enviado));

            // The message is the server's schema validation text, taken from the SOAP fault's
            // faultstring, because a CNPJ of "123" breaks the layout.
            Assert.StartsWith("Value '123' is not facet-valid", erro.Message);
        }

        [Fact]
        public void ConsultaSituacaoDeLote_e_AtualizaNotasFiscaisDeLote_dao_as_notas_nacionais()
        {
            var enviado = lote(64, 65);
            NFSeGifService.EnviaLote(empresa, "43", enviado);

            var resultado = NFSeGifService.ConsultaSituacaoDeLote(empresa, enviado);
            NFSeGifService.AtualizaNotasFiscaisDeLote(empresa, enviado, resultado);
            // A second situation query must reuse its serializers; a new dynamic assembly would
            // change the count.
            var geradas = Dados.AssembliesGeradas();
            NFSeGifService.ConsultaSituacaoDeLote(empresa, enviado);
            Assert.Equal(geradas, Dados.AssembliesGeradas());

            Assert.Equal(enviado.Notas.Select(n => n.ChaveDeAcesso), resultado.NFSe.Select(n => n.chvAcessoNFSe));
            Assert.All(resultado.NFSe, n => Assert.Null(n.sit));
            // The verification code stored on each invoice is "Nota Nacional " followed by the
            // national number, and the national numbers are consecutive within the batch.
            Assert.Equal(resultado.NFSe.Select(n => "Nota Nacional " + n.numeroNotaNacional), enviado.Notas.Select(n => n.CodigoDeVerificacao));
            Assert.Equal(int.Parse(resultado.NFSe[0].numeroNotaNacional) + 1, int.Parse(resultado.NFSe[1].numeroNotaNacional));
        }

        [Fact]
        public void ConsultaErrosDeLote_da_os_motivos_das_notas_recusadas()
        {
            var enviado = lote(66, 67);
            // An empty client name gets the second invoice refused while the first is accepted, so
            // the batch is received but has one error.
            enviado.Notas[1].NomeDoCliente = "";
            NFSeGifService.EnviaLote(empresa, "43", enviado);

            var erros = NFSeGifService.ConsultaErrosDeLote(empresa, enviado);

            Assert.Equal("Nome ou razão social do tomador não informado.", Assert.Single(erros).Mensagem);
            NFSeGifService.AtualizaNotasFiscaisDeLote(empresa, enviado, NFSeGifService.ConsultaSituacaoDeLote(empresa, enviado));
            // The refused invoice gets no verification code from the update, while the accepted
            // one does.
            Assert.Null(enviado.Notas[1].CodigoDeVerificacao);
        }

        [Fact]
        public void CancelaNota_cancela_uma_vez_pela_chave_de_acesso()
        {
            var enviado = lote(68);
            NFSeGifService.EnviaLote(empresa, "43", enviado);

            NFSeGifService.CancelaNota(empresa, enviado.Notas[0]);

            var erro = Assert.Throws<Exception>(() => NFSeGifService.CancelaNota(empresa, enviado.Notas[0]));
            Assert.Equal($"NFS-e de chave de acesso {enviado.Notas[0].ChaveDeAcesso} já está cancelada.", erro.Message);
            // After cancelation the invoice's PDF is still available and is marked CANCELADA.
            Assert.Contains("CANCELADA", textoDoPdf(enviado.Notas[0]));
        }

        [Fact]
        public void ObtemNotaEmPdf_da_o_pdf_da_nota_com_os_reembolsos()
        {
            var enviado = lote(69);
            // A reimbursement without a competência date is still sent and appears in the PDF.
            enviado.Notas[0].Reembolsos[0].DataDeCompetenciaDoDocumento = null;
            NFSeGifService.EnviaLote(empresa, "43", enviado);

            var pdf = textoDoPdf(enviado.Notas[0]);

            Assert.StartsWith("%PDF-1.4", pdf);
            Assert.Contains("(NFS-e 69 serie A1 - Nota Nacional ", pdf);
            Assert.Contains("(Reembolso Passagem aérea: 300)", pdf);
            // With the IBS/CBS parameter off, no IBS/CBS group is sent, so the PDF has no such
            // line.
            Assert.DoesNotContain("IBS/CBS", pdf);
            var erro = Assert.Throws<Exception>(() => NFSeGifService.ObtemNotaEmPdf(empresa, 70, "A1"));
            Assert.Equal("NFS-e 70 série A1 não encontrada.", erro.Message);
        }

        [Fact]
        public void EnviaLote_com_IBS_CBS_habilitado_envia_o_grupo_IBSCBS_em_vez_dos_reembolsos()
        {
            // The cache maps Id 7 to CST 200 and Id 9 to class code 200052. TributacaoRegular
            // refers to these Ids, which is why the PDF shows "regular 200/200052", apart from the
            // CST 000 and class 000001 set directly on the invoice.
            CacheLocal.SituacoesTributarias.Add(new SituacaoTributariaIbsCbsDTO { Id = 7, Cst = "200" });
            CacheLocal.ClassesTributarias.Add(new ClasseTributariaIbsCbsDTO { Id = 9, Codigo = "200052" });
            var enviado = lote(71);
            var semIbsCbs = lote(72);
            // This invoice has no IbsCbsIs and its reimbursement has no supplier; it is sent with
            // the parameter on and must still be stored and found.
            semIbsCbs.Notas[0].Reembolsos[0].Fornecedor = null;
            enviado.Notas[0].IbsCbsIs = new IbsCbsIsDTO
            {
                IbsCbs = new IbsCbsDTO
                {
                    SituacaoTributaria = new SituacaoTributariaIbsCbsDTO { Cst = "000" },
                    ClasseTributaria = new ClasseTributariaIbsCbsDTO { Codigo = "000001" },
                    IbsCbsRegimeGeral = new IbsCbsRegimeGeralDTO
                    {
                        TributacaoRegular = new TributacaoRegularIbsCbsDTO { IdSituacaoTributaria = 7, IdClasseTributaria = 9 },
                        Cbs = new TributoIbsCbsDTO()
                    }
                }
            };

            // The parameter sits in a global cache, so it is removed in finally, and other tests
            // see it off even if a send throws.
            ParametroDeSistemaCache.Parametros["IBS_CBS_HABILITADO_NFSE"] = "true";
            try
            {
                NFSeGifService.EnviaLote(empresa, "43", enviado);
                NFSeGifService.EnviaLote(empresa, "43", semIbsCbs);
            }
            finally
            {
                ParametroDeSistemaCache.Parametros.Remove("IBS_CBS_HABILITADO_NFSE");
            }

            var pdf = textoDoPdf(enviado.Notas[0]);
            Assert.Contains("(IBS/CBS: CST 000 cClassTrib 000001 regular 200/200052)", pdf);
            // With the parameter on, the IBS/CBS group takes the place of the reimbursements, so
            // no reimbursement line is printed.
            Assert.DoesNotContain("Reembolso", pdf);
            Assert.Contains("(NFS-e 72 serie A1 - Nota Nacional ", textoDoPdf(semIbsCbs.Notas[0]));
        }

        [Fact]
        public void Deserialize_le_a_resposta_sem_envelope()
        {
            var serializer = new NFSeGifSerializer();

            // The response is serialized and read back through the same serializer with no SOAP
            // envelope around it.
            var resposta = serializer.Deserialize<resCancelaNFSe>(serializer.Serialize(new resCancelaNFSe { sit = "200", mot = "NFS-e não encontrada." }));

            Assert.Equal("NFS-e não encontrada.", resposta.mot);
        }
    }
}
