/*
 * Wraps an XML payload in a SOAP envelope for one of four service operations. Each public method
 * only supplies the operation name, and buildEnvelope wraps arg0 in an element of that name inside
 * the body.
 */
using System.Security;

namespace CalveRen.Gif
{
    public class NFSeGifSoapBuilder
    {
        public string BuildEnvelopeEnvioLote(string xml)
        {
            return buildEnvelope("enviarLoteNotas", xml);
        }

        public string BuildEnvelopeConsultaStatusLote(string xml)
        {
            return buildEnvelope("consultarStatusLote", xml);
        }

        public string BuildEnvelopeCancelamentoDeNota(string xml)
        {
            return buildEnvelope("cancelarNota", xml);
        }

        public string BuildEnvelopeObtencaoDeNotasEmPdf(string xml)
        {
            return buildEnvelope("obterNotasEmPDF", xml);
        }

        // The signed XML goes escaped in arg0, so that it reaches the service as it was signed.
        private static string buildEnvelope(string operacao, string xml)
        {
            // Escape turns markup characters into entities, so "<a>" travels as "&lt;a&gt;".
            // operacao is inserted unescaped and only receives the fixed names above.
            return "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ws=\"http://ws.pc.gif.com.br/\">"
                 + "<soapenv:Header/><soapenv:Body><ws:" + operacao + "><arg0>" + SecurityElement.Escape(xml) + "</arg0></ws:" + operacao + ">"
                 + "</soapenv:Body></soapenv:Envelope>";
        }
    }
}
