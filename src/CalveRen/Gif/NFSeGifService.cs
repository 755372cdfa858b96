/*
 * Talks to a municipal NFS-e SOAP web service: it sends lots of service invoices, checks a lot's
 * status and errors, cancels a note and fetches a note as PDF. Each public method follows the same
 * path. It loads the company's certificate, fills a request object, serializes it, signs the XML
 * under a named root element, wraps it in a SOAP envelope, posts it and deserializes the reply.
 * The signer, serializer and envelope builder are static and shared by every call. Sending a lot
 * stores the protocol number, which the status and error queries then read back from the lot.
 */
using Constants.VO;
using DataTransfer.DTO;
using Infra.Security;
using System.Collections.Generic;
using System.Linq;
using WebserviceClients.NFSeCampoBom;
using Infra.TypeExtension;

namespace CalveRen.Gif
{
    public class NFSeGifService
    {
        /// <summary>
        /// Created once per process and reused by every method, so any state these helpers keep is
        /// shared across concurrent calls.
        /// </summary>
        private static readonly AssinadorDeXml signer = new AssinadorDeXml();
        private static readonly NFSeGifSerializer serializer = new NFSeGifSerializer();
        private static readonly NFSeGifSoapBuilder soapBuilder = new NFSeGifSoapBuilder();

        /// <summary>
        /// Fills lote's protocol number, receipt time and situation from the reply, so it must run
        /// before ConsultaSituacaoDeLote or ConsultaErrosDeLote, which send that protocol.
        /// </summary>
        public static void EnviaLote(EmpresaDTO empresa, string codigoIbgeEstadoEmitente, LoteDeRPSDTO lote)
        {
            var certificadoService = new Infra.Security.CertificadoDigitalService();
            var cert = certificadoService.RecuperaCertificado(empresa.NumeroCertificadoNFSe);

            var envioDeLote = new envioLote();
            // The sender CNPJ comes from the first note rather than from empresa, so an empty lote
            // fails at this index before anything is sent.
            envioDeLote.CNPJ = lote.Notas[0].CnpjDaEmpresa.DesformataCnpjCpf();
            envioDeLote.dhTrans = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            envioDeLote.NFSe = new NFSe[lote.Notas.Count];
            envioDeLote.versao = "1.0";

            var builder = new NFSeGifBuilder();
            var notas = new List<WebserviceClients.NFSeCampoBom.NFSe>();
            foreach (var nota in lote.Notas)
            {
                // Each note becomes one NFSe element, in the same order as lote.Notas.
                notas.Add(builder.BuildNFSe(nota, empresa, codigoIbgeEstadoEmitente));
            }

            envioDeLote.NFSe = notas.ToArray();
            var xml = serializer.Serialize(envioDeLote);
            // The last argument names the element to be signed and must match the request's root
            // type, here envioLote.
            var signedXml = signer.SignXmlNFSeGif(xml, cert, "envioLote");
            var soapMessage = soapBuilder.BuildEnvelopeEnvioLote(signedXml);

            // The production flag picks between the two configured URLs; every method repeats this
            // choice.
            var urlWs = empresa.IsAmbienteDeProducaoNFSe ? empresa.UrlWebServiceNFSe : empresa.UrlWebServiceHomologacaoNFSe;
            var client = new NFSeGifClient(urlWs);
            var response = client.Post(soapMessage);
            var resposta = serializer.Deserialize<enviarLoteNotasResponse>(response);

            // A situation code of "200" is treated as rejection, and the service's reason text
            // becomes the exception message.
            if (resposta.confirmaLote.sit == "200") throw new System.Exception(resposta.confirmaLote.mot);
            lote.NumeroProtocolo = resposta.confirmaLote.cLote;
            // The reply's receipt time is parsed with the same pattern used for dhTrans and moved
            // back one hour, so 10:00 is stored as 09:00. If parsing yields null, the date stays
            // null.
            lote.DataRecebimento = resposta.confirmaLote.dhRecbto.ToDateTime("yyyy-MM-dd HH:mm:ss")?.AddHours(-1);
            lote.Situacao = SituacaoLoteDeRPSVO.Armazenado;
        }

        /// <summary>
        /// Returns the raw deserialized result; the caller passes it to AtualizaNotasFiscaisDeLote
        /// to update the saved notes.
        /// </summary>
        public static resultadoLote ConsultaSituacaoDeLote(EmpresaDTO empresa, LoteDeRPSDTO lote)
        {
            var certificadoService = new Infra.Security.CertificadoDigitalService();
            var cert = certificadoService.RecuperaCertificado(empresa.NumeroCertificadoNFSe);

            var pedido = new pedidoStatusLote();
            pedido.CNPJ = empresa.CnpjCpf.DesformataCnpjCpf();
            pedido.cLote = lote.NumeroProtocolo;
            pedido.versao = "1.0";
            var xml = serializer.Serialize(pedido, false);
            var signedXml = signer.SignXmlNFSeGif(xml, cert, "pedidoStatusLote");
            var soapMessage = soapBuilder.BuildEnvelopeConsultaStatusLote(signedXml);

            var urlWs = empresa.IsAmbienteDeProducaoNFSe ? empresa.UrlWebServiceNFSe : empresa.UrlWebServiceHomologacaoNFSe;
            var client = new NFSeGifClient(urlWs);
            var response = client.Post(soapMessage);

            return serializer.Deserialize<resultadoLote>(response);
        }

        public static void AtualizaNotasFiscaisDeLote(EmpresaDTO empresa, LoteDeRPSDTO lote, resultadoLote resultado)
        {
            // Saved notes are matched by access key; two notes with the same key make ToDictionary
            // throw. Returned notes whose key is not in the lote are skipped.
            var notasSalvas = lote.Notas.ToDictionary(n => n.ChaveDeAcesso);

            foreach (var notaNFSe in resultado.NFSe)
            {
                if (notasSalvas.ContainsKey(notaNFSe.chvAcessoNFSe))
                {
                    var notaSalva = notasSalvas[notaNFSe.chvAcessoNFSe];

                    // Only notes with no situation code get a verification code, built from the
                    // national note number.
                    if (notaNFSe.sit is null)
                        notaSalva.CodigoDeVerificacao = "Nota Nacional " + notaNFSe.numeroNotaNacional;
                }
            }
        }

        public static List<MensagemDeRetornoNfeDTO> ConsultaErrosDeLote(EmpresaDTO empresa, LoteDeRPSDTO lote)
        {
            var certificadoService = new Infra.Security.CertificadoDigitalService();
            var cert = certificadoService.RecuperaCertificado(empresa.NumeroCertificadoNFSe);

            var pedido = new pedidoStatusLote();
            pedido.CNPJ = empresa.CnpjCpf.DesformataCnpjCpf();
            pedido.cLote = lote.NumeroProtocolo;
            pedido.versao = "1.0";
            // Unlike ConsultaSituacaoDeLote, this request sets a situation filter of "100".
            pedido.sit = "100";
            var xml = serializer.Serialize(pedido, false);
            var signedXml = signer.SignXmlNFSeGif(xml, cert, "pedidoStatusLote");
            var soapMessage = soapBuilder.BuildEnvelopeConsultaStatusLote(signedXml);

            var urlWs = empresa.IsAmbienteDeProducaoNFSe ? empresa.UrlWebServiceNFSe : empresa.UrlWebServiceHomologacaoNFSe;
            var client = new NFSeGifClient(urlWs);
            var response = client.Post(soapMessage);
            var resultado = serializer.Deserialize<resultadoLote>(response);

            // Returns null, not an empty list, when every returned note has situation "100" or no
            // notes are returned, since Any is false on an empty sequence.
            if (!resultado.NFSe.Any(n => n.sit != "100")) return null;

            var erros = new List<MensagemDeRetornoNfeDTO>();
            foreach (var notaNFSe in resultado.NFSe)
            {
                // Only notes with situation "200" add messages, one per reason. If notes have
                // other non-100 codes, the result can still be an empty list.
                if (notaNFSe.sit == "200")
                {
                    foreach (var m in notaNFSe.motivos)
                    {
                        var erro = new MensagemDeRetornoNfeDTO();
                        erro.Mensagem = m;
                        erros.Add(erro);
                    }
                }
            }

            return erros;
        }

        public static void CancelaNota(EmpresaDTO empresa, NotaFiscalDeServicosDTO nota)
        {
            var certificadoService = new Infra.Security.CertificadoDigitalService();
            var cert = certificadoService.RecuperaCertificado(empresa.NumeroCertificadoNFSe);

            var pedido = new pedCancelaNFSe();
            pedido.CNPJ = empresa.CnpjCpf.DesformataCnpjCpf();
            pedido.chvAcessoNFSe = nota.ChaveDeAcesso;
            pedido.versao = "1.0";
            // The cancellation reason is fixed at "2" for every note.
            pedido.motivo = "2";
            var xml = serializer.Serialize(pedido, false);
            var signedXml = signer.SignXmlNFSeGif(xml, cert, "pedCancelaNFSe");
            var soapMessage = soapBuilder.BuildEnvelopeCancelamentoDeNota(signedXml);

            var urlWs = empresa.IsAmbienteDeProducaoNFSe ? empresa.UrlWebServiceNFSe : empresa.UrlWebServiceHomologacaoNFSe;
            var client = new NFSeGifClient(urlWs);
            var response = client.Post(soapMessage);
            var cancelamento = serializer.Deserialize<resCancelaNFSe>(response);

            // Like EnviaLote, a reply of "200" throws with the service's reason; any other code
            // counts as success.
            if (cancelamento.sit == "200") throw new System.Exception(cancelamento.mot);
        }

        public static string ObtemNotaEmPdf(EmpresaDTO empresa, int numeroDaNota, string serie)
        {
            var certificadoService = new Infra.Security.CertificadoDigitalService();
            var cert = certificadoService.RecuperaCertificado(empresa.NumeroCertificadoNFSe);

            var pedido = new pedidoNFSePDF();
            pedido.CNPJ = empresa.CnpjCpf.DesformataCnpjCpf();
            // The initial and final numbers are the same, so the requested range covers just this
            // one note of the given series.
            pedido.notaInicial = numeroDaNota.ToString();
            pedido.notaFinal = numeroDaNota.ToString();
            pedido.serieNotaFiscal = serie;
            pedido.versao = "1.0";
            var xml = serializer.Serialize(pedido, false);
            var signedXml = signer.SignXmlNFSeGif(xml, cert, "pedidoNFSePDF");
            var soapMessage = soapBuilder.BuildEnvelopeObtencaoDeNotasEmPdf(signedXml);

            var urlWs = empresa.IsAmbienteDeProducaoNFSe ? empresa.UrlWebServiceNFSe : empresa.UrlWebServiceHomologacaoNFSe;
            var client = new NFSeGifClient(urlWs);
            var response = client.Post(soapMessage);
            var notaSerializada = serializer.Deserialize<resPedidoLoteNFSePDF>(response);

            // Here only "100" counts as success. Any other code throws with the service's reason,
            // and otherwise the PDF content field is returned as the service sent it.
            if (notaSerializada.sit != "100") throw new System.Exception(notaSerializada.mot);

            return notaSerializada.NFSePDF;
        }
    }
}
