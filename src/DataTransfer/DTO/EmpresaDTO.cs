/*
 * Company settings for NFS-e issuing: identity, headquarters address, tax flags, environment flag,
 * web-service password and URLs.
 */
using Infra.TypeExtension;

namespace DataTransfer.DTO
{
    public class EmpresaDTO
    {
        public string Nome { get; set; }
        public string RazaoSocial { get; set; }
        public string Cnpj { get; set; }
        /// <summary>
        /// Recomputed on every read, from Cnpj only. CnpjCpf is a separate property and does not
        /// feed it.
        /// </summary>
        public string CnpjApenasNumeros => Cnpj.RemoveNonNumericChars();
        public string CnpjCpf { get; set; }
        public string Email { get; set; }
        public string Telefone { get; set; }
        public EnderecoDTO EnderecoDaSede { get; set; }
        public bool IsOptanteSimplesNacional { get; set; }
        public bool IsPossuiIncentivoFiscalMunicipio { get; set; }
        public bool IsAmbienteDeProducaoNFSe { get; set; }
        public string NumeroCertificadoNFSe { get; set; }
        public string SenhaWebServiceNFSe { get; set; }
        public string UrlWebServiceNFSe { get; set; }
        public string UrlWebServiceHomologacaoNFSe { get; set; }
    }
}
