/*
 * Builds the Ipm send request for a service note, filling each field as preformatted text or an
 * integer taken from the note and its issuing company. Retained taxes are looked up once by exact
 * name and written into the nf block, and an absent tax is written as "0.00". The whole note
 * becomes a single service item. The payment block is either one-time or a single installment,
 * depending on how the due date compares with the issue date. No state is kept between calls.
 */
using System;
using System.Linq;
using DataTransfer.DTO;
using Infra.TypeExtension;
using static CalveRen.Ipm.NFSeIpmEnvio;

namespace CalveRen.Ipm
{
    public class NFSeIpmEnvioFactory
    {
        /// <summary>
        /// Requires nota.NumeroDoRPS and nota.DataDeVencimento to have values, because both are
        /// read with .Value and throw InvalidOperationException when null; nota.Impostos and
        /// empresa.EnderecoDaSede are dereferenced without checks.
        /// </summary>
        public nfse CriaNFSe(EmpresaDTO empresa, NotaFiscalDeServicosDTO nota)
        {
            // Name matching is exact and case-sensitive. If a name appears twice, only the first
            // entry is used; a missing name yields null, which the ?? 0 below turns into zero.
            var impostoDeServicoDaEmpresa = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "ISS");
            var impostoDeRetencaoPisDaEmpresa = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "PIS");
            var impostoDeRetencaoCofinsDaEmpresa = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "COFINS");
            var impostoDeRetencaoIrpjDaEmpresa = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "IRPJ");
            var impostoDeRetencaoCsllDaEmpresa = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "CSLL");
            var impostoDeRetencaoInssDaEmpresa = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "INSS");

            // Amounts use the "0.00" format with the current culture, so 1234.5 becomes "1234.50"
            // or "1234,50" depending on that culture. The RPS time comes from the clock when this
            // runs, not from the note.
            var nfse = new nfse
            {
                nfse_teste = 0,
                rps = new Rps
                {
                    data_emissao_recibo_provisorio = nota.DataDeEmissao.ToString("dd/MM/yyyy"),
                    hora_emissao_recibo_provisorio = DateTime.Now.ToString("HH:mm:ss"),
                    nro_recibo_provisorio = nota.NumeroDoRPS.Value,
                    serie_recibo_provisorio = 1
                },
                nf = new NF
                {
                    data_fato_gerador = nota.DataDeEmissao.ToString("dd/MM/yyyy"),
                    valor_cofins = (impostoDeRetencaoCofinsDaEmpresa?.ValorRetido ?? 0).ToString("0.00"),
                    valor_contribuicao_social = (impostoDeRetencaoCsllDaEmpresa?.ValorRetido ?? 0).ToString("0.00"),
                    valor_inss = (impostoDeRetencaoInssDaEmpresa?.ValorRetido ?? 0).ToString("0.00"),
                    valor_ir = (impostoDeRetencaoIrpjDaEmpresa?.ValorRetido ?? 0).ToString("0.00"),
                    valor_pis = (impostoDeRetencaoPisDaEmpresa?.ValorRetido ?? 0).ToString("0.00"),
                    valor_desconto = nota.ValorDescontoCondicionado.ToString("0.00"),
                    valor_total = nota.ValorTotalDosServicos.ToString("0.00"),
                },
                prestador = new Prestador
                {
                    cidade = empresa.EnderecoDaSede.CodigoTomDoMunicipio.ToInt(),
                    cpfcnpj = empresa.CnpjApenasNumeros
                },
                tomador = new Tomador
                {
                    bairro = nota.BairroDoCliente,
                    cep = nota.CepDoCliente.RemoveNonNumericChars(),
                    cidade = nota.CodigoTomDoMunicipioDoCliente.ToInt(),
                    complemento = nota.ComplementoDoEnderecoDoCliente,
                    cpfcnpj = nota.CnpjDoClienteApenasNumeros,
                    endereco_informado = "1",
                    ie = nota.InscricaoEstadualDoCliente,
                    logradouro = nota.EnderecoDoCliente.Truncate(70),
                    nome_razao_social = nota.NomeDoCliente,
                    numero_residencia = nota.NumeroDoEnderecoDoCliente.Truncate(8),
                    tipo = nota.ClientePessoaJuridica ? "J" : "F"
                },
                itens = new System.Collections.Generic.List<lista>
                {
                    new lista
                    {
                        // The deduction sent here combines the unconditional discount with
                        // ValorDeducoes, while the conditional discount goes in nf.valor_desconto
                        // instead. Example: a total of 1000.00, an unconditional discount of 50.00
                        // and deductions of 100.00 give valor_deducao "150.00" and
                        // valor_tributavel "850.00". tributa_municipio_prestador is "1" only when
                        // the IBGE code of the city where the service is provided equals the head
                        // office's.
                        aliquota_item_lista_servico = (impostoDeServicoDaEmpresa?.Aliquota ?? 0).ToString("0.00"),
                        codigo_item_lista_servico = nota.CodigoDoServicoISS.RemoveNonNumericChars().ToInt(),
                        codigo_local_prestacao_servico = nota.CodigoTomDoMunicipioDePrestacao.ToInt(),
                        descritivo = nota.DiscriminacaoDosServicos,
                        situacao_tributaria = nota.NaturezaTributacaoMunicipal ?? 0,
                        tributa_municipio_prestador = nota.CodigoDoIbgeDoMunicipioDePrestacao == empresa.EnderecoDaSede.CodigoIbgeDoMunicipio ? "1" : "0",
                        valor_deducao = (nota.ValorDescontoIncondicionado + nota.ValorDeducoes).ToString("0.00"),
                        valor_issrf = (impostoDeServicoDaEmpresa?.ValorRetido ?? 0).ToString("0.00"),
                        valor_tributavel = (nota.ValorTotalDosServicos - nota.ValorDescontoIncondicionado - nota.ValorDeducoes).ToString("0.00")
                    }
                },
                forma_pagamento = new FormaPagamento
                {
                    tipo_pagamento = nota.DataDeVencimento.Value == nota.DataDeEmissao ? 1 : 2,
                    parcelas = nota.DataDeVencimento.Value == nota.DataDeEmissao ? null : new System.Collections.Generic.List<parcela>
                    {
                        new parcela
                        {
                            // The installment list exists only when the due date and the issue
                            // date differ. The comparison is full DateTime equality, so a
                            // different time of day also produces tipo 2, with this one
                            // installment carrying the whole net value.
                            data_vencimento = nota.DataDeVencimento.Value.ToString("dd/MM/yyyy"),
                            numero = 1,
                            valor = nota.ValorTotalLiquido.ToString("0.00"),
                        }
                    }
                }
            };
            return nfse;
        }
    }
}
