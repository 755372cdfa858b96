/*
 * Issues, queries and cancels notes through the national NFSe service. Issuance and cancellation
 * share one path. They build the typed XML document, serialize it to UTF-8, strip a leading byte
 * order mark, sign it with the company certificate on the element's Id, compress it and wrap it in
 * a one-field JSON body posted through NFSeRestClient. A failed reply becomes an exception
 * carrying the reason phrase, the raw body or the joined error list. A successful reply is
 * decompressed and deserialized, and its fields are copied back to the note. The DANFSe download
 * uses its own HttpClient with a cookie container.
 */
using Constants.VO;
using DataTransfer.DTO;
using CalveRen.Nacional.Types.DPS;
using CalveRen.Nacional.Types.NFSe;
using CalveRen.Nacional.Types.evento;
using CalveRen.Nacional.Types.pedRegEvento;
using Infra;
using Infra.Service;
using Infra.Security;
using Infra.TypeExtension;
using Newtonsoft.Json;
using Presentation.Infra.Context;
using System;
using System.Net;
using System.Net.Http;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace CalveRen.Nacional.Service
{
    public class NFSeNacionalService
    {
        /// <summary>
        /// One compressor instance is shared by every static method, both to compress request
        /// bodies and to decompress replies.
        /// </summary>
        static readonly GZipBase64Compressor compressor = new GZipBase64Compressor();

        public static void EnviaDPS(EmpresaDTO empresa, NotaFiscalDeServicosDTO dpsDTO)
        {
            var builder = new DPSBuilder();
            var nfse = builder.BuildDPS(empresa, dpsDTO);

            var serializer = new Serializer();
            // TrimStart removes a leading U+FEFF character from the serialized string before it is
            // signed.
            var serialized = serializer.ToXmlStringUTF8(nfse).TrimStart('\ufeff');

            var certificadoService = new CertificadoDigitalService();
            var cert = certificadoService.RecuperaCertificado(empresa.NumeroCertificadoNFSe);

            var signer = new AssinadorDeXml();
            // Signs the serialized XML with the certificate, passing infDPS.Id as the identifier
            // of the element to sign.
            var signed = signer.SignXml(serialized, cert, nfse.infDPS.Id);

            var compressed = compressor.Compress(signed);
            // The JSON body is built by string concatenation, with the compressed text as the
            // single dpsXmlGZipB64 property.
            var content = "{\"dpsXmlGZipB64\": \"" + compressed + "\"}";

            // IsAmbienteDeProducaoNFSe selects "Produção"; otherwise the value is "Homologação",
            // which NFSeRestClient maps to the homologation URL.
            var response = NFSeRestClient.Post(empresa.IsAmbienteDeProducaoNFSe ? "Produção" : "Homologação",
                                                cert,
                                                "nfse",
                                                content);
            // Errors are checked in this order. With no body, the reason phrase is thrown. A body
            // starting with "<" is thrown as is, because it is markup rather than JSON. Otherwise
            // the body is read as RejeicaoDPS, and each error becomes a "Codigo - Descricao:
            // Complemento" line.
            if (!response.IsSucesso)
            {
                if (response.Dados == null)
                    throw new Exception(response.Mensagem);

                if (response.Dados.StartsWith("<"))
                    throw new Exception(response.Dados);

                var json = JsonConvert.DeserializeObject<RejeicaoDPS>(response.Dados);
                throw new Exception(json.erros?.Select(e => e.Codigo + " - " + e.Descricao + ": " + e.Complemento)?.ToSeparatedString("\n"));
            }

            // The authorized note arrives compressed in nfseXmlGZipB64, and it is decompressed and
            // read back as TCNFSe.
            var autorizacao = JsonConvert.DeserializeObject<Autorizacao>(response.Dados);
            var decompressed = compressor.Decompress(autorizacao.nfseXmlGZipB64);
            var notaAutorizada = serializer.FromXmlString<TCNFSe>(decompressed);

            if (notaAutorizada == null)
                throw new Exception("Falha ao receber a autorização!");

            // The issue date is the date part of the processing timestamp. The verification code
            // is the DPS Id found inside the authorized note, and the access key comes from the
            // reply.
            dpsDTO.NumeroDaNota = notaAutorizada.infNFSe.nNFSe.ToInt();
            dpsDTO.DataDeEmissao = autorizacao.dataHoraProcessamento.Date;
            dpsDTO.CodigoDeVerificacao = notaAutorizada.infNFSe.DPS.infDPS.Id;
            dpsDTO.ChaveDeAcesso = autorizacao.chaveAcesso;
        }

        /// <summary>
        /// Downloads the DANFSe PDF. It first opens the portal's Certificado page with the client
        /// certificate, so cookies set there are sent with the download request. The PDF is written
        /// to the temp folder as NFSe plus the key plus .pdf, and that path is returned.
        /// </summary>
        public static string ConsultaDanfe(EmpresaDTO empresa, string chaveDeAcesso)
        {
            var certificadoService = new CertificadoDigitalService();
            var cert = certificadoService.RecuperaCertificado(empresa.NumeroCertificadoNFSe);

            var cookieContainer = new CookieContainer();
            var handler = new HttpClientHandler()
            {
                CookieContainer = cookieContainer,
                ClientCertificates = { cert},
                AllowAutoRedirect = true,
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };
            HttpClient client = new HttpClient(handler);

            var urlLogin = empresa.IsAmbienteDeProducaoNFSe ? Context.UrlEmissorNacional + "Certificado" 
                                                            : Context.UrlEmissorNacionalHomologacao + "Certificado";
            var isLoginSucessfull = false;
            // Both requests block on Task.WaitAll, so exceptions thrown inside, including the
            // download checks, reach the caller wrapped in an AggregateException.
            Task.WaitAll(Task.Run(async () => 
            {
                isLoginSucessfull = (await client.GetAsync(urlLogin)).IsSuccessStatusCode;
            }));
            if (!isLoginSucessfull)
                throw new Exception("Falha no login!");

            var urlDownload = empresa.IsAmbienteDeProducaoNFSe ? Context.UrlEmissorNacional + "Notas/Download/DANFSe/" + chaveDeAcesso 
                                                               : Context.UrlEmissorNacionalHomologacao + "Notas/Download/DANFSe/" + chaveDeAcesso;
            byte[] downloadedBytes = null;
            Task.WaitAll(Task.Run(async () =>
            {
                var response = await client.GetAsync(urlDownload);

                if (!response.IsSuccessStatusCode)
                    throw new Exception("Falha no download!");

                // Only a reply typed application/pdf is accepted, so a page of another type
                // returned with a success status is rejected.
                if (response.Content.Headers.ContentType?.MediaType != "application/pdf")
                    throw new Exception("O conteúdo não é pdf!");

                downloadedBytes = await response.Content.ReadAsByteArrayAsync();
            }));

            var path = Path.GetTempPath();
            var file = "NFSe" + chaveDeAcesso + ".pdf";
            var full = Path.Combine(path, file);

            // File.WriteAllBytes overwrites any existing file for the same key.
            File.WriteAllBytes(full, downloadedBytes);
            return full;
        }

        /// <summary>
        /// Fetches the note by access key through GET nfse/key and decompresses the returned XML.
        /// It saves the XML to the temp folder as NFSe plus the key plus .xml in UTF-8 without a
        /// byte order mark and returns that path.
        /// </summary>
        public static string ConsultaXml(EmpresaDTO empresa, string chaveDeAcesso)
        {
            var ambiente = empresa.IsAmbienteDeProducaoNFSe ? "Produção" : "Homologação";

            var certificadoService = new CertificadoDigitalService();
            var cert = certificadoService.RecuperaCertificado(empresa.NumeroCertificadoNFSe);

            var response = NFSeRestClient.Get(ambiente,
                                                cert,
                                                "nfse",
                                                chaveDeAcesso);
            if (!response.IsSucesso)
            {
                if (response.Dados == null)
                    throw new Exception(response.Mensagem);

                // Unlike EnviaDPS, a non-empty error body is always read as JSON here, and each
                // error line holds only Codigo and Descricao.
                var json = JsonConvert.DeserializeObject<RejeicaoDPS>(response.Dados);
                throw new Exception(json.erros?.Select(e => e.Codigo + " - " + e.Descricao).ToSeparatedString("\n"));
            }

            var autorizacao = JsonConvert.DeserializeObject<Autorizacao>(response.Dados);
            var decompressed = compressor.Decompress(autorizacao.nfseXmlGZipB64);

            var path = Path.GetTempPath();
            var file = "NFSe" + chaveDeAcesso + ".xml";
            var full = Path.Combine(path, file);

            File.WriteAllText(full, decompressed, new UTF8Encoding(false));
            return full;
        }

        /// <summary>
        /// JSON shape of a rejected DPS; its error list is read from the erros property.
        /// </summary>
        public class RejeicaoDPS
        {
            public string tipoAmbiente { get; set; }
            public string versaoAplicativo { get; set; }
            public DateTime dataHoraProcessamento { get; set; }
            public string idDps { get; set; }
            public Erro[] erros { get; set; }
        }

        /// <summary>
        /// JSON shape of a rejected event. Unlike RejeicaoDPS, its error list is read from the erro
        /// property.
        /// </summary>
        public class RejeicaoEvento
        {
            public string tipoAmbiente { get; set; }
            public string versaoAplicativo { get; set; }
            public DateTime dataHoraProcessamento { get; set; }
            public Erro[] erro { get; set; }
        }

        public class Erro
        {
            public string Codigo { get; set; }
            public string Descricao { get; set; }
            public string Complemento { get; set; }
        }

        /// <summary>
        /// Successful issuance reply; the service uses chaveAcesso, dataHoraProcessamento and the
        /// compressed note in nfseXmlGZipB64.
        /// </summary>
        public class Autorizacao
        {
            public string tipoAmbiente { get; set; }
            public string versaoAplicativo { get; set; }
            public DateTime dataHoraProcessamento { get; set; }
            public string idDps { get; set; }
            public string chaveAcesso { get; set; }
            public string nfseXmlGZipB64 { get; set; }
        }

        /// <summary>
        /// Successful event reply, carrying the registered event compressed in eventoXmlGZipB64.
        /// </summary>
        public class RegistroEvento
        {
            public string tipoAmbiente { get; set; }
            public string versaoAplicativo { get; set; }
            public DateTime dataHoraProcessamento { get; set; }
            public string eventoXmlGZipB64 { get; set; }
        }

        public class RetornoConsultaNFSe
        {
            public string tipoAmbiente { get; set; }
            public string versaoAplicativo { get; set; }
            public DateTime dataHoraProcessamento { get; set; }
            public string chaveAcesso { get; set; }
            public string nfseXmlGZipB64 { get; set; }
        }

        /// <summary>
        /// Cancels a note by registering an event against its access key. It builds the request,
        /// signs it on infPedReg.Id, compresses it and posts it to nfse/key/eventos, using
        /// nota.ChaveDeAcesso, which EnviaDPS sets.
        /// </summary>
        public static void CancelaNFSe(EmpresaDTO empresa, NotaFiscalDeServicosDTO nota, string justificativa)
        {
            var builder = new PedRegEventoBuilder();
            var pedRegEvent = builder.BuildEvento(empresa, nota, justificativa);

            var serializer = new Serializer();
            var serialized = serializer.ToXmlStringUTF8(pedRegEvent).TrimStart('\ufeff');

            var certificadoService = new CertificadoDigitalService();
            var cert = certificadoService.RecuperaCertificado(empresa.NumeroCertificadoNFSe);

            var signer = new AssinadorDeXml();
            var signed = signer.SignXml(serialized, cert, pedRegEvent.infPedReg.Id);

            var compressed = compressor.Compress(signed);
            var content = "{\"pedidoRegistroEventoXmlGZipB64\": \"" + compressed + "\"}";

            var response = NFSeRestClient.Post(empresa.IsAmbienteDeProducaoNFSe ? "Produção" : "Homologação",
                                                cert,
                                                "nfse/" + nota.ChaveDeAcesso + "/eventos",
                                                content);
            if (!response.IsSucesso)
            {
                if (response.Dados == null)
                    throw new Exception(response.Mensagem);

                // Every non-empty error body is read as RejeicaoEvento JSON, and each error
                // becomes a "Codigo: Descricao - Complemento" line.
                var rejSefinNacional = JsonConvert.DeserializeObject<RejeicaoEvento>(response.Dados);
                throw new Exception(rejSefinNacional.erro?.Select(e => e.Codigo + ": " + e.Descricao + " - " + e.Complemento)?.ToSeparatedString("\n"));
            }

            var jsonEvento = JsonConvert.DeserializeObject<RegistroEvento>(response.Dados);
            var decompressed = compressor.Decompress(jsonEvento.eventoXmlGZipB64);
            // The registered event is decompressed and read as TCEvento, and a null result is
            // treated as a failed authorization.
            var eventoAutorizado = serializer.FromXmlString<TCEvento>(decompressed);

            if (eventoAutorizado == null)
                throw new Exception("Falha ao receber a autorização!");

            // The cancellation date comes from the event's processing time. The verification code
            // is replaced by the event Id, overwriting the DPS Id stored at issuance.
            nota.DataDoCancelamento = eventoAutorizado.infEvento.dhProc.ToDateTime();
            nota.CodigoDeVerificacao = eventoAutorizado.infEvento.Id;
        }
    }
}
