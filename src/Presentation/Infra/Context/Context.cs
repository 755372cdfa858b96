using System;

namespace Presentation.Infra.Context
{
    public static class Context
    {
        public static TimeSpan TimeOut { get; set; } = TimeSpan.FromSeconds(60);

        public static string UrlNFSeCuritiba { get; set; } = "https://isscuritiba.curitiba.pr.gov.br/Iss.NfseWebService/nfsews.asmx";
        public static string UrlNFSeAlmiranteTamandare { get; set; } = "https://e-gov.betha.com.br/e-nota-contribuinte-ws/nfseWS";
        public static string UrlNFSeContenda { get; set; } = "https://contenda.oxy.elotech.com.br/iss-ws/nfseService";
    }
}
