/*
 * Maps one service invoice and its issuing company onto the generated nfse declaration object for
 * a single RPS. Taxes are looked up by name in the invoice's tax list, and then every amount, flag
 * and party block is filled in one object initializer. Optional XML elements are switched on
 * through their paired Specified flags only when the value is positive. The builder does no I/O;
 * the returned object is serialized and signed by its Id afterwards.
 */
using Constants.VO;
using DataTransfer.DTO;
using Infra.TypeExtension;
using System.Linq;
using c = Constants.Constants;

namespace CalveRen.BethaSistemas
{
    /// <summary>
    /// Has no fields, so creating a fresh instance for each invoice shares no state.
    /// </summary>
    public class DeclaracaoPrestacaoServicoBuilder
    {
        /// <summary>
        /// Requires nota.Impostos to be non-null and NaturezaTributacaoMunicipal to have a value,
        /// since reading .Value on an empty Nullable throws InvalidOperationException. The returned
        /// Id, such as "rps15" for RPS number 15, is the reference the signer later uses.
        /// </summary>
        public nfse.tcDeclaracaoPrestacaoServico BuildRps(EmpresaDTO empresa, NotaFiscalDeServicosDTO nota, string codigoIbgeDoMunicipio)
        {
            // Each named tax is the first entry whose name matches exactly, and later duplicates
            // are ignored. A missing tax leaves the variable null, which the initializer turns
            // into 0 with an unset Specified flag. The IRPJ entry feeds the ValorIr field.
            var iss = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "ISS");
            var pis = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "PIS");
            var cofins = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "COFINS");
            var ir = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "IRPJ");
            var csll = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "CSLL");
            var inss = nota.Impostos.FirstOrDefault(i => i.NomeDoImposto == "INSS");
            // Every tax whose name is not in the constant name list is summed by its retained
            // amount into OutrasRetencoes; with no such tax, Sum returns 0.
            var outrosImpostos = nota.Impostos.Where(i => !c.NomeDeImposto.Nomes.Contains(i.NomeDoImposto));
            // The retained ISS amount decides three fields. With 30.00 retained, IssRetido is 1
            // and ResponsavelRetencao 1 is written. With no ISS or 0 retained, IssRetido is 2 and
            // ResponsavelRetencao is omitted.
            var issRetido = iss?.ValorRetido ?? 0;

            // Specified flags follow the XmlSerializer convention: PIS retained 12.50 gives
            // ValorPis 12.50 with its element written, while no PIS gives 0 and no element. ISS is
            // filled from the amount due, not the retained amount. A blank series falls back to
            // "NFSe". Dots are stripped from the service code, so "14.01" becomes "1401". The
            // description and tax-burden text are joined with no separator. MunicipioIncidencia is
            // the prestation municipality only for the three natures tested, and otherwise 0 and
            // omitted. A null client e-mail leaves Contato null, and a missing tax regime becomes
            // 0.
            var rps = new nfse.tcDeclaracaoPrestacaoServico
            {
                InfDeclaracaoPrestacaoServico = new nfse.tcInfDeclaracaoPrestacaoServico
                {
                    Id = $"rps{nota.NumeroDoRPS}",
                    Rps = new nfse.tcInfRps
                    {
                        IdentificacaoRps = new nfse.tcIdentificacaoRps
                        {
                            Numero = nota.NumeroDoRPS.ToString(),
                            Serie = string.IsNullOrWhiteSpace(nota.Serie) ? "NFSe" : nota.Serie,
                            Tipo = 1
                        },
                        DataEmissao = nota.DataDeEmissao,
                        Status = 1
                    },
                    Competencia = nota.DataDeEmissao,
                    Servico = new nfse.tcDadosServico
                    {
                        Valores = new nfse.tcValoresDeclaracaoServico
                        {
                            ValorServicos = nota.ValorTotalDosServicos,
                            ValorDeducoes = nota.ValorDeducoes,
                            ValorDeducoesSpecified = nota.ValorDeducoes > 0,
                            ValorPis = pis?.ValorRetido ?? 0,
                            ValorPisSpecified = (pis?.ValorRetido ?? 0) > 0,
                            ValorCofins = cofins?.ValorRetido ?? 0,
                            ValorCofinsSpecified = (cofins?.ValorRetido ?? 0) > 0,
                            ValorInss = inss?.ValorRetido ?? 0,
                            ValorInssSpecified = (inss?.ValorRetido ?? 0) > 0,
                            ValorIr = ir?.ValorRetido ?? 0,
                            ValorIrSpecified = (ir?.ValorRetido ?? 0) > 0,
                            ValorCsll = csll?.ValorRetido ?? 0,
                            ValorCsllSpecified = (csll?.ValorRetido ?? 0) > 0,
                            OutrasRetencoes = outrosImpostos.Sum(i => i.ValorRetido),
                            ValorIss = iss?.ValorDevido ?? 0m,
                            ValorIssSpecified = (iss?.ValorDevido ?? 0) > 0,
                            Aliquota = iss?.Aliquota ?? 0,
                            AliquotaSpecified = (iss?.Aliquota ?? 0) > 0,
                            DescontoIncondicionado = nota.ValorDescontoIncondicionado,
                            DescontoIncondicionadoSpecified = (nota.ValorDescontoIncondicionado > 0),
                            DescontoCondicionado = nota.ValorDescontoCondicionado,
                            DescontoCondicionadoSpecified = (nota.ValorDescontoCondicionado > 0)
                        },
                        ExigibilidadeISS = (sbyte)nota.NaturezaTributacaoMunicipal.Value,
                        IssRetido = (sbyte)(issRetido > 0 ? 1 : 2),
                        ResponsavelRetencao = (sbyte)(issRetido > 0 ? 1 : 0),
                        ResponsavelRetencaoSpecified = issRetido > 0,
                        Discriminacao = nota.DiscriminacaoDosServicos + nota.TextoCargaTributaria,
                        CodigoMunicipio = nota.CodigoDoIbgeDoMunicipioDePrestacao.ToInt(),
                        MunicipioIncidencia =
                        (nota.NaturezaTributacaoMunicipal == NaturezaTributacaoMunicipalVO.ElotechExigivel.Codigo ||
                        nota.NaturezaTributacaoMunicipal == NaturezaTributacaoMunicipalVO.ElotechSuspensaDecisaoJudicial.Codigo ||
                        nota.NaturezaTributacaoMunicipal == NaturezaTributacaoMunicipalVO.ElotechSuspensaProcessoAdm.Codigo)
                        ? nota.CodigoDoIbgeDoMunicipioDePrestacao.ToInt() : 0,
                        MunicipioIncidenciaSpecified =
                        (nota.NaturezaTributacaoMunicipal == NaturezaTributacaoMunicipalVO.ElotechExigivel.Codigo ||
                        nota.NaturezaTributacaoMunicipal == NaturezaTributacaoMunicipalVO.ElotechSuspensaDecisaoJudicial.Codigo ||
                        nota.NaturezaTributacaoMunicipal == NaturezaTributacaoMunicipalVO.ElotechSuspensaProcessoAdm.Codigo),
                        ItemListaServico = nota.CodigoDoServicoISS.Replace(".", ""),
                        CodigoCnaeSpecified = false
                    },
                    Prestador = new nfse.tcIdentificacaoPrestador
                    {
                        CpfCnpj = new nfse.tcCpfCnpj { Item = nota.CnpjDaEmpresa.DesformataCnpjCpf(), ItemElementName = nfse.ItemChoiceType.Cnpj },
                        InscricaoMunicipal = nota.InscricaoMunicipalDaEmpresaApenasNumeros
                    },
                    Tomador = new nfse.tcDadosTomador
                    {
                        IdentificacaoTomador = new nfse.tcIdentificacaoTomador
                        {
                            CpfCnpj = new nfse.tcCpfCnpj { Item = nota.ClientePessoaJuridica ? nota.CnpjCpfDoCliente.DesformataCnpjCpf() : nota.CpfDoCliente.DesformataCnpjCpf(), ItemElementName = nota.ClientePessoaJuridica ? nfse.ItemChoiceType.Cnpj : nfse.ItemChoiceType.Cpf },
                            InscricaoMunicipal = nota.InscricaoMunicipalDoClienteApenasNumeros
                        },
                        Contato = nota.EmailDoCliente == null ? null :
                            new nfse.tcContato
                            {
                                Email = nota.EmailDoCliente
                            },
                        RazaoSocial = nota.NomeDoCliente,
                        Endereco = new nfse.tcEndereco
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
                    RegimeEspecialTributacao = (sbyte)nota.IdRegimeTributacaoMunicipal.GetValueOrDefault(),
                    IncentivoFiscal = (sbyte)(empresa.IsPossuiIncentivoFiscalMunicipio ? 1 : 2),
                    OptanteSimplesNacional = (sbyte)(nota.OptanteSimplesNacional == "Sim" ? 1 : 2) // 1 Sim, 2 Não
                }
            };

            return rps;
        }
    }
}
