/*
 * Fills a cancellation request from company and note data; NFSeIpmService.CancelaNota serializes
 * the result to a file and posts it to the municipal service.
 */
using DataTransfer.DTO;
using Infra.TypeExtension;

namespace CalveRen.Ipm
{
    public class NFSeIpmCancelamentoBuilder
    {
        public NFSeIpmCancelamento.nfse BuildCancelamento(EmpresaDTO empresa, NotaFiscalDeServicosDTO nota, string justificativa)
        {
            // situacao is fixed to "C" for every request, observacao carries the justification
            // text unchanged, cidade is the municipality code converted by ToInt, and cpfcnpj
            // passes through DesformataCnpjCpf.
            var nfse = new NFSeIpmCancelamento.nfse()
            {
                nf = new NFSeIpmCancelamento.nf()
                {
                    numero = nota.NumeroDaNota.ToString(),
                    situacao = "C",
                    observacao = justificativa
                },
                prestador = new NFSeIpmCancelamento.prestador()
                {
                    cidade = empresa.EnderecoDaSede.CodigoTomDoMunicipio.ToInt(),
                    cpfcnpj = empresa.CnpjCpf.DesformataCnpjCpf()
                }
            };
            return nfse;
        }
    }
}
