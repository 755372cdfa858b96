/*
 * Static, process-wide settings that any code can read or replace at runtime. They hold a call
 * timeout and the base addresses of three municipal NFS-e web services. They also hold the
 * national Sefin and Emissor services, each with a separate restricted-production address.
 */
using System;

namespace Presentation.Infra.Context
{
    public static class Context
    {
        public static TimeSpan TimeOut { get; set; } = TimeSpan.FromSeconds(60);

        public static string UrlNFSeCuritiba { get; set; } = "https://isscuritiba.curitiba.pr.gov.br/Iss.NfseWebService/nfsews.asmx";
        public static string UrlNFSeAlmiranteTamandare { get; set; } = "https://e-gov.betha.com.br/e-nota-contribuinte-ws/nfseWS";
        public static string UrlNFSeContenda { get; set; } = "https://contenda.oxy.elotech.com.br/iss-ws/nfseService";
        public static string UrlSefinNacional { get; set; } = "https://sefin.nfse.gov.br/sefinnacional/";
        public static string UrlSefinNacionalHomologacao { get; set; } = "https://sefin.producaorestrita.nfse.gov.br/SefinNacional/";
        public static string UrlEmissorNacional { get; set; } = "https://www.nfse.gov.br/EmissorNacional/";
        public static string UrlEmissorNacionalHomologacao { get; set; } = "https://www.producaorestrita.nfse.gov.br/EmissorNacional/";
    }
}
