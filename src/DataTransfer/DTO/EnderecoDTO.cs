/*
 * Plain data holder for an address with municipality codes, state and state registration; every
 * member is a settable string except a computed digits-only view of the registration.
 */
using Infra.TypeExtension;

namespace DataTransfer.DTO
{
    public class EnderecoDTO
    {
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Cep { get; set; }
        public string CodigoIbgeDoMunicipio { get; set; }
        public string CodigoTomDoMunicipio { get; set; }
        public string NomeDoMunicipio { get; set; }
        public string SiglaDoEstado { get; set; }
        public string InscricaoEstadual { get; set; }
        /// <summary>
        /// Recomputed on every read, so it follows later changes to InscricaoEstadual.
        /// </summary>
        public string InscricaoEstadualApenasNumeros => InscricaoEstadual.RemoveNonNumericChars();
    }
}
