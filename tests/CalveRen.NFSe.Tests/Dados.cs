/*
 * Helpers shared by every test class: one in-process NFSeStandIn server and one self-signed
 * certificate, each created once for the whole test run through static field initializers, plus
 * builders for companies, invoices and batches that point at that server. UrlDoStandIn is
 * initialized before NumeroDoCertificado because static initializers run in textual order, so the
 * global Context URLs are set before any test touches a service. Each Empresa call yields a
 * distinct CNPJ, so tests that reuse batch and RPS numbers never collide in the server's in-memory
 * records. AssembliesGeradas lets tests check that repeated calls reuse their XmlSerializer
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using DataTransfer.DTO;
using Presentation.Infra.Context;
using Xunit;

namespace CalveRen.NFSe.Tests
{
    // The stand-in, started once for all tests, the settings pointed at it, a certificate,
    // and the data the enterprise program would load.
    public static class Dados
    {
        public static readonly string UrlDoStandIn = IniciaStandIn();
        public static readonly string NumeroDoCertificado = CriaCertificado();

        /// <summary>
        /// Besides starting the server, sets the global Context URLs for the services that read
        /// their address from Context rather than from the company; both the production and
        /// homologação addresses point at the same server.
        /// </summary>
        private static string IniciaStandIn()
        {
            var url = NFSeStandIn.StandIn.Start();
            Context.UrlNFSeCuritiba = url + "/curitiba";
            Context.UrlNFSeAlmiranteTamandare = url + "/betha";
            Context.UrlNFSeContenda = url + "/elotech";
            Context.UrlSefinNacional = Context.UrlSefinNacionalHomologacao = url + "/sefin/";
            Context.UrlEmissorNacional = Context.UrlEmissorNacionalHomologacao = url + "/EmissorNacional/";
            return url;
        }

        // A self-signed certificate in the current user's "My" store, where the services look for it.
        private static string CriaCertificado()
        {
            // The certificate stays in the CurrentUser "My" store after the test run; only its
            // serial number is kept, and every company built by Empresa refers to it through
            // NumeroCertificadoNFSe.
            using var rsa = RSA.Create(2048);
            var pedido = new CertificateRequest("CN=CalveRen Testes NFS-e", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // The validity starts one day in the past, so the certificate is already valid when it
            // is created.
            using var certificado = pedido.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificado);
            return certificado.SerialNumber;
        }

        /// <summary>
        /// Shared counter for Empresa; it is changed only through Interlocked.Increment, because
        /// test classes may call Empresa in parallel.
        /// </summary>
        private static int cnpjs;

        // Each call gives a company of its own, so that tests do not share invoices.
        public static EmpresaDTO Empresa(string caminho)
        {
            // The arithmetic is in long, since the base does not fit in an int. Each call adds
            // another 100: the first gives 11222333000200, the second 11222333000300, so the last
            // two digits stay "00".
            var cnpj = (11222333000100 + 100 * System.Threading.Interlocked.Increment(ref cnpjs)).ToString();
            return new EmpresaDTO
            {
                Nome = "CalveRen",
                RazaoSocial = "CalveRen Sistemas Ltda",
                Cnpj = cnpj,
                CnpjCpf = cnpj,
                Email = "nfse@calveren.com.br",
                Telefone = "(41) 3333-4444",
                SenhaWebServiceNFSe = "senha",
                NumeroCertificadoNFSe = NumeroDoCertificado,
                UrlWebServiceNFSe = UrlDoStandIn + caminho,
                EnderecoDaSede = new EnderecoDTO
                {
                    Logradouro = "Rua XV de Novembro", Numero = "100", Bairro = "Centro", Cep = "80020-310",
                    CodigoIbgeDoMunicipio = "4106902", CodigoTomDoMunicipio = "7535", NomeDoMunicipio = "Curitiba",
                    SiglaDoEstado = "PR", InscricaoEstadual = "90.876.543-21"
                }
            };
        }

        /// <summary>
        /// CnpjDaEmpresa is copied from the company's CnpjCpf, so later changes to the company do
        /// not reach invoices that were already built. The single ISS tax is 2% of 1000, which is
        /// 20.
        /// </summary>
        public static NotaFiscalDeServicosDTO Nota(EmpresaDTO empresa, int numeroDoRps)
        {
            return new NotaFiscalDeServicosDTO
            {
                NumeroDoRPS = numeroDoRps,
                DataDeEmissao = DateTime.Today,
                DataDeVencimento = DateTime.Today.AddDays(30),
                CnpjDaEmpresa = empresa.CnpjCpf,
                InscricaoMunicipalDaEmpresa = "1234567",
                OptanteSimplesNacional = "Nao",
                NaturezaTributacaoMunicipal = 1,
                ClientePessoaJuridica = true,
                NomeDoCliente = "Cliente Ltda",
                CnpjCpfDoCliente = "99.888.777/0001-66",
                CnpjDoCliente = "99.888.777/0001-66",
                EnderecoDoCliente = "Avenida Brasil",
                NumeroDoEnderecoDoCliente = "200",
                BairroDoCliente = "Centro",
                CepDoCliente = "80010000",
                MunicipioDoCliente = "Curitiba",
                EstadoDoCliente = "PR",
                CodigoDoIbgeDoMunicipioDoCliente = "4106902",
                CodigoTomDoMunicipioDoCliente = "7535",
                CodigoDoIbgeDoMunicipioDePrestacao = "4106902",
                CodigoTomDoMunicipioDePrestacao = "7535",
                CodigoDoServicoISS = "01.07",
                DiscriminacaoDosServicos = "Suporte técnico em informática",
                ValorTotalDosServicos = 1000m,
                ValorTotalLiquido = 1000m,
                Impostos = new List<ImpostoDaNotaDTO>
                {
                    new ImpostoDaNotaDTO { NomeDoImposto = "ISS", Aliquota = 2m, BaseDeCalculoDoImposto = 1000m, ValorDevido = 20m }
                }
            };
        }

        // The assemblies generated so far: XmlSerializer makes one for each serializer that it builds anew.
        public static int AssembliesGeradas()
        {
            // Only a before-and-after comparison is meaningful, and only while no other test
            // builds serializers at the same time; this is why such tests run in the "Sem
            // paralelismo" collection.
            return AppDomain.CurrentDomain.GetAssemblies().Count(a => a.IsDynamic);
        }

        /// <summary>
        /// Adds one invoice per RPS number, in the order given, so Notas[i] corresponds to rpss[i].
        /// </summary>
        public static LoteDeRPSDTO Lote(EmpresaDTO empresa, int numeroDoLote, params int[] rpss)
        {
            var lote = new LoteDeRPSDTO { NumeroDoLote = numeroDoLote };
            foreach (var rps in rpss)
                lote.Notas.Add(Nota(empresa, rps));
            return lote;
        }
    }

    // The tests that count generated assemblies run alone.
    [CollectionDefinition("Sem paralelismo", DisableParallelization = true)]
    public class SemParalelismo
    {
    }
}
