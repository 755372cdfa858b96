/*
 * Declares a SOAP contract with three operations (sending an RPS batch, querying a batch and
 * cancelling an NFS-e) and a client for it. The client forwards each call unchanged to the channel
 * that ClientBase builds from the binding and address given to its constructor.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace WebserviceClients.NFSeContenda
{
    [ServiceContract(Namespace = "http://shad.elotech.com.br/schemas/iss/nfse_v2_03.xsd")]
    [XmlSerializerFormat]
    public interface INFSeContenda
    {
        /// <summary>
        /// An empty Action makes the request carry an empty SOAPAction. ReplyAction "*" accepts the
        /// reply whatever action it declares. The same applies to the two operations below.
        /// </summary>
        [OperationContract(Action = "", ReplyAction = "*")]
        EnviarLoteRpsResposta EnviarLoteRps(EnviarLoteRpsEnvio EnviarLoteRpsEnvio);

        [OperationContract(Action = "", ReplyAction = "*")]
        ConsultarLoteRpsResposta ConsultarLoteRps(ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio);

        [OperationContract(Action = "", ReplyAction = "*")]
        CancelarNfseResposta CancelarNfse(CancelarNfseEnvio CancelarNfseEnvio);
    }

    public class NFSeContendaClient : ClientBase<INFSeContenda>, INFSeContenda
    {
        /// <summary>
        /// Services.GetNFSeContenda supplies both arguments, taking them from the same configured
        /// URL.
        /// </summary>
        public NFSeContendaClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public EnviarLoteRpsResposta EnviarLoteRps(EnviarLoteRpsEnvio EnviarLoteRpsEnvio)
        {
            // Each call blocks until the reply is deserialized. Faults and timeouts surface as
            // exceptions from the channel.
            return Channel.EnviarLoteRps(EnviarLoteRpsEnvio);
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
