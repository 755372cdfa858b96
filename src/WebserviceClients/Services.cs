/*
 * Builds clients for the three services. Each factory reads an endpoint URL from Context, derives
 * a BasicHttpBinding from that same URL and attaches the caller's certificate before returning the
 * client. Clients are returned unopened and open on first call; the caller is left to close or
 * abort them.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using Presentation.Infra.Context;
using WebserviceClients.NFSeAlmiranteTamandare;
using WebserviceClients.NFSeContenda;
using WebserviceClients.NFSeCuritiba;

namespace WebserviceClients
{
    public static class Services
    {
        public static NFSeCuritibaClient GetNFSeCuritiba(X509Certificate2 certificado)
        {
            var client = new NFSeCuritibaClient(binding(Context.UrlNFSeCuritiba), new EndpointAddress(Context.UrlNFSeCuritiba));
            // The certificate is attached even when the URL is http, where the binding requests no
            // client credential.
            client.ClientCredentials.ClientCertificate.Certificate = certificado;
            return client;
        }

        public static NFSeAlmiranteTamandareClient GetNFSeAlmiranteTamandare(X509Certificate2 certificado)
        {
            var client = new NFSeAlmiranteTamandareClient(binding(Context.UrlNFSeAlmiranteTamandare), new EndpointAddress(Context.UrlNFSeAlmiranteTamandare));
            client.ClientCredentials.ClientCertificate.Certificate = certificado;
            return client;
        }

        public static NFSeContendaClient GetNFSeContenda(X509Certificate2 certificado)
        {
            var client = new NFSeContendaClient(binding(Context.UrlNFSeContenda), new EndpointAddress(Context.UrlNFSeContenda));
            client.ClientCredentials.ClientCertificate.Certificate = certificado;
            return client;
        }

        // Transport security with the client certificate for https addresses, none for http.
        private static BasicHttpBinding binding(string url)
        {
            // The check ignores case, so a URL starting with HTTPS: also gets Transport security;
            // any other scheme gets None.
            var https = url.StartsWith("https:", StringComparison.OrdinalIgnoreCase);
            // Raising MaxReceivedMessageSize from its default of 65,536 bytes lets large replies
            // through. Context.TimeOut bounds sending and receiving alike.
            var binding = new BasicHttpBinding(https ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None)
            {
                MaxReceivedMessageSize = int.MaxValue,
                SendTimeout = Context.TimeOut,
                ReceiveTimeout = Context.TimeOut
            };
            // The certificate credential type applies only under Transport mode, so it is set only
            // for https.
            if (https)
                binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
            return binding;
        }
    }
}
