/*
 * Declares the SOAP contract for four operations (receiving an RPS batch, checking a batch's
 * status, fetching a batch's NFS-e and cancelling an NFS-e) and a client that hands each call
 * straight to the channel ClientBase creates. Unlike the NFSeContenda contract, each operation
 * sends its own non-empty SOAPAction, formed from the contract namespace followed by the operation
 * name. Replies are accepted whatever action they declare.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace WebserviceClients.NFSeCuritiba
{
    [ServiceContract(Namespace = "http://www.e-governeapps2.com.br/")]
    [XmlSerializerFormat]
    public interface INFSeCuritiba
    {
        /// <summary>
        /// The Action strings are sent verbatim as SOAPAction headers, so renaming a method here
        /// leaves the header unchanged.
        /// </summary>
        [OperationContract(Action = "http://www.e-governeapps2.com.br/RecepcionarLoteRps", ReplyAction = "*")]
        EnviarLoteRpsResposta RecepcionarLoteRps(EnviarLoteRpsEnvio EnviarLoteRpsEnvio);

        [OperationContract(Action = "http://www.e-governeapps2.com.br/ConsultarSituacaoLoteRps", ReplyAction = "*")]
        ConsultarSituacaoLoteRpsResposta ConsultarSituacaoLoteRps(ConsultarSituacaoLoteRpsEnvio ConsultarSituacaoLoteRpsEnvio);

        [OperationContract(Action = "http://www.e-governeapps2.com.br/ConsultarLoteRps", ReplyAction = "*")]
        ConsultarLoteRpsResposta ConsultarLoteRps(ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio);

        [OperationContract(Action = "http://www.e-governeapps2.com.br/CancelarNfse", ReplyAction = "*")]
        CancelarNfseResposta CancelarNfse(CancelarNfseEnvio CancelarNfseEnvio);
    }

    public class NFSeCuritibaClient : ClientBase<INFSeCuritiba>, INFSeCuritiba
    {
        /// <summary>
        /// Services.GetNFSeCuritiba passes a binding and address built from the same configured
        /// URL.
        /// </summary>
        public NFSeCuritibaClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// The method is named RecepcionarLoteRps while its request type is EnviarLoteRpsEnvio; the
        /// call passes through unchanged.
        /// </summary>
        public EnviarLoteRpsResposta RecepcionarLoteRps(EnviarLoteRpsEnvio EnviarLoteRpsEnvio)
        {
            return Channel.RecepcionarLoteRps(EnviarLoteRpsEnvio);
        }

        public ConsultarSituacaoLoteRpsResposta ConsultarSituacaoLoteRps(ConsultarSituacaoLoteRpsEnvio ConsultarSituacaoLoteRpsEnvio)
        {
            return Channel.ConsultarSituacaoLoteRps(ConsultarSituacaoLoteRpsEnvio);
        }

        public ConsultarLoteRpsResposta ConsultarLoteRps(ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio)
        {
            return Channel.ConsultarLoteRps(ConsultarLoteRpsEnvio);
        }

        public CancelarNfseResposta CancelarNfse(CancelarNfseEnvio CancelarNfseEnvio)
        {
            return Channel.CancelarNfse(CancelarNfseEnvio);
        }
    }
}
