/*
 * Builds one RPS service declaration object graph from a company and a service invoice, in a
 * single call that keeps no state between calls. It looks up the invoice's tax entries by name and
 * maps their withheld amounts into the values block. Each optional amount's Specified flag is set
 * only when that amount is positive, so zero amounts are marked as absent. Taxes whose names are
 * outside the known tax-name list are summed into other retentions. The taker is identified by
 * CNPJ or CPF according to the legal-person flag, and the finished object is returned to the
 * caller.
 */
using System;
using System.Linq;
using Constants;
using Constants.VO;
using DataTransfer.DTO;
using MelvaRo.Sonner.nfse;
using Infra.TypeExtension;

namespace CalveRen.Sonner
{
    /// <summary>
    /// Holds no fields, so one instance can build any number of declarations.
    /// </summary>
    public class DeclaracaoPrestacaoServicoSonnerBuilder
    {
        /// <summary>
        /// Reads nota.Impostos directly, so a null tax list throws here. The empresa argument only
        /// drives IncentivoFiscal: 1 when the company has a municipal incentive, otherwise 2.
        /// OptanteSimplesNacional is 1 only for the exact string "Sim", and a null regime becomes
        /// 0.
        /// </summary>
        public tcDeclaracaoPrestacaoServico BuildRps(EmpresaDTO empresa, NotaFiscalDeServicosDTO nota, string codigoIbgeDoMunicipio)
        {
            // FirstOrDefault keeps the first entry per name, so a second ISS entry is ignored, and
            // a missing one gives null, which the later ?? 0m turns into zero. ValorIss and
            // Aliquota come from the amount due and the rate, and Aliquota is flagged whenever an
            // ISS entry exists. Retention comes from ValorRetido: 15.00 retained gives IssRetido
            // 1, ResponsavelRetencao 1 and flag true, while 0 retained gives 2, 0 and flag false.
            var issDevido = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "ISS");
            // PIS, COFINS, IRPJ, CSLL and INSS contribute only their retained amount, and IRPJ
            // fills ValorIr.
            var pis = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "PIS");
            var cofins = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "COFINS");
            var irpj = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "IRPJ");
            var csll = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "CSLL");
            var inss = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "INSS");
            // A deferred query that runs when Sum enumerates it. For example, two other taxes
            // retaining 3.00 and 2.00 give OutrasRetencoes 5.00, and that value has no Specified
            // flag.
            var outrosImpostos = nota.Impostos.Where(i => !Constants.Constants.NomeDeImposto.Nomes.Contains(i.NomeDoImposto));
            // Id is "rps" followed by the RPS number, so 57 becomes "rps57", and Numero holds the
            // same number as text. A blank or whitespace series becomes "NFSe", and Competencia
            // reuses the issue date. Discriminacao joins the service description and the
            // tax-burden text with no separator. MunicipioIncidencia takes the provision
            // municipality only for three exigibility codes and is otherwise 0 and unflagged.
            // Contato is left null when the customer email is null, and the customer municipality
            // is always flagged as specified.
            var declaracao = new tcDeclaracaoPrestacaoServico
            {
                InfDeclaracaoPrestacaoServico = new tcInfDeclaracaoPrestacaoServico
                {
                    Id = $"rps{nota.NumeroDoRPS}",
                    Rps = new tcInfRps
                    {
                        IdentificacaoRps = new tcIdentificacaoRps
                        {
                            Numero = $"{nota.NumeroDoRPS}",
                            Serie = string.IsNullOrWhiteSpace(nota.Serie) ? "NFSe" : nota.Serie,
                            Tipo = 1 //Recibo Provisório de Serviços
                        },
                        DataEmissao = nota.DataDeEmissao,
                        Status = 1 //Normal
                    },
                    Competencia = nota.DataDeEmissao,
                    Servico = new tcDadosServico()
                    {
                        Valores = new tcValoresDeclaracaoServico
                        {
                            ValorServicos = nota.ValorTotalDosServicos,
                            ValorDeducoes = nota.ValorDeducoes,
                            ValorDeducoesSpecified = nota.ValorDeducoes > 0,
                            ValorPis = pis?.ValorRetido ?? 0m,
                            ValorPisSpecified = (pis?.ValorRetido ?? 0m) > 0,
                            ValorCofins = cofins?.ValorRetido ?? 0m,
                            ValorCofinsSpecified = (cofins?.ValorRetido ?? 0m) > 0,
                            ValorInss = inss?.ValorRetido ?? 0m,
                            ValorInssSpecified = (inss?.ValorRetido ?? 0m) > 0,
                            ValorIr = irpj?.ValorRetido ?? 0m,
                            ValorIrSpecified = (irpj?.ValorRetido ?? 0m) > 0,
                            ValorCsll = csll?.ValorRetido ?? 0m,
                            ValorCsllSpecified = (csll?.ValorRetido ?? 0m) > 0,
                            OutrasRetencoes = outrosImpostos.Sum(i => i.ValorRetido),
                            ValorIss = issDevido?.ValorDevido ?? 0m,
                            Aliquota = issDevido?.Aliquota ?? 0m,
                            AliquotaSpecified = issDevido != null,
                            DescontoIncondicionado = nota.ValorDescontoIncondicionado,
                            DescontoIncondicionadoSpecified = nota.ValorDescontoIncondicionado > 0,
                            DescontoCondicionado = nota.ValorDescontoCondicionado,
                            DescontoCondicionadoSpecified = nota.ValorDescontoCondicionado > 0
                        },
                        IssRetido = (issDevido?.ValorRetido ?? 0m) > 0 ? (sbyte)1 : (sbyte)2,
                        ResponsavelRetencao = (sbyte)((issDevido?.ValorRetido ?? 0m) > 0 ? 1 : 0),
                        ResponsavelRetencaoSpecified = (issDevido?.ValorRetido ?? 0m) > 0,
                        Discriminacao = nota.DiscriminacaoDosServicos + nota.TextoCargaTributaria,
                        CodigoMunicipio = nota.CodigoDoIbgeDoMunicipioDePrestacao.ToInt(),
                        ExigibilidadeISS = (sbyte)nota.NaturezaTributacaoMunicipal,
                        MunicipioIncidencia = nota.NaturezaTributacaoMunicipal == NaturezaTributacaoMunicipalVO.ElotechExigivel.Codigo || nota.NaturezaTributacaoMunicipal == NaturezaTributacaoMunicipalVO.ElotechSuspensaDecisaoJudicial.Codigo || nota.NaturezaTributacaoMunicipal == NaturezaTributacaoMunicipalVO.ElotechSuspensaProcessoAdm.Codigo ? nota.CodigoDoIbgeDoMunicipioDePrestacao.ToInt() : 0,
                        MunicipioIncidenciaSpecified = nota.NaturezaTributacaoMunicipal == NaturezaTributacaoMunicipalVO.ElotechExigivel.Codigo || nota.NaturezaTributacaoMunicipal == NaturezaTributacaoMunicipalVO.ElotechSuspensaDecisaoJudicial.Codigo || nota.NaturezaTributacaoMunicipal == NaturezaTributacaoMunicipalVO.ElotechSuspensaProcessoAdm.Codigo,
                        ItemListaServico = nota.CodigoDoServicoISS,
                        CodigoCnaeSpecified = false
                    },
                    Prestador = new tcIdentificacaoPrestador
                    {
                        CpfCnpj = new tcCpfCnpj
                        {
                            Item = nota.CnpjDaEmpresa.DesformataCnpjCpf(),
                            ItemElementName = ItemChoiceType.Cnpj
                        },
                        InscricaoMunicipal = nota.InscricaoMunicipalDaEmpresaApenasNumeros
                    },
                    Tomador = new tcDadosTomador
                    {
                        IdentificacaoTomador = new tcIdentificacaoTomador
                        {
                            CpfCnpj = new tcCpfCnpj
                            {
                                Item = nota.ClientePessoaJuridica ? nota.CnpjCpfDoCliente.DesformataCnpjCpf() : nota.CpfDoCliente.DesformataCnpjCpf(),
                                ItemElementName = nota.ClientePessoaJuridica ? ItemChoiceType.Cnpj : ItemChoiceType.Cpf
                            },
                            InscricaoMunicipal = nota.InscricaoMunicipalDoClienteApenasNumeros
                        },
                        Contato = nota.EmailDoCliente == null ? null : new tcContato()
                        {
                            Email = nota.EmailDoCliente
                        },
                        RazaoSocial = nota.NomeDoCliente,
                        Endereco = new tcEndereco
                        {
                            Endereco = nota.EnderecoDoCliente,
                            Numero = nota.NumeroDoEnderecoDoCliente,
                            Complemento = nota.ComplementoDoEnderecoDoCliente,
                            Bairro = nota.BairroDoCliente,
                            CodigoMunicipio = nota.CodigoDoIbgeDoMunicipioDoCliente.ToInt(),
                            CodigoMunicipioSpecified = true,
                            Uf = nota.EstadoDoCliente,
                            Cep = nota.CepDoCliente
                        }
                    },
                    RegimeEspecialTributacao = (sbyte)(nota.IdRegimeTributacaoMunicipal ?? 0),
                    IncentivoFiscal = (sbyte)(empresa.IsPossuiIncentivoFiscalMunicipio ? 1 : 2),
                    OptanteSimplesNacional = (sbyte)(nota.OptanteSimplesNacional == "Sim" ? 1 : 2)
                }
            };

            // Returns the declaration as built, with no validation of the mapped values.
            return declaracao;
        }
    }
}
