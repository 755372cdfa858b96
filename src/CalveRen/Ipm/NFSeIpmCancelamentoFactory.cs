/*
 * Builds the cancellation request for an issued note: the note number with status "C" and the
 * justification as the observation, plus the provider's city code and digits-only CNPJ.
 */
using DataTransfer.DTO;
using static CalveRen.Ipm.NFSeIpmCancelamento;
using Infra.TypeExtension;

namespace CalveRen.Ipm
{
    public class NFSeIpmCancelamentoFactory
    {
        public nfse CriaCancelamento(EmpresaDTO empresa, NotaFiscalDeServicosDTO nota, string justificativa)
        {
            // The city here is the TOM code of the company's head office, converted with ToInt,
            // not the IBGE code.
            var cancelamento = new nfse
            {
                nf = new nf
                {
                    numero = nota.NumeroDaNota.ToString(),
                    situacao = "C",
                    observacao = justificativa
                },
                prestador = new prestador
                {
                    cidade = empresa.EnderecoDaSede.CodigoTomDoMunicipio.ToInt(),
                    cpfcnpj = empresa.CnpjApenasNumeros
                }
            };

            return cancelamento;
        }
    }
}
