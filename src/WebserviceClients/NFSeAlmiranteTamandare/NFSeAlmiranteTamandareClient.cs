/*
 * WCF client for a SOAP service with two operations, lot reception and cancellation. Each
 * operation takes a header XML string and a data XML string and returns a string. The interface
 * describes the wire call. The client class unpacks the two strings from a request object and
 * wraps the reply in a response object. The binding and address are passed in by the caller.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace WebserviceClients.NFSeAlmiranteTamandare
{
    /// <summary>
    /// The XmlSerializerFormat attribute makes XmlSerializer, not DataContractSerializer, build the
    /// message body.
    /// </summary>
    [ServiceContract(Namespace = "http://www.betha.com.br/e-nota-contribuinte-ws")]
    [XmlSerializerFormat]
    public interface INFSeAlmiranteTamandare
    {
        /// <summary>
        /// Action "" sends an empty SOAPAction, and ReplyAction "*" accepts a reply with any
        /// action.
        /// </summary>
        [OperationContract(Action = "", ReplyAction = "*")]
        [return: MessageParameter(Name = "return")]
        string RecepcionarLoteRpsSincrono(string nfseCabecMsg, string nfseDadosMsg);

        [OperationContract(Action = "", ReplyAction = "*")]
        [return: MessageParameter(Name = "return")]
        string CancelarNfse(string nfseCabecMsg, string nfseDadosMsg);
    }

    public class NFSeAlmiranteTamandareClient : ClientBase<INFSeAlmiranteTamandare>
    {
        public NFSeAlmiranteTamandareClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public RecepcionarLoteRpsSincronoResponse RecepcionarLoteRpsSincrono(RecepcionarLoteRpsSincrono request)
        {
            // Channel is the proxy that ClientBase creates from the binding and address; a null
            // request throws before any call is made.
            return new RecepcionarLoteRpsSincronoResponse { @return = Channel.RecepcionarLoteRpsSincrono(request.nfseCabecMsg, request.nfseDadosMsg) };
        }

        public CancelarNfseResponse CancelarNfse(CancelarNfse request)
        {
            return new CancelarNfseResponse { @return = Channel.CancelarNfse(request.nfseCabecMsg, request.nfseDadosMsg) };
        }
    }

    public class RecepcionarLoteRpsSincronoRequest
    {
        public RecepcionarLoteRpsSincrono RecepcionarLoteRpsSincrono { get; set; }
    }

    public class RecepcionarLoteRpsSincrono
    {
        public string nfseCabecMsg { get; set; }
        public string nfseDadosMsg { get; set; }
    }

    public class RecepcionarLoteRpsSincronoResponse
    {
        /// <summary>
        /// The @ prefix lets the keyword return be used as the property name, matching the reply
        /// element name.
        /// </summary>
        public string @return { get; set; }
    }

    public class CancelarNfseRequest
    {
        public CancelarNfse CancelarNfse { get; set; }
    }

    public class CancelarNfse
    {
        public string nfseCabecMsg { get; set; }
        public string nfseDadosMsg { get; set; }
    }

    public class CancelarNfseResponse
    {
        public string @return { get; set; }
    }
}
